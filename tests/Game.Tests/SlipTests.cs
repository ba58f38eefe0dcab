// The slips mended in the first commit's files (issue 12): each test fails on the old code.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Harness;

/// <summary>
/// Tests that drive the game through Harness, each against one fault. Each test starts the Menu
/// scene or a new game, then sets game state directly, often reaching private fields and methods by
/// reflection. It then advances the engine with Harness.Run or EngineLoop.Step and checks the
/// outcome. All of them work through static singletons such as GameData.data, PChar.Char and
/// GameManager.instance, so every setup is paired with Harness.End in a finally block. The helpers
/// near the top (MenuGalaxy, Enemy, Rock) and the UI helpers further down (Canvas, Click, Install,
/// Key) are shared by many tests, and Press and Run reach them unqualified through the static
/// import of Harness.
/// </summary>
public class SlipTests
{
    /// <summary>
    /// Reflection lookups with these flags see only non-public instance members. A member that is
    /// public, static or renamed makes GetField or GetMethod return null, and the following
    /// GetValue or Invoke call then throws.
    /// </summary>
    const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

    // ---------- helpers ----------

    static GameData MenuGalaxy(int galaxySize)
    {
        // Builds a galaxy from the Menu scene without entering play: a setup that sets only
        // galaxySize, then predefined data, then galaxy creation. Callers read the result through
        // GameData.data rather than the returned component.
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
        // The start sector's stations stand at random places: moved far off, their guns do not join in.
        foreach (GameObject station in GameObject.FindGameObjectsWithTag("Station")) station.transform.position += new Vector3(5000, 0, 5000);
        // SpawnHostilePatrol is private, so it is invoked by reflection with the current sector.
        // The short run afterwards lets the spawned ship initialise before it is searched for.
        typeof(GameManager).GetMethod("SpawnHostilePatrol", Private).Invoke(GameManager.instance, new object[] { GameData.data.GetCurrentSector() });
        Harness.Run(0.2f);
        // The patrol is the first ship that is not the player, has an AIControl and has no
        // AIStationControl, which excludes station-controlled ships. First throws if no such ship
        // was spawned.
        return Object.FindObjectsOfType<SpaceShip>().First(s => s != player && s.GetComponent<AIControl>() != null && s.GetComponent<AIStationControl>() == null);
    }

    /// <summary>
    /// Makes a bare damageable target: a GameObject with a unit sphere collider and an Entity at
    /// 100 of 100 HP. Its ffSys is set to a FriendlyFireSystem built from nulls so the Entity has a
    /// FriendlyFireSystem object.
    /// </summary>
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
        // Every test wraps its body this way so Harness.End runs even when an assertion throws.
        try
        {
            // A galaxy size of 10 gives a fixed-size galaxy. The test expects quadrants to fill it
            // to more than 50 sectors.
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
            // The second outer ring lies two steps past galaxy.size. A quadrant is checked on the
            // positive y axis and another on the negative x axis.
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
            // NewGame is used rather than MenuGalaxy because the attack pass runs on the galaxy
            // thread of a game in progress.
            Harness.NewGame();  // the game runs the galaxy thread
            TSector cur = GameData.data.GetCurrentSector();
            TSector sec;
            SectorAttack first, second;
            // The galaxy thread changes sectors and their attackers concurrently, so every read
            // and write of them here holds threadSaveLock.
            lock (GameData.threadSaveLock)
            {
                // The sector must not be the current one, must be controlled by a faction (index 0
                // or above) and must have no attackers yet. This makes first and second the only
                // entries in its list.
                sec = GameData.data.sectors.First(s => s != cur && s.factionControl >= 0 && s.attackers == null);
                sec.AddAttack(sec.factionControl, 1, 100);  // its own faction: over at once
                // The modulo keeps the second attacker's faction index in range. If the controller
                // is the last faction, count - 1, the attacker becomes faction 0.
                sec.AddAttack((sec.factionControl + 1) % FactionDB.count, 1, 100);
                // References to both attacks are kept because the list itself shrinks once the
                // first attack ends.
                first = sec.attackers[0];
                second = sec.attackers[1];
            }
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            bool passed = false;
            // Polls for up to 15 seconds of wall-clock time, since the galaxy thread decides when
            // the pass runs.
            while (!passed && clock.ElapsedMilliseconds < 15000)
            {
                lock (GameData.threadSaveLock)
                {
                    // The first attack leaving the list marks the pass in which it ended. In that
                    // same pass the second attack must already have advanced to exactly one round.
                    if (!sec.attackers.Contains(first))
                    {
                        passed = true;
                        Assert.Equal(1, second.rounds);
                    }
                }
                // Sleeping outside the lock lets the galaxy thread take it between polls.
                System.Threading.Thread.Sleep(1);
            }
            Assert.True(passed);
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void TwoExpiredTimedPerksGoInOneCheck()
    {
        // Empty arrays let the restoring loop in finally run zero times if the game fails to start
        // before the perks are read.
        Perk[] timed = new Perk[0];
        float[] durations = new float[0];
        try
        {
            Harness.NewGame();
            timed = new[] { PerkDB.Get(3), PerkDB.Get(4) };
            // Perk objects from PerkDB are shared and their duration is overwritten below, so the
            // values are saved here and put back in finally.
            durations = timed.Select(p => p.duration).ToArray();
            PChar.Char.perks.Clear();
            // The clock reads 100 when both CharPerks are created and 1000 when they are checked.
            // That is 900 later, past the duration of 600 given to each.
            GameData.timePlayed = 100;
            foreach (Perk p in timed)
            {
                p.duration = 600;  // two timed perks, taken together
                PChar.Char.perks.Add(new CharPerk(p.id));
            }
            GameData.timePlayed = 1000;
            // A single check must remove both expired perks, leaving the list empty.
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
        // The backup is expected inside the save folder under the data path.
        string backup = Application.dataPath + GameData.saveFolderName + "/LastSaveGameInfoBackup.dat";
        try
        {
            Harness.NewGame();
            GameData gd = GameManager.instance.GetComponent<GameData>();
            // Deleting any old backup first means its presence afterwards can only come from the
            // two saves below.
            if (File.Exists(backup)) File.Delete(backup);
            // Two saves are made so that the second one finds an existing save's info to back up.
            Assert.True(gd.SaveGame());
            Assert.True(gd.SaveGame());
            Assert.True(File.Exists(backup));
        }
        finally
        {
            // Cleanup removes every file the saves could have written, including a backup directly
            // under the data path outside the save folder.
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
            // Player input is disabled and spin is zeroed so only the yaw set below drives the
            // lean.
            ss.GetComponent<PlayerControl>().enabled = false;
            ss.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
            ss.transform.eulerAngles = new Vector3(0, 10, 0);
            // Two seconds at a yaw of 10 degrees let the model's lean settle before it is
            // measured.
            Harness.Run(2f);
            // shipModelGO is private. It is read by reflection and cast to Transform.
            Transform model = (Transform)typeof(SpaceShip).GetField("shipModelGO", Private).GetValue(ss);
            // DeltaAngle maps z into -180 to 180, so a lean stored as 358 reads as -2 and
            // differences stay small.
            float before = Mathf.DeltaAngle(0, model.eulerAngles.z);
            ss.transform.eulerAngles = new Vector3(0, 5, 0);
            // After turning the yaw down by 5 degrees, exactly one fixed step is run. The lean may
            // grow by at most 2 degrees in it; only growth is bounded, not shrinking.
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
            // Three stacks of item type 3 are stored before the space is cut to 1. Trimming
            // therefore has to walk and remove entries from a list that shrinks as it goes.
            cs.StoreItem(3, 1, 1, 1);
            cs.StoreItem(3, 2, 1, 1);
            cs.StoreItem(3, 5, 1, 1);
            cs.cargoSpace = 1;
            ss.VerifyShipCargoAndEquipment();
            // The check requires only that the used space ends at or below the new limit.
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
            // With 10 shield points and a hit of 30, the hit breaks the shield and the remaining
            // 20 must reach the hull.
            enemy.stats.currShield = 10;
            enemy.dmgByPlayer = 0;
            float hp = enemy.currHP;
            enemy.Apply_Damage(30, TDamage.baseNone, DamageType.Normal, enemy.transform.position, ss, new WeaponImpact(0, (int)ImpactTextMode.Persistent));
            // Damage dealt is shield lost plus HP lost: 10 - 0 from the shield and 20 from HP
            // gives 30.
            float dealt = 10 - enemy.stats.currShield + hp - enemy.currHP;
            Assert.Equal(30f, dealt, 3);
            // dmgByPlayer must equal the dealt total, so the part past the shield is counted once.
            Assert.Equal(dealt, enemy.dmgByPlayer, 3);
            // The persistent floating text must show the whole 30 in one label, not a part of it.
            // The true argument also finds the Text if it is inactive.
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
            // The part is a child of the wreck's Entity, tagged "Collider", on layer 9 and
            // carrying a ColliderControl. The homing search may meet it as a candidate.
            GameObject part = new GameObject("Part") { tag = "Collider", layer = 9 };
            part.transform.SetParent(wreck.transform, false);
            part.AddComponent<SphereCollider>().radius = 2;
            part.AddComponent<ColliderControl>();
            // A short run lets the new components initialise before the projectile searches.
            Harness.Run(0.1f);
            GameObject shot = new GameObject("Shot");
            shot.transform.position = ss.transform.position;
            ProjectileControl pc = shot.AddComponent<ProjectileControl>();
            pc.ownerSS = ss;
            // FindNewTarget is private and is invoked directly. Any exception inside it would
            // surface as a TargetInvocationException and fail the test.
            typeof(ProjectileControl).GetMethod("FindNewTarget", Private).Invoke(pc, null);
            // The wreck part is passed over, so the shot ends with no target.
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
            // The weapon's object is given a child with a ParticleSystem before the component is
            // added. It is then parented to the ship it belongs to.
            new GameObject("Particles").AddComponent<ParticleSystem>().transform.SetParent(go.transform, false);
            go.transform.SetParent(ss.transform, false);
            ProximityMeleeWeapon weapon = go.AddComponent<ProximityMeleeWeapon>();
            Harness.Run(0.1f);
            Entity gone = Rock("A", ss.transform.position), stays = Rock("B", ss.transform.position);
            // currCollisions is read by reflection as the weapon's own list, so the entries added
            // here are the ones the weapon iterates.
            List<MeleeCollisionEntity> inside = (List<MeleeCollisionEntity>)typeof(ProximityMeleeWeapon).GetField("currCollisions", Private).GetValue(weapon);
            inside.Add(new MeleeCollisionEntity(gone, gone.GetComponent<Collider>()));
            inside.Add(new MeleeCollisionEntity(stays, stays.GetComponent<Collider>()));
            // One damage pass runs while both entities exist.
            typeof(ProximityMeleeWeapon).GetMethod("UpdateDamage", Private).Invoke(weapon, null);
            // Object.Destroy takes effect at the end of a frame, so an engine step follows before
            // the weapon runs again with a destroyed entity in its list.
            Object.Destroy(gone.gameObject);
            EngineLoop.Step(0.001f);
            // The private count field is set to 0 before Update is invoked directly.
            typeof(ProximityMeleeWeapon).GetField("count", Private).SetValue(weapon, 0f);
            typeof(ProximityMeleeWeapon).GetMethod("Update", Private).Invoke(weapon, null);
            // The surviving entity must take damage in that same Update even though the entry
            // before it points at a destroyed object.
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
            // Two persistent texts with the same amount, time and size are made in the same frame,
            // differing only in the ship passed.
            bar.ShowPersistFloatingText(5, 2, ss, 16);
            bar.ShowPersistFloatingText(5, 2, enemy, 16);
            // floatingTextBuffer is private and of an unshown element type, so it is read through
            // the non-generic IList.
            System.Collections.IList texts = (System.Collections.IList)typeof(HPBarControl).GetField("floatingTextBuffer", Private).GetValue(bar);
            // Frames are stepped only while both texts remain, up to 300. If one expired before
            // the other, the loop would stop at a count of 1 and the emptiness check would fail.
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
            // This gives the number of generated hires. A population of 73 gives round(7.3) = 7; a
            // population of 20 gives 2, which is clamped up to 4.
            int people = Mathf.Clamp(Mathf.RoundToInt(GameData.data.GetCurrentSector().population / 10f), 4, 13);
            // Crew for hire is random per station, so up to 100 stations are made and those
            // without hires are skipped.
            for (int k = 0; k < 100; k++)
            {
                Station st = new Station(10, new Coordenates(0, 0), 1);
                if (!st.hasCrewForHire) continue;
                st.GenerateCrewForHire();
                // The first people ids are the generated hires; anything after them is an added
                // extra.
                List<CrewMember> hires = st.crewForHireIDs.Take(people).Select(id => CrewDB.GetCrewMember(id)).ToList();
                // A skill rank of 0 or above is treated as having that skill, so one hire with
                // both skills covers both roles.
                bool engineer = hires.Any(c => c.GetSkillRank(CrewPosition.Engineer) >= 0);
                bool pilot = hires.Any(c => c.GetSkillRank(CrewPosition.Pilot) >= 0);
                // One extra is expected for each role no hire covers. With 7 hires and no pilot
                // among them, the station should list 8.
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
                // A workshop is created 40 times because which quests it generates is random.
                Workshop w = new Workshop(10, new Coordenates(0, 0), 1);
                w.sectorIndex = GameData.data.currentSectorIndex;
                w.GenerateQuests(-1, 0);
                if (w.quests == null) continue;
                // Only quests with refCode 30 at rank 0 are checked.
                foreach (StationQuest sq in w.quests.Where(q => q.quest.refCode == 30 && q.quest.rank == 0))
                {
                    // Integer division: three rewards of sortPower 2, 3 and 4 average 9 / 3 = 3.
                    int average = sq.quest.rewards.Sum(r => ShipDB.GetModel(r.par3).sortPower) / sq.quest.rewards.Length;
                    if (average < 2) continue;  // 2.5 and 2 give the same below 2
                    // The expected hours are 5 plus average times 5/2 in integer arithmetic. An
                    // average of 3 gives 5 + 15 / 2 = 5 + 7 = 12.
                    Assert.Equal(5 + average * 5 / 2, sq.quest.objectives[0].par4);
                    checkedOnes++;
                }
            }
            // At least one quest must have been checked, or the loop would have proved nothing.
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
            // A drop is placed 30 units from the player, and the run lets it settle before station
            // collection is enabled.
            Collectible loot = LootSystem.instance.InstantiateDrop(1, 0, 1, ss.transform.position + new Vector3(30, 0, 0));
            Harness.Run(2f);
            loot.CheckEnableStationCollect();
            // OnTriggerEnter is private. It is invoked with the docking collider, as if the loot
            // had been towed into the station.
            typeof(Collectible).GetMethod("OnTriggerEnter", Private).Invoke(loot, new object[] { dock.GetComponent<Collider>() });
            // Loot drifting in the sector may be towed in too: the weapon's own message names it.
            Assert.Contains(GameObject.Find("SideInfo").GetComponentsInChildren<Text>(true), t => t.text.Contains(Lang.Get(6, 9, "").Trim()) && t.text.Contains(GameData.data.weaponList[0].name));
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void RenamingAWeaponDoesNotNeedTheHiddenQuantity()
    {
        try
        {
            SpaceShip ship = Harness.NewGame();
            Transform panel = Canvas("InputDialog/Panel");
            InputField quantity = panel.Find("NumberInput").GetComponent<InputField>();
            InputField text = panel.Find("TextInput").GetComponent<InputField>();
            ship.cs.StoreItem(1, 0, 1);
            Click(Canvas("PlayerUI"), "BtnInventory");
            int stack = ship.cs.cargo.FindIndex(c => c.itemType == 1 && c.itemID == 0);
            // The cargo panel's child index is taken as the number of entries before the stack
            // whose stockStationID is -1, matching the rows for the ship's own hold.
            Transform row = Canvas("Inventory/Panel/Cargo").GetChild(ship.cs.cargo.Take(stack).Count(c => c.stockStationID == -1));

            // The weapon row's jettison: the quantity emptied, the dialog cancelled; then its rename.
            Click(row, "BtnJettison");
            // The emptied quantity stays in the shared InputField, so the rename below runs with
            // it still blank.
            quantity.text = "";
            // Cancel is held for one frame only, so it is read once and then released.
            Input.SetButton("Cancel", true);
            Harness.Run(Harness.Frame);
            Input.SetButton("Cancel", false);
            Assert.False(panel.gameObject.activeSelf);
            Click(row, "BtnRename");
            text.text = "Renamed Gun";
            // The rename must succeed and close the dialog even though the hidden quantity field
            // is empty.
            Click(panel, "BtnExecute");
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
            Harness.Dock(ss);
            Click(Canvas("StationDocking"), "DockingPanel/BtnWorkshop");
            Transform w = Canvas("StationDocking/Workshop/Weapons");
            CargoSystem cs = ss.GetComponent<CargoSystem>();
            // Credits are set high enough that the build is not refused for cost.
            cs.credits = 1000000;
            // Twenty units of component 43 are stored, so the component list offers the one picked
            // below.
            cs.StoreItem(3, 43, 1, 20);
            Click(w.Find("Panels/Components/ScrollView/Panel").GetComponentsInChildren<WeaponComponentSlot>().First(c => c.id == 0).transform, "Button");
            Click(w, "Panels/Components/BtnAdd");
            // The entered name is 35 characters long.
            w.Find("Result/EdtWeaponName").GetComponent<InputField>().text = "123456789012345678901234567890ABCDE";
            int count = GameData.data.weaponList.Count;
            Click(w, "Result/BtnBuild");
            Assert.Equal(count + 1, GameData.data.weaponList.Count);
            // The new weapon is appended at index count. Its name keeps the first 34 characters,
            // dropping the final "E".
            Assert.Equal("123456789012345678901234567890ABCD", GameData.data.weaponList[count].name);
        }
        finally { Harness.End(); }
    }

    // ---------- slips and data seen in use (issue 21) ----------

    static void Click(Transform parent, string path) { parent.Find(path).GetComponent<Button>().onClick.Invoke(); }

    /// <summary>
    /// Resolves a path below the object tagged MainCanvas. Transform.Find returns null when the
    /// path is missing, so the caller's next call throws.
    /// </summary>
    static Transform Canvas(string path) { return GameObject.FindGameObjectWithTag("MainCanvas").transform.Find(path); }

    /// <summary>
    /// Installs equipment with the given key and requires the install to succeed. It then flags and
    /// recalculates the ship so activeEquips includes the new item. The last matching entry is
    /// returned; Last throws if none was created.
    /// </summary>
    static ActiveEquipment Install(SpaceShip ss, int equipmentID, KeyCode key)
    {
        Assert.True(GameData.data.InstallEquipment(EquipmentDB.GetEquipment(equipmentID), 1, key));
        ss.changeActiveEquipment = true;
        ss.GetComponent<PlayerControl>().CalculateShip(true);
        return ss.activeEquips.Last(a => a.id == equipmentID);
    }

    /// <summary>
    /// Translates a control index such as GameManager.KEY_ROLL_LEFT into the key bound to it.
    /// </summary>
    static KeyCode Key(int index) { return GameManager.instance.GetControlKey(index); }

    // Items 1 and 2: the start ship's drive reaches a sector in every new game, and its energy allows a roll.
    [Fact]
    public void TheStartShipReachesASectorAndCanRoll()
    {
        try
        {
            // Six seeds each start a fresh game. Each new game replaces the previous one, so only
            // the last ship remains afterwards.
            for (int seed = 0; seed < 6; seed++)
            {
                SpaceShip ss = Harness.NewGame(seed);
                TSector cur = GameData.data.GetCurrentSector();
                // The nearest other sector is measured on realPosV2, which is what the drive's
                // warpDistance is compared against.
                float nearest = GameData.data.sectors.Where(s => s != cur).Min(s => Vector2.Distance(cur.realPosV2, s.realPosV2));
                Assert.True(nearest <= ss.stats.warpDistance, "seed " + seed + ": nearest sector " + nearest + ", drive " + ss.stats.warpDistance);
            }
            // The roll is checked on the ship of the last seed's game.
            SpaceShip ship = PlayerControl.inst.GetSpaceShip;
            // Three seconds give energy time to build before the roll.
            Harness.Run(3f);
            float energy = ship.stats.currEnergy;
            Press(Key(GameManager.KEY_ROLL_LEFT));
            // The threshold is 7 rather than 8, leaving room for energy regained within the same
            // step.
            Assert.True(ship.stats.currEnergy < energy - 7f, "the roll spends its 8 energy: " + energy + " to " + ship.stats.currEnergy);
        }
        finally { Harness.End(); }
    }

    // Item 3: a fitted spotlight is dark and costs nothing until its key lights it.
    [Fact]
    public void TheSpotlightIsOffUntilItsKeyIsPressed()
    {
        try
        {
            SpaceShip ss = Harness.NewGame();
            // Lights are switched off first so the spotlight's state depends only on its key.
            GameData.data.lightsOn = false;
            // Baseline energy expenditure before the spotlight is fitted. Fitting it must leave
            // this value unchanged.
            float expend = ss.stats.energyExpend;
            Install(ss, 30, KeyCode.L);
            // The light checked is the first child of the spotlight object.
            GameObject light = ss.spotlightObj.transform.GetChild(0).gameObject;
            Assert.False(light.activeSelf);
            Assert.Equal(expend, ss.stats.energyExpend, 3);
            Press(KeyCode.L);
            Assert.True(light.activeSelf);
            Assert.True(ss.stats.energyExpend > expend);
            Press(KeyCode.L);
            Assert.False(light.activeSelf);
        }
        finally { Harness.End(); }
    }

    // Items 4 and 5: the devices' effects have their tooltip lines; the Warp Drive Activator's shift press warps
    // to the nearest sector.
    [Fact]
    public void DeviceEffectsShowTheirLinesAndTheActivatorWarpsToTheNearestSector()
    {
        try
        {
            SpaceShip ss = Harness.NewGame(3);
            // Effect types whose tooltip lines are checked.
            int[] types = { 14, 16, 43, 46, 48, 52, 53, 54, 55, 56, 57, 60, 64 };
            int lines = 0;
            for (int n = 0; n < EquipmentDB.count; n++)
            {
                Equipment eq = EquipmentDB.GetEquipmentByIndex(n);
                foreach (Effect e in eq.effects.Where(e => types.Contains(e.type)))
                {
                    // Each listed effect found in EquipmentDB must produce a non-empty tooltip
                    // string. The equipment name and type go into the failure message.
                    Assert.True(eq.GetEffectString(e, 1, eq.rarityMod, 1) != "", eq.equipName + ": effect " + e.type);
                    lines++;
                }
            }
            // The total must reach at least the number of listed types.
            Assert.True(lines >= types.Length);

            TSector start = GameData.data.GetCurrentSector();
            Install(ss, 51, KeyCode.J);
            // The wait runs past the warp cooldown, and energy is then filled so neither blocks
            // the warp.
            Harness.Run(ss.warpCooldown + 0.5f);
            ss.stats.currEnergy = ss.stats.baseEnergy;
            TSector nearest = GameData.data.GetNearestSector();
            Assert.NotNull(nearest);
            // The second argument gives the shifted press of the key.
            Press(KeyCode.J, true);
            Harness.Run(1f);
            Assert.Same(nearest, GameData.data.GetCurrentSector());
            // The game must also have moved away from the start sector, not stayed in it.
            Assert.NotSame(start, nearest);
        }
        finally { Harness.End(); }
    }

    // Item 6: a large XP gain gives every level it reaches and keeps the XP past them.
    [Fact]
    public void ALargeXPGainGivesEveryLevelItReaches()
    {
        try
        {
            Harness.NewGame();
            PlayerCharacter c = PChar.Char;
            Assert.Equal(1, c.level);
            // EarnXP returns the XP actually gained.
            float gained = PChar.EarnXP(10000, 0, 1);
            Assert.True(gained >= c.GetlevelEXP(4), "gained " + gained);
            Assert.True(c.level >= 4, "level " + c.level);
            // currXP must lie between the threshold of the level reached and that of the next
            // level.
            Assert.InRange(c.currXP, c.GetlevelEXP(c.level), c.GetlevelEXP(c.level + 1));
            // currXP equals the total gained to 0 decimal places, so no XP is spent on the levels
            // passed.
            Assert.Equal(gained, c.currXP, 0);
        }
        finally { Harness.End(); }
    }

    // Items 7 and 8: an energy barrier is ready at the start of play, and repairs under it go to the hull.
    [Fact]
    public void TheBarrierIsReadyAtOnceAndLetsRepairsThrough()
    {
        try
        {
            SpaceShip ss = Harness.NewGame();
            GameData.data.InstallEquipment(EquipmentDB.GetEquipment(2), 1, KeyCode.None); // capacitor bank: room for the start costs
            Install(ss, 36, KeyCode.G);
            ActiveEquipment repair = Install(ss, 16, KeyCode.Alpha3);
            // The barrier is fetched from activeEquips after both installs, as the second install
            // rebuilds the list.
            ActiveEquipment barrier = ss.activeEquips.Last(a => a.id == 36);
            ss.stats.currEnergy = ss.stats.baseEnergy;
            Press(KeyCode.G);
            // The warning text is added to the failure message to show why activation was refused.
            Assert.True(barrier.active, "barrier up: " + InfoPanelControl.inst.warningText.text);
            float points = ss.damageBarrier.amount;
            Assert.True(points > 0);
            // The hull is set to half so a repair has room to show.
            ss.currHP = ss.baseHP * 0.5f;
            float hp = ss.currHP;
            Press(KeyCode.Alpha3);
            Assert.True(repair.active);
            // A run of 2.5 seconds lets the repair tick.
            Harness.Run(2.5f);
            Assert.True(ss.currHP > hp, "the hull is repaired");
            // Barrier points must be exactly as before, so the repair went to the hull and not the
            // barrier.
            Assert.Equal(points, ss.damageBarrier.amount);
        }
        finally { Harness.End(); }
    }

    // Item 9: an unknown item id gives Iron, as the warning says.
    [Fact]
    public void AnUnknownItemIdGivesIron()
    {
        Harness.Start("Menu");
        Assert.Equal(8, ItemDB.GetItem(99999).id);
    }

    // Item 10: a loaded game has the shield, energy and warp cooldown it was saved with.
    [Fact]
    public void LoadingRestoresShieldEnergyAndWarpCooldown()
    {
        // The working directory is set before the backup paths are read, so file calls on those
        // paths resolve from the repository root if they are relative.
        Directory.SetCurrentDirectory(Harness.RepoRoot());
        string[] kept = { GameData.lastSaveGameBackupPath, GameData.lastSaveGameInfoBackupPath };
        // The existing backup files are snapshotted, or null where absent, so finally can restore
        // or remove them.
        byte[][] bytes = kept.Select(f => File.Exists(f) ? File.ReadAllBytes(f) : null).ToArray();
        // -1 means no slot was created, and the slot cleanup in finally is skipped.
        int slot = -1;
        try
        {
            SpaceShip ss = Harness.NewGame();
            slot = GameData.gameFileIndex;
            // Half shield, half energy and no cooldown are set, making the loaded values
            // distinguishable from full defaults.
            ss.stats.currShield = ss.stats.baseShield * 0.5f;
            ss.stats.currEnergy = ss.stats.baseEnergy * 0.5f;
            ss.warpCooldown = 0;
            float shield = ss.stats.currShield, energy = ss.stats.currEnergy;
            MenuControl pause = Object.FindObjectsOfType<MenuControl>().First();
            // Escape opens the pause menu whose buttons save the game and exit it.
            Press(KeyCode.Escape);
            Click(pause.transform, "Panel/BtnSave");
            Click(pause.transform, "Panel/BtnExit");
            Harness.Run(0.5f);
            MenuControl menu = Object.FindObjectsOfType<MenuControl>().First();
            Click(menu.transform, "Panel/BtnLoadGame");
            // The load list shows only slots with saves, so the row is the count of used slots
            // before this one. For slot 1 the range is empty and the row is 0.
            int row = Enumerable.Range(1, slot - 1).Count(GameData.ExistsAnySaveFile);
            menu.loadSlotsContent.GetComponentsInChildren<Text>()[row].GetComponentInParent<Button>().onClick.Invoke();
            Harness.Run(0.1f);
            ss = PlayerControl.inst.GetSpaceShip;
            // A 10% margin allows for regeneration between loading and the check.
            Assert.True(ss.stats.currShield > shield * 0.9f, "shield " + ss.stats.currShield + ", saved " + shield);
            Assert.True(ss.stats.currEnergy > energy * 0.9f, "energy " + ss.stats.currEnergy + ", saved " + energy);
            Assert.True(ss.warpCooldown < 1f, "warp cooldown " + ss.warpCooldown);
        }
        finally
        {
            Harness.End();
            // Each backup file is written back from its snapshot, or deleted if it had not
            // existed.
            for (int i = 0; i < kept.Length; i++)
                if (bytes[i] != null) File.WriteAllBytes(kept[i], bytes[i]);
                else if (File.Exists(kept[i])) File.Delete(kept[i]);
            // Removes this slot's files. Slot 3 formats to "SaveGameData_03", and the wildcard
            // catches every suffix.
            if (slot > 0)
                foreach (string f in Directory.GetFiles(Path.GetDirectoryName(GameData.fullSaveGamePath), "SaveGameData_" + slot.ToString("00") + "*"))
                    File.Delete(f);
        }
    }

    // Items 11 and 12: in the main menu, auto-save off keeps the last game's auto-save; with every slot used, a
    // new game does not start (over slot 1).
    [Fact]
    public void TheMainMenuLeavesSavedSlotsAlone()
    {
        Directory.SetCurrentDirectory(Harness.RepoRoot());
        // Lists the placeholder save files this test creates, so only those are deleted at the
        // end.
        List<string> made = new List<string>();
        bool autoSave = true;
        try
        {
            Harness.Start("Menu");
            // The player's auto-save option is saved and restored in finally.
            autoSave = GameOptions.AutoSave();
            Harness.Run(0.5f);
            Directory.CreateDirectory(Path.GetDirectoryName(GameData.fullSaveGamePath));
            // Every empty slot from 1 to 10 is filled with a placeholder file. The current slot's
            // file gets an "_Auto" suffix, so with gameFileIndex 2 it is "02_Auto.dat". This
            // leaves no free slot and guarantees the auto-save file exists.
            for (int i = 1; i <= 10; i++)
            {
                string f = GameData.shortSaveGamePath + i.ToString("00") + (i == GameData.gameFileIndex ? "_Auto" : "") + ".dat";
                if (!GameData.ExistsAnySaveFile(i) || (i == GameData.gameFileIndex && !File.Exists(f))) { File.WriteAllText(f, "kept"); made.Add(f); }
            }
            string auto = GameData.shortSaveGamePath + GameData.gameFileIndex.ToString("00") + "_Auto.dat";
            // The auto-save's bytes are kept to show that the new-game attempt leaves it
            // untouched.
            byte[] before = File.ReadAllBytes(auto);
            MenuControl menu = Object.FindObjectsOfType<MenuControl>().First();
            Click(menu.transform, "Panel/BtnOptions");
            Harness.Run(0.1f);
            Toggle autoSaveToggle = menu.setupControl.transform.Find("GeneralPanel/AutoSaveMode").GetComponent<Toggle>();
            // Turning the toggle on and then off makes the off change fire even if the option was
            // already off.
            autoSaveToggle.isOn = true;
            autoSaveToggle.isOn = false;
            Assert.True(File.Exists(auto), "the last game's auto-save stays");
            Press(KeyCode.Escape);

            Click(menu.transform, "Panel/BtnNewGame");
            Harness.Run(0.1f);
            NewGameSetupControl setup = menu.newGameSetupControl;
            setup.transform.Find("NameInput").GetComponent<InputField>().onEndEdit.Invoke("Crowded");
            Click(setup.transform, "StartingShip/BtnChoose");
            foreach (Button card in setup.transform.Find("ShipsPanel/Content").GetComponentsInChildren<Button>())
                if (setup.newGameSetup.shipID == 0) card.onClick.Invoke();
            Click(setup.transform, "BtnStart");
            Harness.Run(1f);
            // With every slot used, the start is refused and the Menu scene stays active.
            Assert.Equal("Menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            Assert.Equal(before, File.ReadAllBytes(auto));
        }
        finally
        {
            GameOptions.SetAutoSave(autoSave);
            Harness.End();
            foreach (string f in made) if (File.Exists(f)) File.Delete(f);
        }
    }

    // Items 13 and 14: the seat dialog seats only hired crew; the captain dialog refuses with the captain requirement.
    [Fact]
    public void CrewDialogsSeatOnlyHiredCrewAndNameTheCaptainRequirement()
    {
        try
        {
            SpaceShip ss = Harness.NewGame();
            PlayerControl pc = ss.GetComponent<PlayerControl>();
            // All pilots are removed and the ship recalculated, so the Pilot seat is open.
            ss.shipData.members.RemoveAll(m => m.position == CrewPosition.Pilot);
            pc.CalculateShip(true);
            // A crew member created with false for the last argument, not yet hired.
            CrewMember notHired = CrewDB.CreateCrewMember(1, 1, 1, PersonalityType.Greedy, false);
            CrewAssignDialog dialog = Canvas("CrewAssignDialog").GetComponent<CrewAssignDialog>();
            dialog.Open(notHired);
            Harness.Run(0.1f);
            dialog.GetComponentsInChildren<CrewPositionSlot>().First(s => s.crewPosition == CrewPosition.Pilot).GetComponent<Button>().onClick.Invoke();
            // Clicking the Pilot slot must not add the unhired member to the ship's crew.
            Assert.DoesNotContain(ss.shipData.members, m => m.crewMemberID == notHired.id);
            dialog.gameObject.SetActive(false);

            CrewMember captain = CrewDB.CreateCrewMember(1, 1, 1, PersonalityType.Cautious, false);
            // The captain candidate is placed in the hold as a crew entry, so the captain dialog
            // lists it.
            ss.cs.StoreItem(ItemEntry.ENTRY_CREW, captain.id, captain.rarity, 1, 0, -1, -1);
            // Both ranks are set to 0 before the captain is offered.
            PChar.Char.fighterPilot = 0;
            PChar.Char.fleetCommander = 0;
            PlayerFleetMember member = new PlayerFleetMember { name = "Wing", level = 1 };
            PChar.Char.mercenaries.Add(member);
            AssignCaptainDialog acd = Canvas("AssignCaptainDialog").GetComponent<AssignCaptainDialog>();
            Click(Canvas("PlayerUI"), "BtnFleet");
            Click(Canvas("Fleet/List").GetComponentsInChildren<FleetRow>().Single().transform, "BtnCaptain");
            Harness.Run(0.1f);
            // Single is used for the fleet row and the slot, so the test also checks that exactly
            // one of each is shown.
            Click(acd.GetComponentsInChildren<CrewAssignSlot>().Single().transform, "Button");
            // A refused assignment leaves the member's crewMemberID at -1.
            Assert.Equal(-1, member.crewMemberID);
            // The warning must contain the captain's requirement in bold.
            Assert.Contains("<b>" + captain.GetRequirement(true) + "</b>", InfoPanelControl.inst.warningText.text);
        }
        finally { Harness.End(); }
    }

    // Item 15: the fleet panel, hidden while the player has no fleet, names the first ship that joins.
    [Fact]
    public void TheFleetPanelsFirstRowNamesTheShip()
    {
        try
        {
            Harness.NewGame();
            // With no mercenaries, the fleet panel starts hidden.
            Assert.False(FleetControl.instance.gameObject.activeSelf);
            PChar.Char.mercenaries.Add(new PlayerFleetMember { name = "Wing", level = 1 });
            Click(Canvas("PlayerUI"), "BtnFleet");
            Assert.StartsWith("Wing", FleetControl.instance.listParent.GetChild(0).GetComponentInChildren<Text>().text);
        }
        finally { Harness.End(); }
    }

    // Item 16: a ship card in the new-game setup compares with the ship chosen there.
    [Fact]
    public void AShipCardComparesWithTheChosenShip()
    {
        try
        {
            Harness.Start("Menu");
            Harness.Run(0.5f);
            MenuControl menu = Object.FindObjectsOfType<MenuControl>().First();
            menu.transform.Find("Panel/BtnNewGame").GetComponent<Button>().onClick.Invoke();
            NewGameSetupControl setup = menu.newGameSetupControl;
            Button choose = setup.transform.Find("StartingShip/BtnChoose").GetComponent<Button>();
            choose.onClick.Invoke();
            PerkControl[] cards = setup.transform.Find("ShipsPanel/Content").GetComponentsInChildren<PerkControl>();
            // The first card is clicked to choose its ship, and chosen must be a ship id above 0.
            cards[0].GetComponent<Button>().onClick.Invoke();
            int chosen = setup.newGameSetup.shipID;
            Assert.True(chosen > 0);
            // Clicking choose again reopens the list, and the card compared is any whose name
            // differs from the chosen ship's.
            choose.onClick.Invoke();
            PerkControl other = cards.First(c => c.transform.Find("Name").GetComponent<Text>().text != ShipDB.GetModel(chosen).GetModelNameModified());
            // Pointer-enter is sent with null event data, as the tooltip needs no pointer details.
            other.GetComponent<UnityEngine.EventSystems.EventTrigger>().OnPointerEnter(null);
            Assert.Contains(ShipDB.GetModel(chosen).GetModelNameModified(), Canvas("Tooltip2/Text").GetComponent<Text>().text);
        }
        finally { Harness.End(); }
    }

    // ---------- issue 27 ----------

    // Items 1, 2: a hold row's tooltip compares with the installed part of the same main effect (none where none
    // is installed) and names the knowledge rank, the highest included.
    [Fact]
    public void EquipmentTooltipsCompareWithTheSameKindAndNameTheRank()
    {
        try
        {
            SpaceShip ship = Harness.NewGame();
            Text tip = Canvas("Tooltip/Text").GetComponent<Text>(), tip2 = Canvas("Tooltip2/Text").GetComponent<Text>();
            // Stores one piece of equipment, closes the inventory if it is open, then reopens it
            // so the rows include the new item. It then hovers that item's row, whose index counts
            // only hold entries with stockStationID -1.
            System.Action<int> hover = id =>
            {
                ship.cs.StoreItem(2, id, 1);
                if (Canvas("Inventory/Panel").gameObject.activeSelf) Canvas("PlayerUI/BtnInventory").GetComponent<Button>().onClick.Invoke();
                Canvas("PlayerUI/BtnInventory").GetComponent<Button>().onClick.Invoke();   // opened with its rows
                Transform row = Canvas("Inventory/Panel/Cargo").GetChild(ship.cs.cargo.FindAll(c => c.stockStationID == -1).FindIndex(c => c.itemType == 2 && c.itemID == id));
                row.GetComponent<UnityEngine.EventSystems.EventTrigger>().OnPointerEnter(null);
            };
            int reactor = ship.shipData.equipments[0].equipmentID;
            // The installed equipment whose main effect is type 3 is used for comparison.
            InstalledEquipment drive = ship.shipData.equipments.Find(e => EquipmentDB.GetEquipment(e.equipmentID).effects[0].type == 3);
            // The first installed piece must have effect type 0, so it is of a different kind from
            // the hovered drive.
            Assert.Equal(0, EquipmentDB.GetEquipment(reactor).effects[0].type);
            hover(1);   // Ion Impulse Drive
            Assert.Contains(new GenericCargoItem(2, drive.equipmentID, drive.rarity).str, tip2.text);
            // The type-0 piece must not appear in the comparison.
            Assert.DoesNotContain(new GenericCargoItem(2, reactor, 1).str, tip2.text);

            // A kind not installed: no comparison; a piece three tech levels up names the top rank.
            int other = Enumerable.Range(0, 66).First(id => EquipmentDB.GetEquipment(id).TechLevel(1) >= PChar.techLevel + 3
                && !ship.shipData.equipments.Exists(e => EquipmentDB.GetEquipment(e.equipmentID).effects[0].type == EquipmentDB.GetEquipment(id).effects[0].type));
            hover(other);
            // With nothing of that kind installed, the comparison tooltip stays hidden.
            Assert.False(tip2.gameObject.activeInHierarchy, "nothing to compare");
            Assert.Contains("at rank <b>" + Lang.Get(5, 306) + "(", tip.text);
        }
        finally { Harness.End(); }
    }

    // Item 4: a patrol sent after the player comes within the range it chases, and keeps its target.
    [Fact]
    public void PatrolsArePlacedWithinTheRangeTheyChase()
    {
        try
        {
            SpaceShip player = Harness.NewGame();
            for (int i = 0; i < 8; i++)
            {
                SpaceShip e = Enemy(player);
                // Each patrol must spawn between 150 and 300 units from the player.
                Assert.InRange(Vector3.Distance(e.transform.position, player.transform.position), 150f, 300f);
                Assert.Equal(player.transform, e.GetComponent<AIControl>().target);
                // Deactivating the patrol keeps it out of the next Enemy call, since
                // FindObjectsOfType returns only active objects.
                e.gameObject.SetActive(false);
            }
        }
        finally { Harness.End(); }
    }

    // Item 5: a ship that rams an asteroid damages it, without an exception.
    [Fact]
    public void RammingAnAsteroidDamagesIt()
    {
        List<string> errors = new List<string>();
        // Only exceptions are collected; other log types are ignored.
        Application.LogCallback log = (m, trace, t) => { if (t == LogType.Exception) errors.Add(m + trace); };
        try
        {
            SpaceShip ship = Harness.NewGame(3);
            Asteroid rock = Object.FindObjectsOfType<Asteroid>().First();
            // The handler is attached after NewGame, so logs from setup are not counted.
            Application.logMessageReceived += log;
            // The ship starts 20 units behind the asteroid on z and moves toward it at 40 per
            // second, reaching it within the one-second run.
            ship.transform.position = rock.transform.position + new Vector3(0, 0, -20);
            ship.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 40);
            Harness.Run(1f);
            Assert.Empty(errors);
            // The asteroid may be destroyed by the impact. Unity's overloaded == makes a destroyed
            // one compare equal to null, which also passes.
            Assert.True(rock == null || rock.currHP < rock.baseHP, "the asteroid is damaged");
        }
        finally { Application.logMessageReceived -= log; Harness.End(); }
    }

    // ---------- seen in use (issue 30) ----------

    // Items 1, 2, 4 and 8: of two hunts, beating a target completes its own; a board's clear-out is met by its own
    // sector's hideout, not by the same index in another sector; destroying higher-level ships and taking a field's
    // last crystal are counted; the Space Pilot ranks name the stats they raise.
    [Fact]
    public void HuntsAndClearOutsAreMetByTheirOwnTargetsDeedsAreCountedAndRanksNameTheirStats()
    {
        try
        {
            Station giver = null;
            // Seeds are tried until a station is found that the player may deal with (reputation
            // rank above -3) and that offers a refCode 5 quest. Sectors are generated on demand so
            // their stations have quests.
            for (int seed = 1; giver == null && seed < 20; seed++)
            {
                Harness.NewGame(seed);
                giver = GameData.data.stationList.FirstOrDefault(st =>
                {
                    TSector t = GameData.data.sectors[st.sectorIndex];
                    if (!t.generated) t.GenerateSectorData(2);
                    return PChar.GetRepRank(st.factionIndex) > -3 && st.quests.Any(sq => sq.quest.refCode == 5);
                });
            }
            // Two hunts in another sector, with a hideout of the clear-out's index there, its ships above the player's level.
            TSector home = GameData.data.sectors[giver.sectorIndex], other = GameData.data.sectors.First(t => t != home && t.stationIDs.Count == 0);
            if (!other.generated) other.GenerateSectorData(2);
            Quest[] hunts = new Quest[2];
            for (int i = 0; i < 2; i++)
            {
                // Each hunt is offered with its objective pointing at the other sector's
                // coordinates, and its par1 is set to the Pirates faction.
                hunts[i] = QuestJobTests.Offer(giver, 11, o => { o[0].par1 = other.x; o[0].par2 = other.y; });
                hunts[i].par1 = (int)TFaction.Pirates;
            }
            DockingUI dock = QuestJobTests.TravelAndDock(giver);
            Quest clear = QuestJobTests.Take(dock, q => q.refCode == 5);
            QuestJobTests.Take(dock, q => q == hunts[0]);
            QuestJobTests.Take(dock, q => q == hunts[1]);
            // The clear-out's hideout index, which the fake hideouts in the other sector mirror.
            int h = clear.objectives[0].par3;
            other.hideouts.Clear();
            // Hideouts 0 to h are added, all but the last already cleared. With h = 2, indices 0
            // and 1 are cleared and 2 is open, at two levels above the player.
            for (int i = 0; i <= h; i++) other.hideouts.Add(new Hideout { type = HideoutType.Marauder, cleared = i < h, x = 600f, y = 0f, level = PChar.Char.level + 2 });
            Press(GameOptions.defaultKeys.launchShip);
            GameManager.instance.gameData.GoToSector(other.x, other.y, 0f, 0f);
            Run(0.5f);
            // The ships the scene placed about its hideouts, all destroyed by the player.
            System.Action destroyHideoutShips = () =>
            {
                // hideoutShips is private. Its keys are copied to a list before hitting, so
                // destroying ships cannot change the dictionary during iteration.
                var ships = (Dictionary<AIControl, int>)typeof(GameManager).GetField("hideoutShips", Private).GetValue(GameManager.instance);
                foreach (AIControl a in ships.Keys.ToList()) QuestJobTests.Hit(a.GetComponent<SpaceShip>(), 1e6f);
            };
            int higher = GameData.data.GetDeedCount("DefeatedHigherLevelEnemy");
            destroyHideoutShips();
            Assert.True(other.hideouts[h].cleared);
            // The three ships placed about the hideout, each above the player's level, must each
            // count as a deed.
            Assert.Equal(higher + 3, GameData.data.GetDeedCount("DefeatedHigherLevelEnemy"));
            // Clearing the same index in another sector must leave the clear-out active and the
            // home hideout untouched.
            Assert.Contains(clear, PChar.Char.activeQuests);
            Assert.False(home.hideouts[h].cleared);

            SpaceShip npc = Object.FindObjectsOfType<AIControl>().Single(a => a.Char == GameData.data.NPCs[hunts[1].objectives[0].par1]).GetComponent<SpaceShip>();
            // The NPC is hit for 20% of its base HP until it falls below 30%, at most 20 times.
            // From full HP, hits at 100%, 80%, 60% and 40% leave it at 20% after four hits.
            for (int i = 0; i < 20 && npc.currHP >= npc.baseHP * 0.3f; i++) QuestJobTests.Hit(npc, npc.baseHP * 0.2f);
            Run(0.6f);
            // Beating one hunt's target completes only that hunt.
            Assert.DoesNotContain(hunts[1], PChar.Char.activeQuests);
            Assert.Contains(hunts[0], PChar.Char.activeQuests);

            QuestJobTests.TravelAndDock(giver);
            Press(GameOptions.defaultKeys.launchShip);
            destroyHideoutShips();
            // Clearing the hideout in its own sector completes the clear-out.
            Assert.True(home.hideouts[h].cleared);
            Assert.DoesNotContain(clear, PChar.Char.activeQuests);

            // A field whose other crystals are taken: its last asteroid broken and its ore flown into.
            Harness.NewGame(3);
            PChar.Char.showTutorial = false;
            AsteroidField field = GameData.data.GetCurrentSector().asteroidFields.Single();
            // Range(1, count - 1) marks every crystal but index 0 as collected. A count of 5 marks
            // 1, 2, 3 and 4.
            field.collectedCrystals.AddRange(Enumerable.Range(1, field.asteroidCount - 1));
            // The scene is reloaded so the field spawns only its one remaining asteroid; Single
            // throws otherwise.
            UnityEngine.SceneManagement.SceneManager.LoadScene("Scene_1");
            Run(0.5f);
            SpaceShip ship = GameObject.FindGameObjectWithTag("Player").GetComponent<SpaceShip>();
            Asteroid rock = Object.FindObjectsOfType<Asteroid>().Single();
            // Damage of the asteroid's full base HP with shields ignored breaks it.
            rock.Apply_Damage(rock.baseHP, TDamage.baseNone, DamageType.IgnoreShields, rock.transform.position, ship, WeaponImpact.normal);
            Run(0.5f);
            // Moving the field's ore onto the ship has it flown into and collected.
            Object.FindObjectsOfType<Collectible>().First(c => c.asteroidFieldIndex == 0).transform.position = ship.transform.position;
            Run(0.5f);
            Assert.Equal(1, GameData.data.GetDeedCount("ClearedAsteroidField"));

            // Space Pilot 50: the character screen names armour for ranks 2, 8 and 11, cargo, weapon and equipment space for 3, 9 and 10.
            PChar.Char.fighterPilot = 50;
            GameObject.FindGameObjectWithTag("MainCanvas").transform.Find("PlayerUI/BtnCharacter").GetComponent<Button>().onClick.Invoke();
            string[] ranks = GameObject.FindGameObjectWithTag("MainCanvas").transform.Find("Character/MainPanel/SpacePilotBonus").GetComponent<Text>().text.Split('\n');
            // Each rank's line is found by its value in two digits: rank 2 looks for "(10)", rank
            // 9 for "(45)".
            System.Func<int, string> rank = r => ranks.First(l => l.Contains("(" + (r * 5).ToString("00") + ")"));
            Assert.Contains("Armor:", rank(2));
            Assert.Contains("Cargo space:", rank(3));
            Assert.Contains("Weapon space:", rank(9));
            Assert.Contains("Equipment space:", rank(10));
        }
        finally { Harness.End(); }
    }
}
