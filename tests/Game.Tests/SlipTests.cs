// The slips mended in the first commit's files (issue 12): each test fails on the old code.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SlipTests
{
    const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    // ---------- helpers ----------

    static GameData MenuGalaxy(int galaxySize)
    {
        Harness.Start("Menu");
        GameData gd = GameManager.instance.GetComponent<GameData>();
        gd.NewGame(new NewGameSetup { galaxySize = galaxySize });
        gd.GetPredefinedData();
        gd.CreateGalaxy();
        return gd;
    }

    // A hostile patrol ship of the sector, as GameManager sends one.
    static SpaceShip Enemy(SpaceShip player)
    {
        typeof(GameManager).GetMethod("SpawnHostilePatrol", Private).Invoke(GameManager.instance, new object[] { GameData.data.GetCurrentSector() });
        Harness.Run(0.2f);
        return Object.FindObjectsOfType<SpaceShip>().First(s => s != player && s.GetComponent<AIControl>() != null && s.GetComponent<AIStationControl>() == null);
    }

    static Entity Rock(string name, Vector3 pos)
    {
        GameObject go = new GameObject(name);
        go.transform.position = pos;
        go.AddComponent<SphereCollider>().radius = 1;
        Entity e = go.AddComponent<Entity>();
        e.currHP = e.baseHP = 100;
        e.ffSys = new FriendlyFireSystem(null, null, null);
        return e;
    }

    // ---------- galaxy (GameData, GameDataInfo, PChar) ----------

    [Fact]
    public void FixedSizeGalaxyIsFilledWithQuadrants()
    {
        try
        {
            MenuGalaxy(10);
            Assert.True(GameData.data.fixedSize);
            Assert.True(GameData.data.sectors.Count > 50);
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void OpenGalaxyGetsASecondOuterRing()
    {
        try
        {
            MenuGalaxy(40);
            int ring = GameData.data.galaxy.size + 2;
            Assert.NotNull(GameData.data.GetExistingQuadrant(0, ring));
            Assert.NotNull(GameData.data.GetExistingQuadrant(-ring, 0));
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void AnEndedBattleDoesNotSkipTheNextAttackerInThatPass()
    {
        try
        {
            Harness.NewGame();  // the game runs the galaxy thread
            TSector cur = GameData.data.GetCurrentSector();
            TSector sec;
            SectorAttack first, second;
            lock (GameData.threadSaveLock)
            {
                sec = GameData.data.sectors.First(s => s != cur && s.factionControl >= 0 && s.attackers == null);
                sec.AddAttack(sec.factionControl, 1, 100);  // its own faction: over at once
                sec.AddAttack((sec.factionControl + 1) % FactionDB.count, 1, 100);
                first = sec.attackers[0];
                second = sec.attackers[1];
            }
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            bool passed = false;
            while (!passed && clock.ElapsedMilliseconds < 15000)
            {
                lock (GameData.threadSaveLock)
                {
                    if (!sec.attackers.Contains(first))
                    {
                        passed = true;
                        Assert.Equal(1, second.rounds);
                    }
                }
                System.Threading.Thread.Sleep(1);
            }
            Assert.True(passed);
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void TwoExpiredTimedPerksGoInOneCheck()
    {
        Perk[] timed = new Perk[0];
        float[] durations = new float[0];
        try
        {
            Harness.NewGame();
            timed = new[] { PerkDB.Get(3), PerkDB.Get(4) };
            durations = timed.Select(p => p.duration).ToArray();
            PChar.Char.perks.Clear();
            GameData.timePlayed = 100;
            foreach (Perk p in timed)
            {
                p.duration = 600;  // two timed perks, taken together
                PChar.Char.perks.Add(new CharPerk(p.id));
            }
            GameData.timePlayed = 1000;
            PChar.VerifyTimedUpdates();
            Assert.Empty(PChar.Char.perks);
        }
        finally
        {
            for (int i = 0; i < durations.Length; i++) timed[i].duration = durations[i];
            Harness.End();
        }
    }

    [Fact]
    public void SavingTwiceKeepsTheInfoBackupInTheSaveFolder()
    {
        string backup = Application.dataPath + GameData.saveFolderName + "/LastSaveGameInfoBackup.dat";
        try
        {
            Harness.NewGame();
            GameData gd = GameManager.instance.GetComponent<GameData>();
            if (File.Exists(backup)) File.Delete(backup);
            Assert.True(gd.SaveGame());
            Assert.True(gd.SaveGame());
            Assert.True(File.Exists(backup));
        }
        finally
        {
            foreach (string f in new[] { GameData.fullSaveGamePath, GameData.fullSaveInfoPath, GameData.lastSaveGameBackupPath, backup,
                Application.dataPath + "/LastSaveGameInfoBackup.dat" })
                if (File.Exists(f)) File.Delete(f);
            Harness.End();
        }
    }

    // ---------- ship (SpaceShip, ProjectileControl, ProximityMeleeWeapon, HPBarControl) ----------

    [Fact]
    public void YawLeanGrowsByAtMostTwoDegreesPerStep()
    {
        try
        {
            SpaceShip ss = Harness.NewGame();
            ss.GetComponent<PlayerControl>().enabled = false;
            ss.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
            ss.transform.eulerAngles = new Vector3(0, 10, 0);
            Harness.Run(2f);
            Transform model = (Transform)typeof(SpaceShip).GetField("shipModelGO", Private).GetValue(ss);
            float before = Mathf.DeltaAngle(0, model.eulerAngles.z);
            ss.transform.eulerAngles = new Vector3(0, 5, 0);
            EngineLoop.Step(Time.fixedDeltaTime);
            Assert.True(Mathf.DeltaAngle(0, model.eulerAngles.z) - before <= 2f);
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void OverfullCargoIsCutDownWithoutReadingPastTheList()
    {
        try
        {
            SpaceShip ss = Harness.NewGame();
            CargoSystem cs = ss.GetComponent<CargoSystem>();
            cs.cargo.Clear();
            cs.StoreItem(3, 1, 1, 1);
            cs.StoreItem(3, 2, 1, 1);
            cs.StoreItem(3, 5, 1, 1);
            cs.cargoSpace = 1;
            ss.VerifyShipCargoAndEquipment();
            Assert.True(cs.GetUsedCargoSpace() <= 1);
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void AHitThatBreaksTheShieldCountsAndShowsTheDamageOnce()
    {
        try
        {
            SpaceShip ss = Harness.NewGame();
            SpaceShip enemy = Enemy(ss);
            enemy.armor = 0;   // no armour plate fitted, so the hit lands in full
            enemy.stats.currShield = 10;
            enemy.dmgByPlayer = 0;
            float hp = enemy.currHP;
            enemy.Apply_Damage(30, TDamage.baseNone, DamageType.Normal, enemy.transform.position, ss, new WeaponImpact(0, (int)ImpactTextMode.Persistent));
            float dealt = 10 - enemy.stats.currShield + hp - enemy.currHP;
            Assert.Equal(30f, dealt, 3);
            Assert.Equal(dealt, enemy.dmgByPlayer, 3);
            Assert.Equal("30", enemy.hpBarControl.GetComponentInChildren<PersistFloatingText>().GetComponentInChildren<Text>(true).text);
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void HomingShotIgnoresAPartOfAWreckInsteadOfFailing()
    {
        try
        {
            SpaceShip ss = Harness.NewGame();
            Entity wreck = Rock("Wreck", ss.transform.position + new Vector3(20, 0, 0));  // a wreck is a plain Entity (Collectible)
            GameObject part = new GameObject("Part") { tag = "Collider", layer = 9 };
            part.transform.SetParent(wreck.transform, false);
            part.AddComponent<SphereCollider>().radius = 2;
            part.AddComponent<ColliderControl>();
            Harness.Run(0.1f);
            GameObject shot = new GameObject("Shot");
            shot.transform.position = ss.transform.position;
            ProjectileControl pc = shot.AddComponent<ProjectileControl>();
            pc.ownerSS = ss;
            typeof(ProjectileControl).GetMethod("FindNewTarget", Private).Invoke(pc, null);
            Assert.Null(pc.target);
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void ProximityWeaponHitsTheNextEntityInTheTickAGoneOneIsDropped()
    {
        try
        {
            SpaceShip ss = Harness.NewGame();
            GameObject go = new GameObject("Prox");
            new GameObject("Particles").AddComponent<ParticleSystem>().transform.SetParent(go.transform, false);
            go.transform.SetParent(ss.transform, false);
            ProximityMeleeWeapon weapon = go.AddComponent<ProximityMeleeWeapon>();
            Harness.Run(0.1f);
            Entity gone = Rock("A", ss.transform.position), stays = Rock("B", ss.transform.position);
            List<MeleeCollisionEntity> inside = (List<MeleeCollisionEntity>)typeof(ProximityMeleeWeapon).GetField("currCollisions", Private).GetValue(weapon);
            inside.Add(new MeleeCollisionEntity(gone, gone.GetComponent<Collider>()));
            inside.Add(new MeleeCollisionEntity(stays, stays.GetComponent<Collider>()));
            typeof(ProximityMeleeWeapon).GetMethod("UpdateDamage", Private).Invoke(weapon, null);
            Object.Destroy(gone.gameObject);
            EngineLoop.Step(0.001f);
            typeof(ProximityMeleeWeapon).GetField("count", Private).SetValue(weapon, 0f);
            typeof(ProximityMeleeWeapon).GetMethod("Update", Private).Invoke(weapon, null);
            Assert.True(stays.currHP < 100);
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void PersistentTextsMadeTogetherExpireTogether()
    {
        try
        {
            SpaceShip ss = Harness.NewGame();
            SpaceShip enemy = Enemy(ss);
            HPBarControl bar = enemy.hpBarControl;
            bar.ShowPersistFloatingText(5, 2, ss, 16);
            bar.ShowPersistFloatingText(5, 2, enemy, 16);
            System.Collections.IList texts = (System.Collections.IList)typeof(HPBarControl).GetField("floatingTextBuffer", Private).GetValue(bar);
            for (int frame = 0; frame < 300 && texts.Count == 2; frame++) EngineLoop.Step(Harness.Frame);
            Assert.Empty(texts);
        }
        finally { Harness.End(); }
    }

    // ---------- stations (Station) ----------

    [Fact]
    public void HiresWithBothSkillsCountAsPilotSoNoExtraPilotIsAdded()
    {
        try
        {
            MenuGalaxy(40);
            int people = Mathf.Clamp(Mathf.RoundToInt(GameData.data.GetCurrentSector().population / 10f), 4, 13);
            for (int k = 0; k < 100; k++)
            {
                Station st = new Station(10, new Coordenates(0, 0), 1);
                if (!st.hasCrewForHire) continue;
                st.GenerateCrewForHire();
                List<CrewMember> hires = st.crewForHireIDs.Take(people).Select(id => CrewDB.GetCrewMember(id)).ToList();
                bool engineer = hires.Any(c => c.GetSkillRank(CrewPosition.Engineer) >= 0);
                bool pilot = hires.Any(c => c.GetSkillRank(CrewPosition.Pilot) >= 0);
                Assert.Equal(people + (engineer ? 0 : 1) + (pilot ? 0 : 1), st.crewForHireIDs.Count);
            }
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void EasyBlueprintQuestGivesTwoAndAHalfHoursPerPowerPoint()
    {
        try
        {
            Harness.NewGame();
            int checkedOnes = 0;
            for (int k = 0; k < 40; k++)
            {
                Workshop w = new Workshop(10, new Coordenates(0, 0), 1);
                w.sectorIndex = GameData.data.currentSectorIndex;
                w.GenerateQuests(-1, 0);
                if (w.quests == null) continue;
                foreach (StationQuest sq in w.quests.Where(q => q.quest.refCode == 30 && q.quest.rank == 0))
                {
                    int average = sq.quest.rewards.Sum(r => ShipDB.GetModel(r.par3).sortPower) / sq.quest.rewards.Length;
                    if (average < 2) continue;  // 2.5 and 2 give the same below 2
                    Assert.Equal(5 + average * 5 / 2, sq.quest.objectives[0].par4);
                    checkedOnes++;
                }
            }
            Assert.True(checkedOnes > 0);
        }
        finally { Harness.End(); }
    }

    // ---------- panels and loot (Collectible, InputDialog, WeaponCrafting) ----------

    [Fact]
    public void LootTowedIntoAStationIsNamedInTheMessage()
    {
        try
        {
            SpaceShip ss = Harness.NewGame();
            DockingControl dock = Object.FindObjectOfType<DockingControl>();
            Collectible loot = LootSystem.instance.InstantiateDrop(1, 0, 1, ss.transform.position + new Vector3(30, 0, 0));
            Harness.Run(2f);
            loot.CheckEnableStationCollect();
            typeof(Collectible).GetMethod("OnTriggerEnter", Private).Invoke(loot, new object[] { dock.GetComponent<Collider>() });
            string msg = GameObject.Find("SideInfo").GetComponentsInChildren<Text>(true).Select(t => t.text).First(t => t.Contains(Lang.Get(6, 9, "").Trim()));
            Assert.Contains(GameData.data.weaponList[0].name, msg);
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void RenamingAWeaponDoesNotNeedTheHiddenQuantity()
    {
        try
        {
            Harness.NewGame();
            InputDialog dialog = InputDialog.inst;
            Transform panel = dialog.transform.Find("Panel");
            InputField quantity = panel.Find("NumberInput").GetComponent<InputField>();
            InputField text = panel.Find("TextInput").GetComponent<InputField>();

            dialog.Open(1, 0);
            quantity.text = "";
            dialog.Close();
            dialog.Open(10, 0);
            text.text = "Renamed Gun";
            dialog.Execute();
            Assert.Equal("Renamed Gun", GameData.data.weaponList[0].name);
            Assert.False(panel.gameObject.activeSelf);
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void ALongWeaponNameIsCutTo34Characters()
    {
        try
        {
            SpaceShip ss = Harness.NewGame();
            DockingUI docking = Object.FindObjectOfType<DockingUI>();
            docking.station = GameData.data.stationList[0];
            WeaponCrafting workshop = docking.transform.Find("Workshop").GetComponent<WeaponCrafting>();
            workshop.gameObject.SetActive(true);
            EngineLoop.Step(Harness.Frame);
            workshop.gameObject.SetActive(true);
            workshop.Open();
            CargoSystem cs = ss.GetComponent<CargoSystem>();
            cs.credits = 1000000;
            cs.StoreItem(3, 43, 1, 20);
            workshop.SelectComponent(0, 0);
            workshop.AddComponent();
            workshop.transform.Find("Weapons/Result/EdtWeaponName").GetComponent<InputField>().text = "123456789012345678901234567890ABCDE";
            int count = GameData.data.weaponList.Count;
            workshop.BuildWeapon();
            Assert.Equal(count + 1, GameData.data.weaponList.Count);
            Assert.Equal("123456789012345678901234567890ABCD", GameData.data.weaponList[count].name);
        }
        finally { Harness.End(); }
    }
}
