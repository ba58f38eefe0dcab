// Sector contents (issue 19), all placed by the game's own spawning in new games from the menu: asteroid
// fields (J8 geology), debris fields (J21), jump gates (J6), drifting objects and loot (J26), armed and
// laden NPCs (J20, J24), drones (J22) and the scripted NPC defeat (J33).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SectorJobTests
{
    static void Hit(Entity e, float dmg, SpaceShip by)
    {
        e.Apply_Damage(dmg, TDamage.baseNone, DamageType.IgnoreShields, e.transform.position, by, WeaponImpact.normal);
    }

    static int Carried(SpaceShip ss, int itemType, int itemID)
    {
        return ss.cs.cargo.Where(c => c.itemType == itemType && c.itemID == itemID && c.stockStationID == -1).Sum(c => c.qnt);
    }

    // A new game (seeds from the given one on) whose start sector passes the check.
    static SpaceShip NewGameWhere(System.Func<TSector, bool> check, int seed = 1)
    {
        for (int tries = 0; tries < 30; tries++)
        {
            SpaceShip ship = Harness.NewGame(seed + tries);
            if (check(GameData.data.GetCurrentSector())) return ship;
        }
        Assert.True(false, "no start sector fits");
        return null;
    }

    // A hostile patrol ship of the sector, as GameManager sends one, near the player.
    static SpaceShip Patrol(SpaceShip player)
    {
        typeof(GameManager).GetMethod("SpawnHostilePatrol", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(GameManager.instance, new object[] { GameData.data.GetCurrentSector() });
        Harness.Run(0.1f);
        SpaceShip e = Object.FindObjectsOfType<SpaceShip>().Last(s => s != player && s.GetComponent<AIControl>() != null && s.GetComponent<AIStationControl>() == null);
        e.transform.position = player.transform.position + new Vector3(0, 0, 80);
        return e;
    }

    // Gap 1: the start sector's asteroid field is in the scene; asteroids broken by the player drop their ore as
    // the field's crystals and give mining XP and geology; a taken crystal's asteroid is gone on return.
    [Fact]
    public void AsteroidsAreMinedForOreGeologyAndMiningXp()
    {
        try
        {
            SpaceShip ship = Harness.NewGame(3);
            PChar.Char.showTutorial = false;   // the geology tutorial would pause the game
            AsteroidField field = GameData.data.GetCurrentSector().asteroidFields.Single();
            Asteroid[] rocks = Object.FindObjectsOfType<Asteroid>();
            Assert.Equal(field.asteroidCount, rocks.Length);
            Assert.All(rocks, a => Assert.True(a.CompareTag("Asteroid") && a.gameObject.layer == 10 && a.minable));
            int geology = PChar.Char.geology;
            float miningXp = PChar.Char.xpCount[2];

            for (int i = 0; i < 2; i++)
            {
                Asteroid rock = rocks[i];
                Hit(rock, rock.baseHP, ship);
                Harness.Run(0.5f);
                Assert.True(rock == null, "the asteroid breaks");
            }
            Assert.Equal(geology + 1, PChar.Char.geology);
            Assert.True(PChar.Char.xpCount[2] > miningXp, "mining XP");

            Collectible ore = Object.FindObjectsOfType<Collectible>().First(c => c.asteroidFieldIndex == 0);
            Assert.Equal(ItemType.Ore, ItemDB.GetItem(ore.itemID).type);
            int id = ore.itemID, had = Carried(ship, ItemEntry.ENTRY_ITEM, id), crystal = ore.crystalID;
            ore.transform.position = ship.transform.position;   // flown into
            Harness.Run(0.5f);
            Assert.True(ore == null, "the ore is taken");
            Assert.True(Carried(ship, ItemEntry.ENTRY_ITEM, id) > had, "the ore is in the hold");
            Assert.Contains(crystal, field.collectedCrystals);

            SceneManager.LoadScene("Scene_1");
            Harness.Run(0.5f);
            Assert.Equal(field.asteroidCount - 1, Object.FindObjectsOfType<Asteroid>().Length);
        }
        finally { Harness.End(); }
    }

    // Gap 2: a ship holding debris camouflage is cloaked inside a debris field of its sector, and not outside.
    [Fact]
    public void DebrisFieldSwitchesTheCamouflageOnInsideAndOffOutside()
    {
        try
        {
            SpaceShip ship = NewGameWhere(s => s.debrisFields.Count > 0);
            ship.shipData.enhancements = new List<int> { 18 };   // the workshop's debris camouflage
            ship.changePassiveBuffs = true;
            ship.GetComponent<PlayerControl>().CalculateShip(true);
            Assert.IsType<PB_DebrisCamouflage>(ship.GetPassiveBuff(1));
            Harness.Run(0.5f);
            Assert.False(ship.IsCloaked);

            DebrisField field = GameData.data.GetCurrentSector().debrisFields[0];
            ship.transform.position = new Vector3(field.x, 0, field.y);
            Harness.Run(0.5f);
            Assert.True(ship.IsCloaked, "cloaked in the debris");
            ship.transform.position = new Vector3(field.x + field.radius + 50, 0, field.y);
            Harness.Run(0.5f);
            Assert.False(ship.IsCloaked, "seen outside it");
        }
        finally { Harness.End(); }
    }

    // Gap 3: the start sector's jump gate shows once the player is in sensor reach, and flying into it takes him
    // to the connected sector, beside that sector's gate back.
    [Fact]
    public void JumpGateShowsInReachAndTakesThePlayerToItsSector()
    {
        try
        {
            SpaceShip ship = NewGameWhere(s => s.jumpGates.Count > 0);
            TSector start = GameData.data.GetCurrentSector();
            JumpGate gate = start.jumpGates[0];
            Vector3 at = new Vector3(gate.x, 0, gate.y);
            JumpGateControl[] shown = Object.FindObjectsOfType<JumpGateControl>();
            Assert.Equal(Vector3.Distance(ship.transform.position, at) <= 500f * ship.stats.sensorPower, shown.Any(g => g.gate == gate));

            ship.transform.position = at * 0.8f;
            Harness.Run(1.2f);
            JumpGateControl control = Object.FindObjectsOfType<JumpGateControl>().Single(g => g.gate == gate);
            Assert.Equal("JumpGate", control.tag);
            ship.transform.position = at;
            Harness.Run(1f);

            TSector target = GameData.data.GetCurrentSector();
            Assert.Equal("Scene_1", SceneManager.GetActiveScene().name);
            Assert.True(target.x == gate.targetX && target.y == gate.targetY && target.generated);
            JumpGate back = target.jumpGates.Single(g => g.targetX == start.x && g.targetY == start.y);
            Vector3 arrived = GameObject.FindGameObjectWithTag("Player").transform.position;
            Assert.True(Vector3.Distance(arrived, new Vector3(back.x, 0, back.y)) < 100f);
        }
        finally { Harness.End(); }
    }

    // Gap 4: a generated sector has drifting loot (and wrecks in its debris fields) placed as derelicts that stay;
    // a taken one is forgotten by the sector.
    [Fact]
    public void SectorsHoldDriftingLootAndWrecks()
    {
        try
        {
            SpaceShip ship = NewGameWhere(s => s.debrisFields.Count > 0);
            TSector sector = GameData.data.GetCurrentSector();
            Assert.Contains(sector.driftingObjects, d => d.itemType == ItemEntry.ENTRY_ITEM && ItemDB.GetItem(d.itemID).randomDrop);
            Assert.Equal(sector.debrisFields.Count, sector.driftingObjects.Count(d => d.itemType == ItemEntry.ENTRY_SHIP));
            Collectible[] placed = Object.FindObjectsOfType<Collectible>();
            Assert.Equal(sector.driftingObjects.Count, placed.Length);
            Assert.All(placed, c => Assert.Equal(-1f, c.timeToDestroy));
            Collectible wreck = placed.First(c => c.itemType == ItemEntry.ENTRY_SHIP);
            Assert.Equal("Object", wreck.tag);

            Collectible loot = placed.First(c => c.itemType == ItemEntry.ENTRY_ITEM);
            int count = sector.driftingObjects.Count;
            loot.transform.position = ship.transform.position;
            Harness.Run(0.5f);
            Assert.True(loot == null);
            Assert.Equal(count - 1, sector.driftingObjects.Count);
        }
        finally { Harness.End(); }
    }

    // Gaps 5-8: a patrol is fitted with the faction's gear (a device it switches on when hurt) and goods; killed, its
    // goods drop as loot that is detected and stays; Food is a market good like any other and a container drop
    // is a box with its HP bar.
    [Fact]
    public void ArmedAndLadenNpcUsesItsDeviceAndDropsItsCargoAsDetectedLoot()
    {
        try
        {
            SpaceShip ship = Harness.NewGame(5);
            SpaceShip npc = Patrol(ship);
            Assert.True(npc.shipData.cargo.Count > 0, "goods in the hold");
            Assert.True(npc.shipData.equipments.Count > 2, "fitted beyond generator and drive");
            ActiveEquipment repair = npc.activeEquips.Single(a => a is AE_AutoRepair);
            Hit(npc, npc.baseHP * 0.3f, ship);
            Harness.Run(1.5f);
            Assert.True(repair.active, "the AI switches its auto repair on");

            List<CargoItem> goods = npc.shipData.cargo.Select(c => c.Clone()).ToList();
            Vector3 at = npc.transform.position;
            ship.transform.position = at + new Vector3(0, 0, -30);
            Hit(npc, npc.baseHP * 2, ship);
            Harness.Run(0.5f);
            Assert.True(npc == null);
            // Its drops (other ships of the sector may drop the same goods elsewhere).
            Collectible[] drops = Object.FindObjectsOfType<Collectible>().Where(c => goods.Any(g => g.itemID == c.itemID && g.qnt == c.qnt)
                && Vector3.Distance(c.transform.position, at) < 50f).ToArray();
            Assert.Equal(goods.Count, drops.Length);
            Assert.All(drops, c => Assert.True(c.timeToDestroy == -1f && c.detected));

            // Food (id 25) far away stays where it is; a container drop gets its HP bar a frame on.
            Collectible food = LootSystem.instance.InstantiateDrop(ItemEntry.ENTRY_ITEM, 25, 1, ship.transform.position + new Vector3(900, 0, 0), 1);
            Collectible box = LootSystem.instance.InstantiateDrop(ItemEntry.ENTRY_ITEM, 58, 1, ship.transform.position + new Vector3(0, 0, 40), 1);
            Harness.Run(0.5f);
            Assert.False(food == null);
            Assert.Equal("Food", ItemDB.GetItem(25).itemName);
            Assert.NotNull(box.GetComponent<Entity>().hpBarControl);
        }
        finally { Harness.End(); }
    }

    // Gap 9: a mining drone bay on a Rebels ship launches its drone at an asteroid, which it mines; drones out cost
    // the bay's energy.
    [Fact]
    public void MiningDroneMinesAsteroidsFromARebelsShip()
    {
        try
        {
            Harness.NewGame(3);
            GameData.data.spaceShipData.shipModelID = 7;   // the Rebels' Kestrel, as bought at a shipyard
            GameData.data.InstallEquipment(EquipmentDB.GetEquipment(67), 1, KeyCode.K);
            SceneManager.LoadScene("Scene_1");
            Harness.Run(0.5f);
            SpaceShip ship = GameObject.FindGameObjectWithTag("Player").GetComponent<SpaceShip>();
            Assert.Equal(TFaction.Rebels, ship.stats.modelData.manufacturer);
            ship.cs.StoreItem(ItemEntry.ENTRY_ITEM, 23, 1, 1);   // drone parts
            Asteroid rock = Object.FindObjectsOfType<Asteroid>().First();
            ship.transform.position = rock.transform.position + new Vector3(0, 0, -40);
            ship.GetComponent<PlayerControl>().SetTarget(rock.transform);
            float expend = ship.stats.energyExpend;

            Input.SetKey(KeyCode.K, true);
            Harness.Run(Harness.Frame);
            Input.SetKey(KeyCode.K, false);
            Drone drone = ship.attackDrones.Single();
            Assert.True(drone.isMiningDrone && !drone.inHangar);
            Harness.Run(0.5f);
            Assert.True(ship.stats.energyExpend > expend, "the drone out costs energy");
            float knowledge = PChar.Char.knowledgeXP[4] + PChar.Char.geology * 100;
            Harness.Run(20f);
            Assert.True(rock == null, "the drone broke the asteroid");
            Assert.Contains(Object.FindObjectsOfType<Collectible>(), c => c.asteroidFieldIndex == 0);
            Assert.True(PChar.Char.knowledgeXP[4] + PChar.Char.geology * 100 > knowledge);
        }
        finally { Harness.End(); }
    }

    // Gap 10: the NPC a DefeatNPC quest step sends the player to is in its sector with NPCDefeatVerify: beaten
    // below 30% it counts the deed, drops its weapon, completes the quest and warps away.
    [Fact]
    public void DefeatNpcQuestsNpcIsPlacedAndBeatenAsNpcDefeatVerifySays()
    {
        try
        {
            SpaceShip ship = Harness.NewGame(5);
            const int pirate = 3;   // the Pirates Liaison
            QuestObjective step = new QuestObjective { type = QuestObjectiveType.DefeatNPC, par1 = pirate, par3 = GameData.data.currentSectorIndex };
            QuestControl.instance.AddQuest(new Quest { refCode = 9101, level = 1, objectives = new[] { step } });
            SceneManager.LoadScene("Scene_1");
            Harness.Run(0.5f);
            ship = GameObject.FindGameObjectWithTag("Player").GetComponent<SpaceShip>();
            AICharacter liaison = (AICharacter)GameData.data.NPCs[pirate];
            SpaceShip npc = Object.FindObjectsOfType<AIControl>().Single(a => a.Char == liaison).GetComponent<SpaceShip>();
            NPCDefeatVerify verify = npc.GetComponent<NPCDefeatVerify>();
            Assert.NotNull(verify);
            npc.transform.position = ship.transform.position + new Vector3(0, 0, 60);
            int loot = Object.FindObjectsOfType<Collectible>().Count(c => c.itemType == 1);

            Hit(npc, npc.currHP - npc.baseHP * 0.5f, ship);
            Harness.Run(1f);
            Assert.False(verify.executed, "above 30% nothing happens");
            Hit(npc, npc.baseHP * 0.3f, ship);
            Harness.Run(0.6f);
            Assert.True(verify.executed);
            Assert.Equal(1, GameData.data.GetDeedCount("DefeatedNPC" + pirate));
            Assert.Equal(loot + 1, Object.FindObjectsOfType<Collectible>().Count(c => c.itemType == 1));
            Assert.DoesNotContain(PChar.Char.activeQuests, q => q.refCode == 9101);
            Harness.Run(4f);
            Assert.True(npc == null, "warped away");
        }
        finally { Harness.End(); }
    }
}
