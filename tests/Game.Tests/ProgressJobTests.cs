// Progress, stations and crafting (issue 20): J8 XP sources, J11 unlock cards, J13 market restock and
// quest boards, J21 scavenger's wit, J28 blueprint crafting.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Harness;

public class ProgressJobTests
{
    static Transform Canvas() { return GameObject.FindGameObjectWithTag("MainCanvas").transform; }

    // A row's button opens the input dialog: the quantity typed, OK pressed.
    static void Confirm(Transform row, string button, string qnt)
    {
        row.Find(button).GetComponent<Button>().onClick.Invoke();
        Canvas().Find("InputDialog/Panel/NumberInput").GetComponent<InputField>().text = qnt;
        Canvas().Find("InputDialog/Panel/BtnExecute").GetComponent<Button>().onClick.Invoke();
    }

    // A derelict wreck spawned as loot, shot to pieces by the player.
    static Vector3 BreakWreck(SpaceShip ship)
    {
        Vector3 at = ship.transform.position + new Vector3(0, 0, 200);
        Collectible wreck = LootSystem.instance.InstantiateDrop(ItemEntry.ENTRY_SHIP, 1, 1, at, 1, 0, 0.01f);
        Harness.Run(0.3f);
        Entity e = wreck.GetComponent<Entity>();
        e.Apply_Damage(e.baseHP * 10, TDamage.baseNone, DamageType.IgnoreShields, wreck.transform.position, ship, new WeaponImpact((int)ImpactMode.SingleHit, (int)ImpactTextMode.Normal));
        Harness.Run(0.3f);
        Assert.True(wreck == null, "the wreck broke");
        return at;
    }

    // Goods loose in space and in the hold (a supply crate comes aboard at once).
    static int Goods(SpaceShip ship)
    {
        return Object.FindObjectsOfType<Collectible>().Where(c => c.itemType == ItemEntry.ENTRY_ITEM).Sum(c => c.qnt)
            + ship.cs.cargo.Where(c => c.itemType == ItemEntry.ENTRY_ITEM).Sum(c => c.qnt);
    }

    // Gap 1: the galaxy map's warp to a new sector gives discovery XP, the explorer gain and its deed; selling
    // goods above the price paid gives trade XP; breaking a wreck gives salvage XP.
    [Fact]
    public void DiscoveryTradeAndSalvageGiveTheirXp()
    {
        try
        {
            SpaceShip ship = null;
            TSector target = null;
            for (int tries = 0; tries < 15 && target == null; tries++)
            {
                ship = Harness.NewGame(7 + tries);
                TSector start = GameData.data.GetCurrentSector();
                target = GameData.data.sectors.Where(s => s != start && Vector2.Distance(start.realPosV2, s.realPosV2) <= ship.stats.warpDistance)
                    .OrderBy(s => Vector2.Distance(start.realPosV2, s.realPosV2)).FirstOrDefault();
            }
            Assert.NotNull(target);
            Assert.False(target.discovered);

            // Trade at the start station: goods sold above the price paid.
            Station st = Dock(ship);
            int offer = st.market.FindIndex(m => m.itemType == ItemEntry.ENTRY_ITEM && m.qnt >= 2);
            int id = st.market[offer].itemID;
            Confirm(Canvas().Find("StationDocking/MarketPanel/Content").GetChild(offer), "BtnBuy", "2");
            int stack = ship.cs.cargo.FindIndex(c => c.itemType == ItemEntry.ENTRY_ITEM && c.itemID == id);
            ship.cs.cargo[stack].pricePaid = 0.5f; // bought cheaply elsewhere
            Assert.Equal(0f, PChar.Char.xpCount[5]);
            Canvas().Find("PlayerUI/BtnInventory").GetComponent<Button>().onClick.Invoke();
            Confirm(Canvas().Find("Inventory/Panel/Cargo").GetChild(ship.cs.cargo.Take(stack).Count(c => c.stockStationID == -1)), "BtnSell", "2");
            Assert.True(PChar.Char.xpCount[5] > 0, "trade XP");
            Press(GameOptions.defaultKeys.launchShip);

            // The map key, the target's tile, Warp.
            Harness.Run(ship.warpCooldown + 0.5f);
            List<string> errors = new List<string>();
            Application.LogCallback log = (m, trace, t) => { if (t == LogType.Exception) errors.Add(m + trace); };
            Application.logMessageReceived += log;
            Press(GameManager.instance.GetControlKey(GameManager.KEY_GALAXY_MAP));
            foreach (Transform tile in GalaxyMap.instance.tilesGroup)
                if (tile.position == new Vector3(target.realX, 0f, target.realY)) tile.GetComponent<UnityEngine.EventSystems.EventTrigger>().OnPointerClick(null);
            GalaxyMap.instance.mapPanel.transform.Find("BtnWarp").GetComponent<Button>().onClick.Invoke();
            Harness.Run(1f);
            Application.logMessageReceived -= log;
            Assert.Empty(errors);   // the arrival runs to its end
            Assert.Same(target, GameData.data.GetCurrentSector());
            Assert.True(PChar.Char.xpCount[4] > 0, "discovery XP");
            Assert.Equal(1, GameData.data.GetDeedCount("ExploredNewSector"));
            Assert.True(PChar.Char.explorer > 0 || PChar.Char.GetKnowledgeProgressWithPoints(5, 0) > 0, "explorer gain");

            ship = GameObject.FindGameObjectWithTag("Player").GetComponent<SpaceShip>();
            BreakWreck(ship);
            Assert.True(PChar.Char.xpCount[6] > 0, "salvage XP");

        }
        finally { Harness.End(); }
    }

    // Gap 2: a ship model flown for the first time shows its card, a rescued crew member his; the cards go.
    [Fact]
    public void NewShipAndCrewCardsShowAndGo()
    {
        try
        {
            SpaceShip ship = Harness.NewGame();
            Transform side = Canvas().Find("SidePanel");
            PlayerPrefs.SetString("UnlockedShips", "");
            GenData.ResetTempStuff();
            int cards = side.childCount;
            ship.GetComponent<PlayerControl>().CalculateShip(true);
            Assert.Equal(cards + 1, side.childCount);
            Assert.Contains(ShipDB.GetModel(ship.shipData.shipModelID).modelName, side.GetChild(cards).Find("Title").GetComponent<Text>().text);
            ship.GetComponent<PlayerControl>().CalculateShip(true);
            Assert.Equal(cards + 1, side.childCount);

            Collectible pod = LootSystem.instance.InstantiateDrop(ItemEntry.ENTRY_CREW, -1, 1, ship.transform.position, 1);
            Harness.Run(0.5f);
            pod.transform.position = ship.transform.position;
            Harness.Run(0.5f);
            CargoItem crew = ship.cs.cargo.Find(c => c.itemType == ItemEntry.ENTRY_CREW);
            Assert.Contains(CrewDB.GetCrewMember(crew.itemID).aiChar.name, side.GetChild(side.childCount - 1).Find("Title").GetComponent<Text>().text);
            Harness.Run(10f);
            Assert.Equal(cards, side.childCount);
        }
        finally { Harness.End(); }
    }

    // Gap 3: goods bought out come back on the market once its refresh time has passed; the market keeps its size.
    [Fact]
    public void StationMarketRestocksOverTheRefresh()
    {
        try
        {
            SpaceShip ship = Harness.NewGame();
            Station st = Dock(ship);
            ship.cs.credits = 10000000f;
            int offer;
            while ((offer = st.market.FindIndex(m => m.itemType == ItemEntry.ENTRY_ITEM)) >= 0) Confirm(Canvas().Find("StationDocking/MarketPanel/Content").GetChild(offer), "BtnBuy", st.market[offer].qnt.ToString());
            Press(GameOptions.defaultKeys.launchShip);

            GameData.data.totalTimePlayed += 4500f; // the game's clock: five refreshes later
            Harness.Run(Harness.Frame);
            Dock(ship);
            Assert.Contains(st.market, m => m.itemType == ItemEntry.ENTRY_ITEM && m.qnt > 0);
            Assert.True(st.market.Count <= Mathf.Max(5, st.level + 1), "no bigger than a fresh market");
        }
        finally { Harness.End(); }
    }

    // The first sector not yet visited holding a station that matches, generated as on arrival; that station.
    static Station StationOfNewSector(System.Func<Station, bool> match)
    {
        TSector sector = GameData.data.sectors.FirstOrDefault(s => !s.generated && s.stationIDs.Any(id => match(StationSystem.GetStation(id, false))));
        if (sector == null) return null;
        sector.GenerateSectorData(2);
        return sector.stationIDs.Select(id => StationSystem.GetStation(id, false)).First(match);
    }

    // Gap 4: a low-level station's board offers the tutorial quest when the player docks, and a board of
    // faction 1 carries its three repeating quests.
    [Fact]
    public void StationBoardsOfferDynamicAndRepeatingQuests()
    {
        try
        {
            Station low = null;
            for (int seed = 1; seed < 10 && low == null; seed++)
            {
                Harness.NewGame(seed);
                low = StationOfNewSector(s => s.hasQuests && s.level >= 2 && s.level < 6);
            }
            DockingUI dock = Canvas().Find("StationDocking").GetComponent<DockingUI>();
            Assert.DoesNotContain(low.quests, q => q.quest.refCode == 1600);
            dock.EnterStationRange(low);
            Assert.True(dock.Dock());
            Assert.Contains(low.quests, q => q.quest.refCode == 1600);
            Assert.Equal(low.quests.Count, dock.questContent.GetComponentsInChildren<StationQuestSlot>().Length);

            Station rep = StationOfNewSector(s => s.hasQuests && s.factionIndex == 1);
            Assert.Equal(new[] { 2, 3, 4 }, rep.quests.Where(q => q.quest.refCode == 10).Select(q => q.quest.objectives[0].par2).OrderBy(p => p));
        }
        finally { Harness.End(); }
    }

    // Gap 6: with Scavenger's Wit (and gear charges enough for a certain find) a broken wreck gives an extra
    // item of the scavenge loot; without it, none.
    [Fact]
    public void ScavengersWitFindsExtraLootInWrecks()
    {
        try
        {
            SpaceShip ship = Harness.NewGame();
            int goods = Goods(ship);
            BreakWreck(ship);
            Assert.Equal(goods, Goods(ship));

            ship.shipData.enhancements = new List<int> { 19 };
            ship.shipData.gearChargeCount = 200;
            ship.changePassiveBuffs = true;
            ship.GetComponent<PlayerControl>().CalculateShip(true);
            Harness.Run(0.2f);
            List<Collectible> before = Object.FindObjectsOfType<Collectible>().ToList();
            BreakWreck(ship);
            Assert.Equal(goods + 1, Goods(ship));
            Collectible found = Object.FindObjectsOfType<Collectible>().FirstOrDefault(c => c.itemType == ItemEntry.ENTRY_ITEM && !before.Contains(c));
            Assert.True(found == null || LootSystem.instance.scavengeLootTable.Any(i => i.id == found.itemID), "an item of the scavenge loot");
        }
        finally { Harness.End(); }
    }

    // Gap 7: blueprints taught by the blueprint item; the workshop's craft button makes Nanites and rockets from
    // the materials in the hold, and the rockets' blueprint progresses; without materials nothing is made.
    [Fact]
    public void BlueprintIsCraftedFromMaterialsInTheHold()
    {
        try
        {
            SpaceShip ss = Harness.NewGame();
            Dock(ss);
            Transform docking = Canvas().Find("StationDocking");
            docking.Find("DockingPanel/BtnWorkshop").GetComponent<Button>().onClick.Invoke();
            BlueprintCrafting bc = docking.Find("Workshop").GetComponent<BlueprintCrafting>();
            Button craft = docking.Find("Workshop/Blueprints/BtnCraft").GetComponent<Button>();

            ss.cs.StoreItem(ItemEntry.ENTRY_ITEM, 54, 1, 1, 0, -1, -1, new CI_Data_Blueprint { itemType = ItemEntry.ENTRY_ITEM, itemID = 43 });
            ss.cs.StoreItem(ItemEntry.ENTRY_ITEM, 54, 1, 1, 0, -1, -1, new CI_Data_Blueprint { itemType = ItemEntry.ENTRY_ITEM, itemID = 13 });
            Assert.DoesNotContain(ss.cs.cargo, c => c.itemID == 54 && c.itemType == ItemEntry.ENTRY_ITEM);
            ss.cs.cargo.RemoveAll(c => c.itemType == ItemEntry.ENTRY_ITEM && (c.itemID == 3 || c.itemID == 8 || c.itemID == 13 || c.itemID == 43));
            ss.cs.StoreItem(ItemEntry.ENTRY_ITEM, 8, 1, 3);
            ss.cs.StoreItem(ItemEntry.ENTRY_ITEM, 3, 1, 2);

            docking.Find("Workshop/BtnBlueprints").GetComponent<Button>().onClick.Invoke();
            Transform known = docking.Find("Workshop/Blueprints/Known");
            System.Action<int> choose = id => System.Array.Find(known.GetComponentsInChildren<CraftingMaterialSlot>(), r => r.item.id == id)
                .transform.Find("Button").GetComponent<Button>().onClick.Invoke();
            choose(43);
            craft.onClick.Invoke();
            Assert.Equal(1, ss.cs.CheckCargoItemQuantity(ItemEntry.ENTRY_ITEM, 43, -1, false));
            Assert.Equal(1, ss.cs.CheckCargoItemQuantity(ItemEntry.ENTRY_ITEM, 8, -1, false));
            Assert.Equal(1, ss.cs.CheckCargoItemQuantity(ItemEntry.ENTRY_ITEM, 3, -1, false));

            choose(13);
            craft.onClick.Invoke();
            Assert.Equal(1, ss.cs.CheckCargoItemQuantity(ItemEntry.ENTRY_ITEM, 13, -1, false));
            Assert.Equal(1.1f, PChar.Char.GetBlueprint(ItemEntry.ENTRY_ITEM, 13, true).progress, 3);
            // The info shows the item's text, which holds the new progress once.
            Assert.Equal(new GenericCargoItem(ItemEntry.ENTRY_ITEM, 13, 1).str, bc.transform.Find("Blueprints/Info").GetComponent<Text>().text);
            Assert.Contains("10%", bc.transform.Find("Blueprints/Info").GetComponent<Text>().text);

            craft.onClick.Invoke(); // no iron and electronics left
            Assert.Equal(1, ss.cs.CheckCargoItemQuantity(ItemEntry.ENTRY_ITEM, 13, -1, false));
            Assert.Equal(1.1f, PChar.Char.GetBlueprint(ItemEntry.ENTRY_ITEM, 13, true).progress, 3);
        }
        finally { Harness.End(); }
    }
}
