// Item, loot and crafting jobs (issue 10): J25 items and blueprints, J26 loot in space, J27 the weapon workshop,
// J28 blueprint crafting rows and ship enhancement slots.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ItemJobTests
{
    static Transform Docking() { return GameObject.Find("StationDocking").transform; }

    // Docks at a station that is not in the scene (a workshop made by the test): in its docking range, the dock key's handler.
    static DockingUI Dock(Station station)
    {
        DockingUI dock = Docking().GetComponent<DockingUI>();
        dock.EnterStationRange(station);
        Assert.True(dock.Dock());
        return dock;
    }

    // The docking panel's workshop button.
    static WeaponCrafting OpenWorkshop()
    {
        Docking().Find("DockingPanel/BtnWorkshop").GetComponent<Button>().onClick.Invoke();
        return Docking().Find("Workshop").GetComponent<WeaponCrafting>();
    }

    static string Messages()
    {
        string all = "";
        foreach (Text t in GameObject.Find("SideInfo").GetComponentsInChildren<Text>(true)) all += t.text + "\n";
        return all;
    }

    static string Warning() { return GameObject.Find("InfoPanel").GetComponentInChildren<Text>(true).text; }

    static string TextAt(Transform root, string path) { return root.Find(path).GetComponent<Text>().text; }

    // Clicks the button at path under root (a row's button is its first child).
    static void Press(Transform root, string path = "Button") { root.Find(path).GetComponent<Button>().onClick.Invoke(); }

    static int Carried(SpaceShip ss, int itemType, int itemID, int stockStationID = -1)
    {
        int n = 0;
        foreach (CargoItem c in ss.cs.cargo) if (c.itemType == itemType && c.itemID == itemID && c.stockStationID == stockStationID) n += c.qnt;
        return n;
    }

    [Fact]
    public void J25_ItemTooltipShowsRarityNamePricePaidCodexPricesAndBlueprintProgress()
    {
        try
        {
            SpaceShip ss = Harness.NewGame();
            // Trade Codex III installed: the ship's gear sets the codex level.
            ss.shipData.equipments.Add(new InstalledEquipment { equipmentID = 63, rarity = 1, qnt = 1 });
            ss.GetShipModel();
            Assert.Equal(3, PChar.Char.GetTradeCodex());

            Station st = Harness.Dock(ss);
            int offer = st.market.FindIndex(m => m.itemType == ItemEntry.ENTRY_ITEM);
            MarketItem mi = st.market[offer];
            float price = mi.price;
            // One bought through the offer's row and the input dialog.
            Press(Docking().Find("MarketPanel/Content").GetChild(offer), "BtnBuy");
            Transform dialog = GameObject.FindGameObjectWithTag("MainCanvas").transform.Find("InputDialog/Panel");
            dialog.Find("NumberInput").GetComponent<InputField>().text = "1";
            Press(dialog, "BtnExecute");
            CargoItem bought = ss.cs.cargo.Find(c => c.itemType == ItemEntry.ENTRY_ITEM && c.itemID == mi.itemID);
            Item item = ItemDB.GetItem(mi.itemID);

            string tip = new GenericCargoItem(bought.itemType, bought.itemID, bought.rarity, ss, bought, st, null).str;
            Assert.Contains(ItemDB.GetRarityColor(item.rarity) + "<b>" + item.itemName + "</b></color>", tip);
            Assert.Contains("Price paid: " + ColorSys.money2 + "ͼ " + bought.pricePaid.ToString("N1"), tip);
            Assert.Contains("Trade codex: where prices were seen", tip);
            Assert.Contains("Average price: " + ColorSys.money2 + "ͼ " + price.ToString("N1"), tip);
            Assert.Contains("Lowest price: " + ColorSys.money2 + "ͼ " + price.ToString("N1") + "</color> " + ColorSys.infoPos + "(here)", tip);
            Assert.Contains("Seen once", tip);

            // Colour-blind mode puts the tier in front of the rarity colour.
            GameOptions.colorblindMode = true;
            Assert.StartsWith("<color=#676767>[</color>T3<color=#676767>]</color> ", ItemDB.GetItemNameModified(ItemDB.GetItem(7), 1));
            GameOptions.colorblindMode = false;

            // An ammunition blueprint at 2.35 shows its way to level 3.
            PChar.Char.AddBlueprint(ItemEntry.ENTRY_ITEM, 13, 2.35f);
            Assert.Contains("Blueprint progress: <b>(35% toward " + ItemDB.GetRarityColor(3) + "Rarity 3</color>)</b>",
                ItemDB.GetItemString(13, 1, false, null));

            // With every item blueprint maxed, an item blueprint roll gives a weapon or equipment blueprint.
            for (int i = 0; i < ItemDB.count; i++)
            {
                Item it = ItemDB.GetItemByIndex(i);
                if (it.randomDrop && it.craftable) PChar.Char.AddBlueprint(ItemEntry.ENTRY_ITEM, it.id, 4f);
            }
            Blueprint bp = Blueprint.GetRandomBlueprint(3, 5, DropLevel.Normal, 0, 5, new System.Random(1));
            Assert.True(bp.itemType == 1 || bp.itemType == 2, "item type " + bp.itemType);
            Assert.Equal(4, Blueprint.GetRandomBlueprint(4, 5, DropLevel.Normal, 0, 5, new System.Random(1)).itemType);
        }
        finally { GameOptions.colorblindMode = false; Harness.End(); }
    }

    [Fact]
    public void J26_LootIsDetectedCollectedAndStoredAtAFriendlyStation()
    {
        try
        {
            SpaceShip ss = Harness.NewGame();
            Vector3 p = ss.transform.position;

            // Dropped loot inside the scanner range stays until taken: icon, label, waypoint and the detection message.
            int arrows = GameObject.Find("MinimapTemp").GetComponentsInChildren<WaypointArrowControl>().Length;
            Collectible copper = LootSystem.instance.InstantiateDrop(ItemEntry.ENTRY_ITEM, 9, 1, p + new Vector3(0, 0, 60), 2);
            Harness.Run(0.5f);
            Assert.Equal(-1f, copper.timeToDestroy);
            Assert.True(copper.transform.Find("MinimapIcon").gameObject.activeSelf);
            Assert.True(copper.detected);
            Assert.Contains("Copper</color> detected", Messages());
            Assert.Contains(Object.FindObjectsOfType<Text>(), t => t.name == "TextName" && t.text == "(2) " + ItemDB.GetItemNameModified(ItemDB.GetItem(9), 0));
            Assert.Equal(arrows + 1, GameObject.Find("MinimapTemp").GetComponentsInChildren<WaypointArrowControl>().Length);

            // Flying into it puts it into the cargo.
            copper.transform.position = ss.transform.position;
            Harness.Run(0.5f);
            Assert.True(copper == null);
            Assert.Equal(2, Carried(ss, ItemEntry.ENTRY_ITEM, 9));
            Assert.Contains("Copper</color> has been moved into the cargo hold.", Messages());

            // An escape pod gives a crew member; a supply crate comes aboard wherever it is; a wreck gets its model.
            Collectible pod = LootSystem.instance.InstantiateDrop(ItemEntry.ENTRY_CREW, -1, 1, ss.transform.position, 1);
            Collectible crate = LootSystem.instance.InstantiateDrop(ItemEntry.ENTRY_ITEM, 0, 1, p + new Vector3(0, 0, 900), 1);
            Collectible wreck = LootSystem.instance.InstantiateDrop(ItemEntry.ENTRY_SHIP, 1, 1, p + new Vector3(0, 0, 300), 1);
            Collectible timed = LootSystem.instance.InstantiateDrop(ItemEntry.ENTRY_ITEM, 5, 1, p + new Vector3(0, 0, 500), 1);
            timed.timeToDestroy = 2f;
            Harness.Run(0.5f);
            pod.transform.position = ss.transform.position;   // flying into the pod
            Harness.Run(0.5f);
            Assert.True(pod == null && crate == null);
            Assert.Contains(ss.cs.cargo, c => c.itemType == ItemEntry.ENTRY_CREW);
            Assert.Equal(1, Carried(ss, ItemEntry.ENTRY_ITEM, 0));
            Assert.Equal("Object", wreck.tag);
            Assert.Equal(ShipDB.GetModel(1).hullPoints, wreck.GetComponent<Entity>().baseHP);
            Assert.NotNull(wreck.GetComponent<Collider>());
            Assert.False(timed == null);
            Harness.Run(1.5f);
            Assert.True(timed == null, "timed loot expires");

            // Loot drifting into a friendly station's communication range is stored there.
            GameObject stationGo = GameObject.FindGameObjectWithTag("Station");
            Station st = stationGo.GetComponent<AIStationControl>().station;
            Assert.True(PChar.GetRepRank(st.factionIndex) >= 0);
            Collectible rockets = LootSystem.instance.InstantiateDrop(ItemEntry.ENTRY_ITEM, 13, 1, stationGo.transform.Find("DockingControl").position, 3);
            Harness.Run(1f);
            Assert.True(rockets == null);
            Assert.Equal(3, Carried(ss, ItemEntry.ENTRY_ITEM, 13, st.id));
            Assert.Contains("<b>Rockets</b></color> has been moved into the cargo hold.", Messages());
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void J27_WorkshopDesignsBuildsStoresAndSharesAWeapon()
    {
        try
        {
            SpaceShip ss = Harness.NewGame();
            Harness.Dock(ss);
            PChar.Char.techLevel = 4;
            WeaponCrafting wc = OpenWorkshop();
            Assert.True(wc.gameObject.activeSelf && wc.isActive);
            Transform w = wc.transform.Find("Weapons");
            Transform comps = w.Find("Panels/Components/ScrollView/Panel");
            Transform mods = w.Find("Panels/Modifiers/ScrollView/Panel");

            // Cores above the tech level are greyed out; after a core, the list is that core and the boosters.
            WeaponComponentSlot rail = System.Array.Find(comps.GetComponentsInChildren<WeaponComponentSlot>(), s => s.id == 4);
            Assert.False(rail.transform.GetChild(0).GetComponent<Button>().interactable);
            Press(System.Array.Find(comps.GetComponentsInChildren<WeaponComponentSlot>(), s => s.id == 0).transform);
            Press(w, "Panels/Components/BtnAdd");
            WeaponComponentSlot[] listed = comps.GetComponentsInChildren<WeaponComponentSlot>();
            Assert.Equal("Laser Core", listed[0].transform.GetChild(0).GetComponentInChildren<Text>().text);
            Assert.All(listed, s => Assert.True(s.id == 0 || Crafting.GetWeaponComponent(s.id).isBooster > 0));
            Assert.False(System.Array.Find(listed, s => s.id == 15).transform.GetChild(0).GetComponent<Button>().interactable);
            Press(System.Array.Find(listed, s => s.id == 12).transform);
            Press(w, "Panels/Components/BtnAdd");
            Press(mods.GetChild(5));   // Direct Fire
            Press(w, "Panels/Modifiers/BtnAdd");
            // Its exclusive group partner (Lobbing Launcher) is greyed out; other groups stay open.
            Assert.False(mods.GetChild(6).GetChild(0).GetComponent<Button>().interactable);
            Assert.True(mods.GetChild(0).GetChild(0).GetComponent<Button>().interactable);
            Assert.True(mods.GetChild(1).GetChild(0).GetComponent<Button>().interactable);

            Transform res = w.Find("Result");
            Assert.Equal("Direct Laser", res.Find("EdtWeaponName").GetComponent<InputField>().text);
            // On the name field the ship's keys rest: a name typed with the launch key's digit does not launch.
            UnityEngine.EventSystems.EventTrigger nameField = res.Find("EdtWeaponName").GetComponent<UnityEngine.EventSystems.EventTrigger>();
            nameField.OnPointerEnter(null);
            Harness.Press(GameOptions.defaultKeys.launchShip);
            Assert.True(Docking().GetComponent<DockingUI>().playerDocked, "still docked");
            nameField.OnPointerExit(null);
            Assert.Equal("Components: 3", TextAt(res, "Text2"));
            Press(w.Find("MixPanels/Modifiers/ScrollView/Panel").GetChild(0));
            Press(w, "MixPanels/Modifiers/BtnRemove");
            Assert.Equal("Components: 2", TextAt(res, "Text2"));
            Press(w, "Panels/Modifiers/BtnAdd");
            Assert.Equal("Components: 3", TextAt(res, "Text2"));
            Assert.Contains(ColorSys.infoNeg + "(2)" + ItemDB.GetItemNameModified(43, 1), TextAt(res, "Text1"));
            float cost = wc.currWeapon.price(1) * 0.15f + 100f;   // 100 + price x the modifier's cost
            Assert.Contains("Crafting cost: " + MarketSystem.GetSimplePriceString2(cost), TextAt(res, "Text1"));

            // Short of materials, then of credits: refused with a warning, nothing taken.
            Press(res, "BtnBuild");
            Assert.EndsWith("You don't have the resources for this task.", Warning());
            ss.cs.StoreItem(ItemEntry.ENTRY_ITEM, 43, 1, 5);
            ss.cs.credits = 50;
            Press(res, "BtnBuild");
            Assert.EndsWith("You don't have enough credits for this work.", Warning());
            Assert.Equal(5, Carried(ss, ItemEntry.ENTRY_ITEM, 43));

            ss.cs.credits = 1000;
            res.Find("EdtWeaponName").GetComponent<InputField>().text = "Sunburst";   // typed
            Press(res, "BtnBuild");
            CargoItem built = ss.cs.cargo.Find(c => c.itemType == 1);
            Assert.Equal("Sunburst", GameData.data.weaponList[built.itemID].name);
            Assert.Equal(-1, built.stockStationID);
            Assert.Equal(3, Carried(ss, ItemEntry.ENTRY_ITEM, 43));
            Assert.Equal(1000 - cost, ss.cs.credits, 2);
            Assert.Contains("Sunburst</b></color></b> built.", Messages());
            Assert.True(PChar.Char.currXP > 0);

            // The design became a preset: copy it as text (the menu's buttons), start anew, paste it back, load it
            // from the list, delete it after confirming.
            Dropdown presets = w.Find("PresetsDropdown").GetComponent<Dropdown>();
            Assert.Equal(2, presets.options.Count);
            Press(w, "BtnMenu");
            Assert.True(w.Find("MenuPanel").gameObject.activeSelf);
            Press(w, "MenuPanel/BtnCopy");
            Assert.Equal("<SV_WeaponPreset:Sunburst:LAS01DMG01:df01>", GUIUtility.systemCopyBuffer);
            Press(w, "MenuPanel/BtnReset");
            Assert.Equal("Components: 0", TextAt(res, "Text2"));
            Press(w, "BtnMenu");
            Press(w, "MenuPanel/BtnPaste");
            Assert.Equal("Components: 3", TextAt(res, "Text2"));
            Assert.EndsWith("This design matches a saved preset.", Warning());
            Press(w, "BtnMenu");
            Press(w, "MenuPanel/BtnReset");
            presets.value = 1;
            Assert.Contains("Sunburst", res.Find("EdtWeaponName").GetComponent<InputField>().text);
            Assert.True(w.Find("BtnDelete").gameObject.activeSelf);
            Press(w, "BtnDelete");
            Assert.True(w.Find("ConfirmDeletePanel").gameObject.activeSelf);
            Press(w, "ConfirmDeletePanel/BtnYes");
            Assert.Equal(0, GameData.data.GetWeaponPresetsCount());
            Assert.Single(presets.options);

            GUIUtility.systemCopyBuffer = "<SV_WeaponPreset:Junk:XYZ01:>";
            Press(w, "BtnMenu");
            Press(w, "MenuPanel/BtnPaste");
            Assert.EndsWith("The clipboard holds no valid weapon design.", Warning());
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void J28_BlueprintMaterialRowsShipEnhancementSlotsAndWorkshopBonuses()
    {
        try
        {
            SpaceShip ss = Harness.NewGame();
            Station st = Harness.Dock(ss);
            ss.cs.cargo.Clear();   // loot that met the ship at the station is stored there, and crafting uses the station's stock first
            DockingUI dock = Docking().GetComponent<DockingUI>();
            WeaponCrafting wc = OpenWorkshop();
            BlueprintCrafting bc = wc.GetComponent<BlueprintCrafting>();

            // Circuit Boards need 2 Nanites (carried) and 1 Copper (short: red).
            ss.cs.StoreItem(ItemEntry.ENTRY_ITEM, 43, 1, 2);
            PChar.Char.AddBlueprint(ItemEntry.ENTRY_ITEM, 44, 1f);
            PChar.Char.AddBlueprint(ItemEntry.ENTRY_ITEM, 43, 1f);
            Press(wc.transform, "BtnBlueprints");
            Assert.True(bc.isActive && !wc.isActive, "the blueprints page shows");
            // The page lists the learned blueprints; clicking Circuit Boards' row chooses it.
            Press(System.Array.Find(wc.transform.Find("Blueprints/Known").GetComponentsInChildren<CraftingMaterialSlot>(), r => r.item.id == 44).transform);
            CraftingMaterialSlot[] rows = wc.transform.Find("Blueprints/Materials").GetComponentsInChildren<CraftingMaterialSlot>();
            Assert.Equal(2, rows.Length);
            Assert.Equal(ItemDB.GetItemNameModified(43), TextAt(rows[0].transform, "Button/ItemName"));
            Assert.Equal(ColorSys.silver + "<b>2</b></color>", TextAt(rows[0].transform, "Button/Quantity"));
            Assert.Equal(ColorSys.infoNeg + "<b>1</b></color>", TextAt(rows[1].transform, "Button/Quantity"));
            Assert.Same(ItemDB.GetItem(9).sprite, rows[1].transform.Find("Button/Image").GetComponent<Image>().sprite);
            // Hovering a row shows the item; Nanites are craftable and known: clicking the row opens their blueprint.
            Transform canvas = GameObject.FindGameObjectWithTag("MainCanvas").transform;
            rows[0].transform.Find("Button").GetComponent<UnityEngine.EventSystems.EventTrigger>().OnPointerEnter(null);
            Assert.True(canvas.Find("Tooltip").gameObject.activeSelf, "the material's tooltip shows");
            rows[0].transform.Find("Button").GetComponent<UnityEngine.EventSystems.EventTrigger>().OnPointerExit(null);
            Assert.False(canvas.Find("Tooltip").gameObject.activeSelf);
            Press(rows[0].transform);
            Assert.StartsWith("<size=14>" + ItemDB.GetItemNameModified(ItemDB.GetItem(43), constants.Item_Name_Bold), TextAt(wc.transform, "Blueprints/Info"));

            // Ship enhancements: three free slots; a rank 1 enhancement costs 3 Nanites, 1 Circuit Board, 2 gear charges.
            Press(wc.transform, "BtnShipEnhancement");
            Assert.True(wc.transform.Find("ShipEnhancement").gameObject.activeSelf && !bc.isActive, "the enhancements page shows");
            Transform installed = wc.transform.Find("ShipEnhancement/Installed");
            Assert.All(installed.GetComponentsInChildren<ShipEnhancementSlot>(), s => Assert.Contains("Free Slot", TextAt(s.transform, "Text")));
            ShipBonus velocity = ShipBonusDB.Get(15);
            List<CraftMaterial> mats = Crafting.GetShipBonusCraftingMaterials(velocity);
            Assert.Equal(new[] { 43, 3, 44, 1 }, new[] { mats[0].itemID, mats[0].quantity, mats[1].itemID, mats[1].quantity });
            Assert.Equal(2, Crafting.GetShipBonusCraftingCostWithGearCharges(velocity));
            ss.cs.StoreItem(ItemEntry.ENTRY_ITEM, 43, 1, 1);
            ss.cs.StoreItem(ItemEntry.ENTRY_ITEM, 44, 1, 1);
            ShipEnhancementSlot offer = System.Array.Find(wc.transform.Find("ShipEnhancement/Available").GetComponentsInChildren<ShipEnhancementSlot>(), s => s.shipBonusID == 15);
            Press(canvas, "PlayerUI/BtnInventory");
            Press(offer.transform);
            Assert.Equal(new List<int> { 15 }, ss.shipData.enhancements);
            // The open inventory's rows follow the stacks the work used up (a row's buttons act on its stack's index).
            Assert.Equal(ss.cs.cargo.FindAll(c => c.stockStationID == -1).Count, canvas.Find("Inventory/Panel/Cargo").childCount);
            Assert.Equal(8, ss.shipData.gearChargeCount);   // of the new game's 10
            Assert.Equal(0, Carried(ss, ItemEntry.ENTRY_ITEM, 43));
            ShipEnhancementSlot slot = installed.GetChild(0).GetComponent<ShipEnhancementSlot>();
            float scale = 1f + ss.stats.enhancementModBonus;
            Assert.Equal(ItemDB.GetRarityColor(1, false) + "<b>[Rarity 1]</b></color> " + velocity.GetStr(1, scale, ColorSys.infoText3), TextAt(slot.transform, "Text"));
            Press(slot.transform);
            Assert.True(slot.transform.Find("ConfirmDeletePanel").gameObject.activeSelf, "removing asks first");
            Press(slot.transform, "ConfirmDeletePanel/BtnYes");
            Assert.Empty(ss.shipData.enhancements);
            Assert.Contains("Free Slot", TextAt(installed.GetChild(0), "Text"));
            Press(wc.transform, "BtnWeapons");
            Assert.True(wc.isActive && !installed.gameObject.activeInHierarchy, "back on the weapons page");

            // A workshop station shows its crafting bonuses on the docking panel.
            Press(Docking(), "DockingPanel/BtnLaunch");
            Assert.False(dock.playerDocked);
            Assert.False(wc.gameObject.activeSelf, "the workshop closes with the launch");
            Workshop workshop = new Workshop(5, new Coordenates(0, 0), st.factionIndex);
            workshop.sectorIndex = st.sectorIndex;
            Dock(workshop);
            string panel = TextAt(Docking(), "DockingPanel/StationName");
            Assert.Contains("<b>Crafting bonuses</b>", panel);
            Assert.Contains("Critical chance: </color><b>+5%</b>", panel);
        }
        finally { Harness.End(); }
    }
}
