// World jobs (issue 6): J6 travel, J7 galaxy simulation threads, J9 reputation, J13 stations,
// J14 docked station rows.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class WorldJobTests
{
    // A new game from the menu, as the player starts it (StartTests); returns the player's ship in Scene_1.
    // The engine's random numbers are seeded (other random sources still vary the galaxy a little).
    static SpaceShip NewGame(int seed = 7) { return Harness.NewGame(seed); }

    // J6: the map key opens the galaxy map, with the sectors in the drive's reach shown and labelled; a tile's
    // click selects its sector (a swatch puts a colour note on it) and the map's Warp button takes the player
    // there: its data is generated, Scene_1 loads again with the player where the warp drops him and the
    // sector's stations in the scene.
    [Fact]
    public void WarpFromTheGalaxyMapLoadsTheTargetSector()
    {
        try
        {
            // A galaxy where the starting ship's drive reaches another sector (about a third do).
            SpaceShip ship = null;
            TSector start = null, target = null;
            for (int tries = 0; tries < 15 && target == null; tries++)
            {
                ship = NewGame(7 + tries);
                start = GameData.data.GetCurrentSector();
                foreach (TSector s in GameData.data.sectors)
                {
                    float d = Vector2.Distance(start.realPosV2, s.realPosV2);
                    if (s != start && d <= ship.stats.warpDistance && (target == null || d < Vector2.Distance(start.realPosV2, target.realPosV2)))
                        target = s;
                }
            }
            Assert.True(target != null, "a sector within the drive's reach");
            Assert.False(target.generated);

            Harness.Run(ship.warpCooldown + 0.5f);   // the drive cools down from the start first
            KeyCode mapKey = GameManager.instance.GetControlKey(GameManager.KEY_GALAXY_MAP);
            Input.SetKey(mapKey, true);
            Harness.Run(Harness.Frame);
            Input.SetKey(mapKey, false);
            Harness.Run(Harness.Frame);
            GalaxyMap map = GalaxyMap.instance;
            Assert.True(map.IsOpen, "the map key opens the map");
            Transform tiles = map.tilesGroup;
            float reach = ship.stats.warpDistance;
            Assert.All(GameData.data.sectors.FindAll(s => Vector2.Distance(start.realPosV2, s.realPosV2) <= reach), s => Assert.True(s.spotted));
            Assert.Equal(GameData.data.sectors.Count(s => s.spotted), tiles.childCount);
            GalaxyMapLabel[] labels = map.labelsGroup.GetComponentsInChildren<GalaxyMapLabel>();
            Assert.Equal(tiles.childCount, labels.Length);
            System.Func<TSector, GalaxyMapLabel> labelOf = s => labels.Single(l => l.owner.position == new Vector3(s.realX, 0f, s.realY));
            Assert.Equal(target.name, labelOf(target).GetComponent<Text>().text);
            Assert.True(Vector3.Distance(new Vector3(Screen.width / 2f, Screen.height / 2f, 50f), labelOf(start).transform.position) < 0.01f, "the map is centred on the player");
            System.Action<TSector> click = s => labelOf(s).owner.GetComponent<UnityEngine.EventSystems.EventTrigger>().OnPointerClick(null);
            Transform panel = map.mapPanel.transform;
            click(target);
            Assert.Same(target, map.GetSelectedSector());
            panel.Find("Colors/Color0").GetComponent<Button>().onClick.Invoke();
            click(start);
            Assert.Equal(Color.red, labelOf(target).owner.GetComponent<Renderer>().material.color);
            click(target);
            panel.Find("BtnWarp").GetComponent<Button>().onClick.Invoke();
            Harness.Run(1f);

            Assert.Equal("Scene_1", SceneManager.GetActiveScene().name);
            Assert.Same(target, GameData.data.GetCurrentSector());
            Assert.Same(start, GameData.data.lastSector);
            Assert.True(target.generated && target.discovered);
            foreach (int id in target.stationIDs)
                Assert.True(StationSystem.GetStation(id, false).market != null, "station " + id + " has its market");
            Assert.Equal(target.stationIDs.Count, GameObject.FindGameObjectsWithTag("Station").Length);
            SpaceShip arrived = GameObject.FindGameObjectWithTag("Player").GetComponent<SpaceShip>();
            Vector2 from = (start.realPosV2 - target.realPosV2).normalized * 300f;
            Assert.True(Vector2.Distance(from, new Vector2(arrived.transform.position.x, arrived.transform.position.z)) < 20f);
            Assert.True(arrived.warpCooldown > 0f, "the warp drive cools down");

            // Moved to a station (MovePlayerToStation), the next Scene_1 starts in the station's sector beside it.
            Station home = StationSystem.GetStation(start.stationIDs[0], false);
            GameManager.instance.gameData.MovePlayerToStation(home);
            SceneManager.LoadScene("Scene_1");
            Harness.Run(0.5f);
            Assert.Same(start, GameData.data.GetCurrentSector());
            Vector3 at = GameObject.FindGameObjectWithTag("Player").transform.position;
            Assert.True(Vector2.Distance(new Vector2(home.x + 70, home.y + 40), new Vector2(at.x, at.z)) < 20f);
        }
        finally { Harness.End(); }
    }

    // J7: the galaxy threads start with the game: stations give their factions attack power, pressure on
    // hostile sectors nearby turns into attacks, battles away from the player are fought out and the map
    // is told to refresh; StopThreadFunctions ends both threads.
    [Fact]
    public void GalaxyThreadsBuildPressureFightBattlesAndStop()
    {
        try
        {
            NewGame();
            GameDataInfo d = GameData.data;
            System.Threading.Thread stations = GameData.stationsThread, nearest = GameData.findNearestSectorThread;
            Assert.True(stations.IsAlive, "the stations thread runs");
            Assert.True(nearest.Join(5000), "the nearest-sector search ends");
            TSector cur = d.GetCurrentSector();
            float best = float.MaxValue;
            foreach (TSector s in d.sectors) if (s != cur) best = Mathf.Min(best, Vector2.Distance(s.posV2, cur.posV2));
            Assert.Equal(best, Vector2.Distance(d.GetNearestSector().posV2, cur.posV2));

            // Play on until an attack has started somewhere.
            SectorAttack attack = null;
            for (int k = 0; k < 60 && attack == null; k++)
            {
                Harness.Run(0.5f);
                System.Threading.Thread.Sleep(100);
                lock (GameData.threadSaveLock)
                    foreach (TSector s in d.sectors)
                        if (s.attackers != null && s.attackers.Count > 0) { attack = s.attackers[0]; break; }
            }
            Assert.NotNull(attack);
            TSector attacked = attack.sector;
            int defender;
            lock (GameData.threadSaveLock)
            {
                defender = attacked.factionControl;
                Assert.NotSame(cur, attacked);
                Assert.True(FactionDB.GetRel(attack.factionIndex, defender) <= -1000, "only hostile sectors are attacked");
                Assert.Contains(d.factionsData[attack.factionIndex].attackPressure, p => p.sector == attacked);
                Assert.True(d.factionsData[0].attackPower > 0, "the Federation's stations give it power");
                Assert.True(d.factionsData[0].attackPressure == null, "the Federation's own stations pick no targets");
            }

            // Without frames, only the thread can tell the map to refresh: it does when the battle ends.
            GalaxyMap.refreshMapTiles = false;
            for (int k = 0; k < 300 && !GalaxyMap.refreshMapTiles; k++) System.Threading.Thread.Sleep(100);
            Assert.True(GalaxyMap.refreshMapTiles, "a battle ended and the map is told to refresh");
            lock (GameData.threadSaveLock)
            {
                Assert.True(attack.rounds > 0);
                if (attacked.attackers.Contains(attack))
                    Assert.Equal(defender, attacked.factionControl);   // still fighting
                else
                    Assert.Equal(attack.defensePower <= 0 ? attack.factionIndex : defender, attacked.factionControl);
            }

            GameData.StopThreadFunctions();
            Assert.True(stations.Join(5000), "the stations thread ends");
            Assert.Null(GameData.stationsThread);
            Assert.Null(GameData.findNearestSectorThread);
        }
        finally { Harness.End(); }
    }

    static List<string> SideMessages()
    {
        List<string> lines = new List<string>();
        foreach (Text t in GameObject.FindGameObjectWithTag("MainCanvas").transform.Find("SideInfo").GetComponentsInChildren<Text>())
            if (!string.IsNullOrEmpty(t.text)) lines.Add(t.text);
        return lines;
    }

    // J9: a reputation change with reflect (as kills make) spills half to the faction's allies
    // and minus half to its enemies, logs the changes and the new rank; reaching rank 3 reveals the
    // faction's sectors.
    [Fact]
    public void ReputationSpillsToAlliesAndEnemiesAndRankThreeRevealsSectors()
    {
        try
        {
            NewGame();
            const int rebels = 1;   // allied to the CPM (5); hostile to 0, 3, 4 and 7 (Predefinitions)
            int[] before = (int[])PChar.Char.rep.value.Clone();
            Assert.Equal(0, PChar.GetRepRank(rebels));

            PChar.AddRep(rebels, 2000, true);
            int[] rep = PChar.Char.rep.value;
            Assert.Equal(before[rebels] + 2000, rep[rebels]);
            Assert.Equal(1, PChar.GetRepRank(rebels));
            Assert.Equal(before[5] + 1000, rep[5]);
            foreach (int enemy in new[] { 0, 3, 4, 7 }) Assert.Equal(before[enemy] - 1000, rep[enemy]);
            foreach (int other in new[] { 2, 6 }) Assert.Equal(before[other], rep[other]);
            List<string> log = SideMessages();   // the log keeps its last 8 lines
            Assert.Contains("Pirates: -1000 " + Lang.Get(5, 33), log);
            Assert.Contains("Pirates " + Lang.Get(5, 34) + " <b>" + PChar.GetRepName(3) + "</b>", log);
            Assert.Contains("Rebels: " + PChar.GetRepName(rebels) + " <b>(", PChar.GetReputationString());

            List<TSector> rebelSectors = GameData.data.sectors.FindAll(s => s.factionControl == rebels);
            Assert.Contains(rebelSectors, s => !s.discovered);
            int gain = 9000 - rep[rebels];
            PChar.AddRep(rebels, gain);
            Assert.Equal(3, PChar.GetRepRank(rebels));
            log = SideMessages();
            Assert.Equal("Rebels: +" + gain + " " + Lang.Get(5, 33), log[log.Count - 2]);
            Assert.Equal("Rebels " + Lang.Get(5, 34) + " <b>" + PChar.GetRepName(rebels) + "</b>", log[log.Count - 1]);
            Assert.All(rebelSectors, s => Assert.True(s.discovered && s.spotted));
        }
        finally { Harness.End(); }
    }

    // J13: a new game's stations are registered with a name and turrets; the start sector's station has
    // its market, contacts, crew for hire (with an engineer and a pilot) and quest board; the registry
    // answers by id; play time refreshes the board and crew; repair prices and station combat stats
    // follow the rules.
    [Fact]
    public void StationsAreCreatedFilledRefreshedAndPriced()
    {
        try
        {
            SpaceShip ship = NewGame();
            List<Station> list = StationSystem.stationList;
            Assert.Same(GameData.data.stationList, list);
            for (int i = 0; i < list.Count; i++)
            {
                Assert.Equal(i, list[i].id);
                Assert.False(string.IsNullOrEmpty(list[i].stationName));
                Assert.Contains(list[i].id, GameData.data.sectors[list[i].sectorIndex].stationIDs);
            }
            TSector sector = GameData.data.GetCurrentSector();
            Station st = StationSystem.GetStation(sector.stationIDs[0], false);
            Assert.Equal(st.stationName, StationSystem.GetStationName(st.id));
            Assert.NotEmpty(st.market);
            Assert.InRange(st.contacts.Count, 0, 16);
            Assert.InRange(st.quests.Count, 1, 10);
            Assert.InRange(st.crewForHireIDs.Count, 4, 15);
            List<CrewMember> crew = st.crewForHireIDs.ConvertAll(id => CrewDB.GetCrewMember(id));
            Assert.Contains(crew, c => c.GetSkillRank(CrewPosition.Engineer) >= 0);
            Assert.Contains(crew, c => c.GetSkillRank(CrewPosition.Pilot) >= 0);

            // The station in the scene: its turrets and the stats of its level and model.
            GameObject go = GameObject.FindGameObjectWithTag("Station");
            SpaceShip stationShip = go.GetComponent<SpaceShip>();
            int size = st.modelIndex + 1;
            Assert.Equal(go.transform.Find("WeaponSlots").childCount, st.weapons.Count);
            Assert.NotEmpty(st.weapons);
            Assert.Equal(2500f + st.level * 200 * size, stationShip.baseHP);
            Assert.Equal(300f + st.level * 60 * size, stationShip.stats.baseShield);
            Assert.Equal(500f + st.level * 100 * size, stationShip.stats.baseEnergy);
            Assert.Equal(100f + 5 * st.level, stationShip.armor);

            // Play time: the first visit starts the clock, 25 minutes later quests and crew are refreshed.
            st.UpdateData();
            List<int> crewBefore = new List<int>(st.crewForHireIDs);
            List<Quest> questsBefore = st.quests.ConvertAll(q => q.quest);
            GameData.data.totalTimePlayed += 1500f;
            Harness.Run(Harness.Frame);
            st.UpdateData();
            Assert.Equal(GameData.timePlayed, st.timeCountOnLastRefresh);
            Assert.True(!crewBefore.SequenceEqual(st.crewForHireIDs) || !questsBefore.SequenceEqual(st.quests.ConvertAll(q => q.quest)), "the board or the crew changed");
            Assert.InRange(st.quests.Count, 0, 10);

            // Repair: 1.5 x missing HP, or 10% of base HP for a light repair, less 10% a reputation rank.
            ship.currHP = ship.baseHP * 0.5f;
            float cost = ship.stats.repairCost;
            Assert.Equal(1.5f * ship.baseHP * 0.5f * cost, st.GetRepairPrice(true, ship), 3);
            Assert.Equal(1.5f * ship.baseHP / 10f * cost, st.GetRepairPrice(false, ship), 3);
            PChar.Char.rep.value[st.factionIndex] = 3000;   // rank 2 (AddRep leaves the Federation's alone)
            Assert.Equal(1.5f * ship.baseHP / 10f * 0.8f * cost, st.GetRepairPrice(false, ship), 3);
            ship.currHP = ship.baseHP * 0.95f;   // above 90% a light repair is a full one
            Assert.Equal(1.5f * ship.baseHP * 0.05f * 0.8f * cost, st.GetRepairPrice(false, ship), 3);

            // The registry: a random station of a faction, and a destroyed station leaves the working list.
            Station other = StationSystem.GetRandomStation(3, -1, 0, 200, 0, null, false, 1);
            Assert.Equal(3, other.factionIndex);
            GameManager.instance.DestroyStation(st.id);
            Assert.Null(StationSystem.GetStation(st.id, false));
            Assert.Same(st, StationSystem.GetStation(st.id, true));
            Assert.Matches("^[A-Z][a-z]+( [0-9]+| [A-Z][a-z]+)? (Station|Outpost)$", StationSystem.GenerateCivilianStationName());
        }
        finally { Harness.End(); }
    }

    // J14: docking at the station lists its quest board and crew for hire; a quest row opens the quest and
    // Accept takes it, a crew row shows the crew member's info on hover and hires him at the price shown
    // when clicked; the repair buttons mend the hull for the prices they show.
    [Fact]
    public void DockedStationListsQuestsAndHiresCrew()
    {
        try
        {
            SpaceShip ship = NewGame();
            Station st = StationSystem.GetStation(GameData.data.GetCurrentSector().stationIDs[0], false);
            ship.currHP = ship.baseHP * 0.5f;
            PChar.Char.rep.value[st.factionIndex] = 10000;   // the rank any board quest asks for
            ship.transform.position = st.posV3 + new Vector3(5f, 0f, 5f);
            Harness.Run(0.2f);
            DockingUI dock = Object.FindObjectOfType<DockingUI>();
            Assert.Same(st, dock.station);
            Input.SetKey(GameOptions.defaultKeys.dockShip, true);
            Harness.Run(Harness.Frame);
            Input.SetKey(GameOptions.defaultKeys.dockShip, false);
            Harness.Run(Harness.Frame);
            Assert.True(dock.playerDocked, "the player docked");
            Assert.Equal(st.stationName + " [" + st.level + "]", dock.stationNameText.text);

            StationQuestSlot[] questRows = dock.questContent.GetComponentsInChildren<StationQuestSlot>();
            Assert.Equal(st.quests.Count, questRows.Length);
            Quest q = st.quests[1].quest;
            Transform row = questRows[1].transform.Find("Button");
            Assert.Equal(QuestDB.NameFull(q, false, false), row.Find("QuestName").GetComponent<Text>().text);
            Assert.True(row.Find("QuestName").gameObject.activeInHierarchy, "the row shows the quest's name");
            Assert.StartsWith(QuestDB.GetKnowledgeRequirementString(q), row.Find("Requirement").GetComponent<Text>().text);
            Assert.Equal(q.level.ToString(), row.Find("LevelText").GetComponent<Text>().text);
            Assert.Equal(q.rank == 1, row.Find("ImageRank1").gameObject.activeSelf);
            Assert.Equal(q.rank == 2, row.Find("ImageRank2").gameObject.activeSelf);
            row.GetComponent<Button>().onClick.Invoke();
            Assert.True(dock.questInfoPanel.activeSelf);
            Assert.StartsWith(QuestDB.NameFull(q, false, false), dock.questInfoText.text);
            dock.questInfoPanel.transform.Find("BtnAccept").GetComponent<Button>().onClick.Invoke();
            Assert.Contains(q, PChar.Char.activeQuests);
            Assert.DoesNotContain(st.quests, sq => sq.quest == q);
            Assert.False(dock.questInfoPanel.activeSelf);
            Assert.Equal(st.quests.Count, dock.questContent.GetComponentsInChildren<StationQuestSlot>().Length);

            CrewHireSlot[] crewRows = dock.crewContent.GetComponentsInChildren<CrewHireSlot>();
            Assert.Equal(st.crewForHireIDs.Count, crewRows.Length);
            CrewHireSlot hire = System.Array.Find(crewRows, r => PChar.CanHireCrew(r.crewMember));
            Assert.NotNull(hire);
            CrewMember member = hire.crewMember;
            Assert.Equal(MarketSystem.GetSimplePriceString(member.GetHirePrice(), true), hire.transform.Find("Price").GetComponent<Text>().text);
            Assert.Contains(member.aiChar.level.ToString(), hire.transform.Find("Name").GetComponent<Text>().text);
            Assert.Equal(member.GetRequirementString(), hire.transform.Find("Requirement").GetComponent<Text>().text);
            UnityEngine.EventSystems.EventTrigger hover = hire.GetComponent<UnityEngine.EventSystems.EventTrigger>();
            hover.OnPointerEnter(null);
            Transform canvas = GameObject.FindGameObjectWithTag("MainCanvas").transform;
            Assert.True(canvas.Find("Tooltip").gameObject.activeSelf, "the crew info shows");
            hover.OnPointerExit(null);
            Assert.False(canvas.Find("Tooltip").gameObject.activeSelf);

            ship.cs.credits = member.GetHirePrice() + 100f;
            canvas.Find("PlayerUI/BtnInventory").GetComponent<Button>().onClick.Invoke();
            hire.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(100f, ship.cs.credits, 2);
            Assert.DoesNotContain(member.id, st.crewForHireIDs);
            Assert.Contains(ship.shipData.cargo, c => c.itemType == ItemEntry.ENTRY_CREW && c.itemID == member.id);
            // The open inventory lists the hire at once, with his seat button.
            Assert.Single(canvas.Find("Inventory/Panel/Cargo").GetComponentsInChildren<CargoSlot>(), r => r.transform.Find("BtnAssign").gameObject.activeSelf && r.transform.Find("Name").GetComponent<Text>().text.Contains(member.aiChar.name));
            Assert.Equal(st.crewForHireIDs.Count, dock.crewContent.GetComponentsInChildren<CrewHireSlot>().Length);

            // Repair: a light one mends a tenth of the hull, a full one the rest, each for the price its button shows.
            Transform panel = dock.dockingPanel.transform;
            float light = st.GetRepairPrice(false, ship);
            Assert.Equal(MarketSystem.GetSimplePriceString(light, true), panel.Find("BtnLightRepair/Price").GetComponent<Text>().text);
            ship.cs.credits = 100000f;
            panel.Find("BtnLightRepair").GetComponent<Button>().onClick.Invoke();
            Assert.Equal(ship.baseHP * 0.6f, ship.currHP, 2);
            Assert.Equal(100000f - light, ship.cs.credits, 2);
            float full = st.GetRepairPrice(true, ship);
            Assert.Equal(MarketSystem.GetSimplePriceString(full, true), panel.Find("BtnRepair/Price").GetComponent<Text>().text);
            panel.Find("BtnRepair").GetComponent<Button>().onClick.Invoke();
            Assert.Equal(ship.baseHP, ship.currHP);
            Assert.Equal(100000f - light - full, ship.cs.credits, 2);
        }
        finally { Harness.End(); }
    }
}
