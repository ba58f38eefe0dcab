// Ship and combat jobs (issue 8): J16 build and stats, J17 flight and upkeep, J18 damage and death,
// J19 shots, J23 melee aura, J30 HP bars and floating numbers, J33 scripted NPC defeat.
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShipJobTests
{
    // Exceptions and errors the frame loop logged since the game started.
    static readonly System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();
    static void OnLog(string message, string stack, LogType type)
    {
        if (type == LogType.Exception || type == LogType.Error) errors.Add(message + " " + stack);
    }
    static string Errors() { return string.Join("\n", errors.Distinct().Take(5)); }

    // A new game from the menu, as StartTests starts it; the player's ship in Scene_1, steered by keys.
    static SpaceShip NewGame()
    {
        Harness.Start("Menu");
        errors.Clear();
        Application.logMessageReceived -= OnLog;
        Application.logMessageReceived += OnLog;
        NewGameSetupControl setup = Harness.NewGameSetup();
        setup.newGameSetup.steerMode = 1; // keys turn the ship, the mouse does not
        setup.transform.Find("BtnStart").GetComponent<Button>().onClick.Invoke();
        PChar.Char.showTutorial = false; // tutorials off (the tutorial panel's toggle), so none pauses the game
        Harness.Run(1f);
        // The start sector's stations, asteroids, loot and ships stand at random places; moved far off, none is rammed,
        // hit or joins a fight here.
        SpaceShip own = GameObject.FindGameObjectWithTag("Player").GetComponent<SpaceShip>();
        foreach (GameObject station in GameObject.FindGameObjectsWithTag("Station")) station.transform.position += new Vector3(5000, 0, 5000);
        foreach (GameObject rock in GameObject.FindGameObjectsWithTag("Asteroid")) rock.transform.position += new Vector3(5000, 0, 5000);
        foreach (Collectible loot in Object.FindObjectsOfType<Collectible>()) loot.transform.position += new Vector3(5000, 0, 5000);
        foreach (SpaceShip ship in Object.FindObjectsOfType<SpaceShip>()) if (ship != own) ship.transform.position += new Vector3(5000, 0, 5000);
        return own;
    }

    // A pirate of the given level in a patrol ship, spawned by the game manager at the given point.
    static SpaceShip Pirate(Vector3 at, int level = 1, int rank = 0)
    {
        AICharacter c = new AICharacter();
        c.factionIndex = (int)TFaction.Pirates;
        c.AIType = (sbyte)AIType.Pirate;
        c.level = level;
        c.rank = rank;
        c.shipData = (SpaceShipData)typeof(GameManager).GetMethod("PatrolShip", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(GameManager.instance, new object[] { c.factionIndex, level });
        GameObject go = GameManager.instance.SpawnShip(c, at);
        go.transform.position = at;
        Harness.Run(0.1f);
        return go.GetComponent<SpaceShip>();
    }

    static KeyCode Key(int index) { return GameManager.instance.GetControlKey(index); }

    // ---------- J16 ship build and stats ----------

    [Fact]
    public void ShipIsBuiltFromItsModelAndGearAndARefitChangesItsStats()
    {
        try
        {
            SpaceShip ss = NewGame();
            ShipModel model = ss.GetComponentInChildren<ShipModel>();
            Assert.NotNull(model);
            Assert.Equal(ss.shipData.shipModelID, model.data.id);
            // Weapons mounted, one per equipped weapon, each on a turret slot of the model.
            Assert.Equal(ss.shipData.weapons.Count, ss.weapons.Count);
            Assert.Equal(model.data.weaponSpace, ss.weaponSlots.childCount);
            Assert.All(ss.weapons, w => Assert.NotNull(ss.weaponSlots.GetChild(w.weaponSlotIndex).GetComponent<WeaponTurret>()));
            // Hull from the model (no hull gear), cargo space from the model.
            Assert.Equal(model.data.hullPoints, ss.baseHP);
            Assert.Equal(model.data.cargoSpace, ss.cs.cargoSpace);
            Assert.True(ss.stats.baseShield > 0 && ss.stats.maxSpeed > 0 && ss.stats.turnSpeed > 0 && ss.stats.baseEnergy > 0);

            // A refit: two armour platings (2 armour, 8 mass each) and recalculation.
            int armor = ss.armor;
            float mass = ss.stats.mass;
            float turn = ss.stats.turnSpeed;
            ss.shipData.equipments.Add(new InstalledEquipment { equipmentID = 13, rarity = 1, qnt = 2 });
            ss.GetComponent<PlayerControl>().CalculateShip(true);
            Assert.Equal(armor + 4, ss.armor);
            Assert.Equal(mass + 16, ss.stats.mass, 3);
            Assert.True(ss.stats.turnSpeed < turn, "a heavier ship turns slower");
            Assert.True(ss.DamageTakenMod(0, 0) < 1f, "armour cuts damage");
            Assert.Equal(ss.shipData.weapons.Count, ss.weapons.Count);
        }
        finally { Harness.End(); }
    }

    // ---------- J17 flight and upkeep ----------

    [Fact]
    public void ShipFliesUnderItsCapsSpendsAndRegainsEnergyAndOverheats()
    {
        try
        {
            SpaceShip ss = NewGame();
            Rigidbody rb = ss.GetComponent<Rigidbody>();
            Input.SetKey(Key(GameManager.KEY_ACCELERATE), true);
            Harness.Run(6f);
            Assert.True(ss.transform.position.z > 20f, "the ship moved forward: " + ss.transform.position);
            // Clamped each physics step (one step's thrust may show on top, as in the engine).
            float cap = ss.stats.maxSpeed * ss.energyMmt.valueMod(2);
            Assert.True(rb.velocity.magnitude <= cap * 1.05f, "speed capped at " + cap + ": " + rb.velocity.magnitude);
            Assert.True(rb.velocity.magnitude > cap * 0.9f, "near the cap: " + rb.velocity.magnitude);
            Input.SetKey(Key(GameManager.KEY_ACCELERATE), false);

            // Turning right by key (steer mode 1).
            float yaw = ss.transform.eulerAngles.y;
            Input.SetKey(Key(GameManager.KEY_STRAFE_RIGHT), true);
            Harness.Run(0.5f);
            Input.SetKey(Key(GameManager.KEY_STRAFE_RIGHT), false);
            Assert.True(Mathf.DeltaAngle(yaw, ss.transform.eulerAngles.y) > 1f, "turned right");

            // A capacitor bank (+20 energy) and an afterburner fitted; energy and shields fill up over time.
            ss.shipData.equipments.Add(new InstalledEquipment { equipmentID = 2, rarity = 1, qnt = 1 });
            ss.shipData.equipments.Add(new InstalledEquipment { equipmentID = 50, rarity = 1, qnt = 1, buttonCode = KeyCode.LeftShift });
            ss.GetComponent<PlayerControl>().CalculateShip(true);
            Assert.True(ss.stats.baseEnergy > 20 && ss.stats.speedBoost > 0 && ss.stats.canRoll);
            Harness.Run(20f);
            Assert.Equal(ss.stats.baseEnergy, ss.stats.currEnergy, 2);
            Assert.Equal(ss.stats.baseShield * ss.energyMmt.valueMod(1), ss.stats.currShield, 2);

            // A roll costs 8 energy.
            Input.SetKey(Key(GameManager.KEY_ROLL_LEFT), true);
            Harness.Run(Harness.Frame);
            Input.SetKey(Key(GameManager.KEY_ROLL_LEFT), false);
            Assert.Equal(ss.stats.baseEnergy - 8f, ss.stats.currEnergy, 0);
            Harness.Run(5f);

            // Boosting spends energy and lifts the speed cap.
            Input.SetKey(Key(GameManager.KEY_ACCELERATE), true);
            Input.SetKey(Key(GameManager.KEY_BOOST), true);
            Harness.Run(1.5f);
            Assert.True(ss.stats.currEnergy < ss.stats.baseEnergy - 1f, "boost spends energy");
            Assert.True(rb.velocity.magnitude > cap * 1.05f, "boosted past the cap: " + rb.velocity.magnitude);
            Input.SetKey(Key(GameManager.KEY_BOOST), false);
            Input.SetKey(Key(GameManager.KEY_ACCELERATE), false);

            // Firing heats the slot; an overheated slot's weapons are locked 3 s.
            Weapon w = ss.weapons[0];
            int slot = w.weaponSlotIndex;
            Input.SetKey(w.key, true);
            float t = 0;
            while (t < 30f && ss.weaponSlotHeat[slot] < ss.slotHeatCap[slot] - 1) { Harness.Run(0.1f); t += 0.1f; ss.stats.currEnergy = ss.stats.baseEnergy; }
            Assert.True(ss.weaponSlotHeat[slot] >= ss.slotHeatCap[slot] - 1, "firing heats the slot up to its cap");
            // Still holding the trigger: the locked slot fires no more and cools.
            Harness.Run(0.1f);
            float heat = ss.weaponSlotHeat[slot];
            Harness.Run(2f);
            Assert.True(ss.weaponSlotHeat[slot] < heat - 5f, "the locked slot cools: " + heat + " to " + ss.weaponSlotHeat[slot]);
            Input.SetKey(w.key, false);

            // The warp cooldown runs down.
            ss.warpCooldown = 2f;
            Harness.Run(2.5f);
            Assert.True(ss.warpCooldown <= 0, "warp cooldown " + ss.warpCooldown + " hp " + ss.currHP + " energy " + ss.stats.currEnergy + " " + Errors());
        }
        finally { Harness.End(); }
    }

    // ---------- J18 damage and death ----------

    static WeaponImpact Hit() { return new WeaponImpact((int)ImpactMode.SingleHit, (int)ImpactTextMode.Normal); }

    [Fact]
    public void HitsTakeTheShieldThenTheHullAndTheKillPaysXpReputationAndLootShownOnTheCharacterScreen()
    {
        try
        {
            SpaceShip player = NewGame();
            SpaceShip pirate = Pirate(player.transform.position + new Vector3(0, 0, 60));
            pirate.shipData.cargo.Add(new CargoItem { itemType = ItemEntry.ENTRY_ITEM, itemID = 4, qnt = 3 });
            pirate.stats.currShield = 10f;
            pirate.currHP = pirate.baseHP;
            float taken = pirate.DamageTakenMod(0, 0);

            // A hit smaller than the shield only takes shield; the pirate turns on the player.
            pirate.Apply_Damage(4f, TDamage.baseNone, DamageType.Normal, pirate.transform.position, player, Hit());
            Assert.Equal(10f - 4f * taken, pirate.stats.currShield, 3);
            Assert.Equal(pirate.baseHP, pirate.currHP);
            Assert.Same(player.transform, pirate.AIControl.target);
            // A bigger one breaks the shield and the rest goes to the hull, shown as floating numbers.
            pirate.Apply_Damage(30f, TDamage.baseNone, DamageType.Normal, pirate.transform.position, player, Hit());
            Assert.Equal(0f, pirate.stats.currShield);
            Assert.Equal(pirate.baseHP - (30f * taken - (10f - 4f * taken)), pirate.currHP, 2);
            Assert.True(pirate.hpBarControl.GetComponentsInChildren<FloatingText>().Length >= 2, "damage numbers float over the bar");
            // Faded numbers go back to the pool, which hands them out over the bar of the next hit.
            Harness.Run(2f);
            pirate.Apply_Damage(5f, TDamage.baseNone, DamageType.Normal, pirate.transform.position, player, Hit());
            Assert.All(pirate.hpBarControl.GetComponentsInChildren<FloatingText>(), f => Assert.True(f.transform.localPosition.magnitude < 150f));
            // Repair heals the hull, shields-only damage leaves it.
            float hp = pirate.currHP;
            pirate.Apply_Damage(5f, TDamage.baseNone, DamageType.Repair, pirate.transform.position, null, Hit());
            Assert.Equal(hp + 5f / pirate.stats.repairCost, pirate.currHP, 2);
            pirate.Apply_Damage(50f, TDamage.baseNone, DamageType.ShieldsOnly, pirate.transform.position, player, Hit());
            Assert.Equal(hp + 5f / pirate.stats.repairCost, pirate.currHP, 2);

            // The kill: XP for the player, pirates' reputation drops, the hold's cargo drops as loot.
            float xp = PChar.Char.currXP;
            int rep = PChar.GetRep((int)TFaction.Pirates);
            int loot = Object.FindObjectsOfType<Collectible>().Length;
            pirate.Apply_Damage(10000f, TDamage.baseNone, DamageType.IgnoreShields, pirate.transform.position, player, Hit());
            Harness.Run(0.2f);
            Assert.True(pirate == null, "the ship is gone");
            Assert.True(PChar.Char.currXP > xp, "XP earned");
            Assert.True(PChar.GetRep((int)TFaction.Pirates) < rep, "reputation with the pirates drops");
            Assert.True(Object.FindObjectsOfType<Collectible>().Length > loot, "loot dropped");

            // The character screen, opened after the kill: the level bar, the XP by kind, the deeds and the three bonuses.
            Transform canvas = GameObject.FindGameObjectWithTag("MainCanvas").transform, panel = canvas.Find("Character/MainPanel");
            canvas.Find("PlayerUI/BtnCharacter").GetComponent<Button>().onClick.Invoke();
            float bar = panel.Find("LevelBar").GetComponent<Image>().fillAmount;
            Assert.True(bar > 0f, "the kill's XP fills the level bar");
            Assert.Equal(PChar.GetXPProgress(), bar);
            Assert.Contains(Lang.Get(SkillDB.LangSection, 217) + ": <b>" + PChar.Char.xpCount.Sum().ToString("N0") + "</b>", panel.Find("XPStats").GetComponent<Text>().text);
            Assert.Equal(PChar.GetGeneralStats(), panel.Find("GeneralStats").GetComponent<Text>().text);
            Assert.Contains(Lang.Get(0, 390, "<b>1</b>"), panel.Find("GeneralStats").GetComponent<Text>().text);   // ships destroyed
            Assert.Contains(Lang.Get(5, 395), panel.Find("ExplorerBonus").GetComponent<Text>().text);
            Assert.Contains(Lang.Get(5, 400), panel.Find("FleetCommanderBonus").GetComponent<Text>().text);
            Assert.Contains(Lang.Get(0, 350), panel.Find("SpacePilotBonus").GetComponent<Text>().text);
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void ThePlayersDeathEndsTheGameAndGoesBackToTheMenu()
    {
        try
        {
            SpaceShip player = NewGame();
            SpaceShip pirate = Pirate(player.transform.position + new Vector3(0, 0, 60));
            player.Apply_Damage(100000f, TDamage.baseNone, DamageType.Normal, player.transform.position, pirate, Hit());
            Assert.True(player.GetComponent<PlayerControl>().isDead);
            Assert.False(GameManager.instance.inGame);
            Harness.Run(GameManager.instance.deathSequenceTime + 1f);
            Assert.Equal("Menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void ADestroyedStationLeavesTheSectorForGoodAndPaysXp()
    {
        try
        {
            SpaceShip player = NewGame();
            GameObject stationGO = GameObject.FindGameObjectWithTag("Station");
            SpaceShip station = stationGO.GetComponent<SpaceShip>();
            Station st = stationGO.GetComponent<AIStationControl>().station;
            float xp = PChar.Char.currXP;
            station.Apply_Damage(station.baseHP * 10f, TDamage.baseNone, DamageType.IgnoreShields, station.transform.position, player, Hit());
            Harness.Run(0.2f);
            Assert.True(stationGO == null, "the station is gone");
            Assert.True(StationSystem.GetStation(st.id, true).destroyed);
            Assert.Null(StationSystem.GetStation(st.id, false));
            Assert.Equal(1, GameData.data.deeds.Get("DestroyedSpaceStation").count);
            Assert.True(PChar.Char.currXP > xp, "XP earned");
        }
        finally { Harness.End(); }
    }

    // ---------- J19 shots ----------

    // A rock: an entity of no side with a round collider.
    static Entity Rock(Vector3 at, float radius)
    {
        GameObject rock = new GameObject("Rock");
        rock.transform.position = at;
        rock.AddComponent<SphereCollider>().radius = radius;
        rock.AddComponent<Rigidbody>().mass = 1f;
        Entity e = rock.AddComponent<Entity>();
        e.currHP = e.baseHP = 1000;
        e.ffSys = new FriendlyFireSystem(null, null, null);
        return e;
    }

    [Fact]
    public void FiredShotsComeFromThePoolHitTheTargetAndGoBack()
    {
        try
        {
            SpaceShip player = NewGame();
            Entity rock = Rock(player.transform.position + player.transform.forward * 25f, 2f);
            PlayerControl pc = player.GetComponent<PlayerControl>();
            pc.SetTarget(rock.transform);
            Weapon w = player.weapons.First(x => x.key == KeyCode.Mouse0);
            ProjPool pool = GameManager.instance.GetProjectilePool(w.projectileIndex);
            Input.SetKey(w.key, true);
            var flying = new System.Collections.Generic.HashSet<ProjectileControl>();
            for (int i = 0; i < 90; i++)
            {
                Harness.Run(Harness.Frame);
                flying.UnionWith(Object.FindObjectsOfType<ProjectileControl>());
            }
            Assert.NotEmpty(flying);
            Assert.All(flying, p => Assert.Same(pool, p.objPoolSys));
            Input.SetKey(w.key, false);
            Harness.Run(5f);
            Assert.True(rock.currHP < rock.baseHP, "the shots hit " + Errors());
            Assert.Empty(Object.FindObjectsOfType<ProjectileControl>());
            Assert.All(flying, p => Assert.Same(pool.objGroup, p.transform.parent));

            // The beam weapon burns the target through its LaserBeam-coloured line.
            BeamWeapon beam = player.weapons.OfType<BeamWeapon>().First();
            float hp = rock.currHP;
            Input.SetKey(beam.key, true);
            Harness.Run(1f);
            Assert.True(rock.currHP < hp, "the beam burns the target");
            LineRenderer line = beam.GetComponent<LineRenderer>();
            Assert.True(line.enabled);
            Assert.Equal(beam.baseLaserBeamObject.beamColor, line.startColor);
            Input.SetKey(beam.key, false);
            Harness.Run(0.5f);

            // Ramming a rock at speed 8 or more deals bump damage.
            Entity rock2 = Rock(player.transform.position + player.transform.forward * 6f, 1.5f);
            player.GetComponent<Rigidbody>().velocity = player.transform.forward * 20f;
            Harness.Run(0.5f);
            Assert.True(rock2.currHP < 1000, "the bump hurts " + Errors());
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void AHomingMissileFollowsItsTargetBlastsWithFalloffAndCanBeShotDown()
    {
        try
        {
            SpaceShip player = NewGame();
            // The player fits a homing missile launcher (blast radius 5) and two heavy flaks that can hit shots (one burst's
            // blast falloff may leave a missile with some HP).
            player.shipData.weapons.Add(new EquipedWeapon { weaponIndex = 9, key = KeyCode.Alpha8 });
            player.shipData.weapons.Add(new EquipedWeapon { weaponIndex = 36, key = KeyCode.Alpha9 });
            player.shipData.weapons.Add(new EquipedWeapon { weaponIndex = 36, key = KeyCode.Alpha9 });
            player.shipData.cargo.Add(new CargoItem { itemType = ItemEntry.ENTRY_ITEM, itemID = 14, qnt = 5 });
            PlayerControl pc = player.GetComponent<PlayerControl>();
            pc.CalculateShip(true);
            Harness.Run(0.1f);

            // A missile fired at a rock that then moves aside homes in on it; a smaller rock beside it takes less.
            Vector3 at = player.transform.position + player.transform.forward * 40f;
            Entity rock = Rock(at, 2f), rock2 = Rock(at + new Vector3(0, 0, 4f), 1f);
            rock.Rb.useGravity = rock2.Rb.useGravity = false;
            rock.gameObject.layer = rock2.gameObject.layer = 10; // the asteroids' layer, which blasts scan
            pc.SetTarget(rock.transform);
            Input.SetKey(KeyCode.Alpha8, true);
            for (int i = 0; i < 60 && Object.FindObjectOfType<Missle>() == null; i++) Harness.Run(Harness.Frame);
            Input.SetKey(KeyCode.Alpha8, false);
            Assert.NotNull(Object.FindObjectOfType<Missle>());
            rock.transform.position += player.transform.right * 15f;
            rock2.transform.position += player.transform.right * 15f;
            Harness.Run(3f);
            float hit = 1000 - rock.currHP, blast = 1000 - rock2.currHP;
            Assert.True(hit > 0 && blast > 0 && blast < hit, "falloff: " + hit + " " + blast + " " + Errors());

            // A pirate's missile at the player has 10 HP: the flak shoots it down and it goes back to its pool. Fired from
            // beyond the flak's range (50, where its shots burst), it meets the first burst; fired from within, it could
            // slip between bursts and hit.
            SpaceShip pirate = Pirate(player.transform.position + player.transform.forward * 90f);
            pirate.AIControl.enabled = false;
            pirate.shipData.weapons.Clear();
            pirate.shipData.weapons.Add(new EquipedWeapon { weaponIndex = 9 });
            pirate.shipData.cargo.Add(new CargoItem { itemType = ItemEntry.ENTRY_ITEM, itemID = 14, qnt = 5 });
            pirate.AIControl.InstallWeapons();
            Harness.Run(0.1f);
            pirate.weapons[0].Fire(player.transform, false);
            Missle missile = null;
            for (int i = 0; i < 60 && missile == null; i++) { Harness.Run(Harness.Frame); missile = Object.FindObjectOfType<Missle>(); }
            pirate.weapons[0].HoldFire();
            Assert.NotNull(missile);
            pc.SetTarget(missile.transform);
            Input.mousePosition = Camera.main.WorldToScreenPoint(player.transform.position);   // resting on the own ship, not on the pirate
            Input.SetKey(KeyCode.Alpha9, true);
            float hp = player.currHP;
            Harness.Run(3f);
            Input.SetKey(KeyCode.Alpha9, false);
            Assert.False(missile.gameObject.activeSelf, "shot down");
            Assert.True(missile.currHP <= 0.6f, "missile HP " + missile.currHP + " " + Errors());
            Assert.Equal(hp, player.currHP);
        }
        finally { Harness.End(); }
    }

    // ---------- J23 melee aura ----------

    [Fact]
    public void TheReaversSawAuraHurtsWhatIsInReachTenTimesASecond()
    {
        try
        {
            SpaceShip player = NewGame();
            // The player flies a Reaver, whose model carries the saw aura (2 damage, 10 hits a second).
            player.shipData.shipModelID = 4;
            player.GetComponent<PlayerControl>().CalculateShip(true);
            Harness.Run(0.2f);
            ProximityMeleeWeapon saw = player.GetComponentInChildren<ProximityMeleeWeapon>();
            Assert.NotNull(saw);

            GameObject rock = new GameObject("Rock");
            rock.transform.position = player.transform.position + new Vector3(4f, 0, 0);
            rock.AddComponent<SphereCollider>().radius = 1f;
            Entity e = rock.AddComponent<Entity>();
            e.currHP = e.baseHP = 1000;
            e.ffSys = new FriendlyFireSystem(null, null, null);
            Harness.Run(2f);
            float perSecond = 10 * 2 * player.DamageMod(0);
            Assert.InRange(1000 - e.currHP, perSecond * 1.5f, perSecond * 2.1f);
            Assert.True(saw.GetComponent<AudioSource>().isPlaying, "the saw sounds");
            Assert.True(saw.transform.Find("Particles").GetComponent<ParticleSystem>().isPlaying, "sparks fly");

            // Out of reach: no more damage, sound and sparks stop.
            rock.transform.position = player.transform.position + new Vector3(50f, 0, 0);
            Harness.Run(0.3f);
            float hp = e.currHP;
            Harness.Run(1f);
            Assert.Equal(hp, e.currHP);
            Assert.False(saw.GetComponent<AudioSource>().isPlaying);
            Assert.False(saw.transform.Find("Particles").GetComponent<ParticleSystem>().isPlaying);
        }
        finally { Harness.End(); }
    }

    // The pointer resting on a pirate for a quarter second makes it the target.
    [Fact]
    public void AHoveredPirateBecomesTheTarget()
    {
        try
        {
            SpaceShip player = NewGame();
            SpaceShip pirate = Pirate(player.transform.position + new Vector3(10, 0, 20));
            PlayerControl pc = player.GetComponent<PlayerControl>();
            System.Action<float> follow = seconds =>   // the pointer kept on the moving pirate
            {
                for (float t = 0; t < seconds - 1e-5f; t += Harness.Frame)
                {
                    Input.mousePosition = Camera.main.WorldToScreenPoint(pirate.transform.position);
                    Harness.Run(Harness.Frame);
                }
            };
            follow(0.1f);
            Assert.Null(pc.target);
            follow(0.2f);
            Assert.Same(pirate.transform, pc.target);
        }
        finally { Harness.End(); }
    }

    // ---------- J30 HP bars, labels, floating numbers ----------

    [Fact]
    public void AHostilesBarFollowsItShowsHpShieldNameAndRankAndGoesBackToThePoolOnDeath()
    {
        try
        {
            SpaceShip player = NewGame();
            SpaceShip pirate = Pirate(player.transform.position + new Vector3(20, 0, 40), 1, 1);
            HPBarControl bar = pirate.hpBarControl;
            Assert.NotNull(bar);
            Assert.Same(pirate.transform, bar.owner);
            Transform panel = bar.transform.Find("Panel");
            Text name = panel.Find("TextName").GetComponent<Text>();
            Assert.Equal(pirate.AIControl.Char.Name() + " [1]", name.text);
            Assert.Equal(GameOptions.hostileColor, name.color);
            Assert.True(panel.Find("ImageRank").gameObject.activeSelf, "an elite shows its star");

            pirate.Apply_Damage(30f, TDamage.baseNone, DamageType.IgnoreShields, pirate.transform.position, player, new WeaponImpact((int)ImpactMode.SingleHit, (int)ImpactTextMode.Persistent));
            pirate.Apply_Damage(20f, TDamage.baseNone, DamageType.IgnoreShields, pirate.transform.position, player, new WeaponImpact((int)ImpactMode.SingleHit, (int)ImpactTextMode.Persistent));
            Harness.Run(Harness.Frame);
            Assert.True(panel.Find("HPBar").gameObject.activeSelf, "a hurt ship shows its bar");
            Assert.Equal(pirate.currHP / pirate.baseHP, panel.Find("HPBar").localScale.x, 3);
            Assert.False(panel.Find("SPBar").GetComponent<Image>().enabled, "no shield, no shield bar");
            // Persistent numbers from one dealer add up in one text.
            PersistFloatingText[] persist = bar.GetComponentsInChildren<PersistFloatingText>();
            Assert.Single(persist);
            Assert.Equal((pirate.baseHP - pirate.currHP).ToString("0"), persist[0].GetComponentInChildren<Text>(true).text);
            Assert.Equal(Color.red, persist[0].GetComponentInChildren<Text>(true).color);
            // The bar sits over the ship on screen.
            Vector3 screen = Camera.main.WorldToScreenPoint(pirate.transform.position);
            Assert.Equal(screen.x, bar.transform.position.x, 1);
            Assert.Equal(screen.y + 30f, bar.transform.position.y, 1);

            // Beyond 300 units the bar hides, and shows again when close.
            pirate.transform.position = player.transform.position + new Vector3(0, 0, 350);
            Harness.Run(Harness.Frame);
            Assert.False(panel.Find("HPBar").gameObject.activeSelf);
            pirate.transform.position = player.transform.position + new Vector3(0, 0, 50);
            Harness.Run(Harness.Frame);
            Assert.True(panel.Find("HPBar").gameObject.activeSelf);
            // A cloaked hostile shows nothing.
            pirate.status.Set(ShipStatusName.Cloaked, true);
            pirate.CallUpdateBar();
            Assert.False(panel.gameObject.activeSelf);
            pirate.status.Set(ShipStatusName.Cloaked, false);
            pirate.CallUpdateBar();

            // On death the bar goes back to the pool.
            pirate.Apply_Damage(100000f, TDamage.baseNone, DamageType.IgnoreShields, pirate.transform.position, player, new WeaponImpact((int)ImpactMode.SingleHit, (int)ImpactTextMode.Normal));
            Harness.Run(0.2f);
            Assert.False(bar.gameObject.activeSelf);
            Assert.Null(bar.owner);
            Assert.Same(bar.gameObject, GameManager.instance.SpawnHPBar());
        }
        finally { Harness.End(); }
    }
}
