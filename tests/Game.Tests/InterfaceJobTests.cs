// Interface jobs (issue 11): tooltips (J29), the input dialog (J31) and the small UI helpers (J32), run in
// Scene_1 after a new game from the menu.
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static Harness;

public class InterfaceJobTests
{
    /// <summary>
    /// Looked up anew on each call, because every test starts its own scene through Harness.Start
    /// and a transform kept from an earlier test would belong to a scene that is gone.
    /// </summary>
    static Transform Canvas() { return GameObject.FindGameObjectWithTag("MainCanvas").transform; }

    // ---------- J29 tooltips ----------

    [Fact]
    public void HoveredItemsShowTheirTextAfterTheDelayBesideTheMouseWithTheComparedOneAndShiftExtras()
    {
        // Tooltip's scale and delay are static and outlive the test, and the options slider below
        // changes the delay, so both are saved here and put back in the finally block.
        Vector3 scale = Tooltip.scale;
        float delay = Tooltip.delayTime;
        // The finally block runs Harness.End even when an assertion throws, so the next test does
        // not inherit a logged-in store or running galaxy threads.
        try
        {
            SpaceShip ship = Harness.NewGame();
            Canvas().Find("MainMenu/Setup/GeneralPanel/TooltipDelaySlider").GetComponent<Slider>().value = 6f;   // the options' slider: 0.3 s
            Tooltip tip = Canvas().Find("Tooltip").GetComponent<Tooltip>();
            Tooltip tip2 = Canvas().Find("Tooltip2").GetComponent<Tooltip>();
            RectTransform rect = tip.GetComponent<RectTransform>();

            // Equipment in the hold, hovered in the inventory: compared with the installed one of its kind, mouse on the lower left.
            InstalledEquipment installed = ship.shipData.equipments[0];
            // A copy of the first installed equipment goes into the hold as item type 2, so the
            // hovered stack has an installed item of its kind to be compared with.
            ship.cs.StoreItem(2, installed.equipmentID, installed.rarity);
            // The inventory builds its rows when it opens, so it must open before Row can find the
            // stack's row.
            Canvas().Find("PlayerUI/BtnInventory").GetComponent<Button>().onClick.Invoke();
            Input.mousePosition = new Vector3(300, 200, 0);
            CargoItem stored = ship.cs.cargo.Find(c => c.itemType == 2 && c.itemID == installed.equipmentID);
            Transform row = Row(ship, ship.cs.cargo.IndexOf(stored));
            // The test calls the row's trigger directly instead of going through the event system;
            // the null event data is passed on to any joined method that takes one argument.
            row.GetComponent<EventTrigger>().OnPointerEnter(null);
            // Both tooltips are activated at once on enter, but they stay at zero scale until the
            // delay has run out.
            Assert.True(tip.gameObject.activeSelf && tip2.gameObject.activeSelf);
            // After 0.2 s, still short of the 0.3 s delay, the scale is zero; after another 0.2 s
            // (0.4 s in all) the tooltip is at full size.
            Harness.Run(0.2f);
            Assert.Equal(Vector3.zero, tip.transform.localScale);
            Harness.Run(0.2f);
            Assert.Equal(0.95f, tip.transform.localScale.x, 3);
            // The hovered tooltip's text is built with the ship and stack as context, while the
            // compared one describes the installed item on its own.
            Assert.Contains(new GenericCargoItem(2, stored.itemID, stored.rarity, ship, stored, null, null).str, tip.transform.Find("Text").GetComponent<Text>().text);
            Assert.Contains(new GenericCargoItem(2, installed.equipmentID, installed.rarity).str, tip2.transform.Find("Text").GetComponent<Text>().text);
            Assert.Equal("Installed", tip2.transform.Find("TopText/Text").GetComponent<Text>().text);
            Assert.Equal(Input.mousePosition, tip.transform.position);
            // A pivot below zero on both axes puts the box to the right of and above the mouse,
            // with a small gap.
            Assert.Equal(new Vector2(-0.1f, -0.1f), rect.pivot);
            Assert.Equal(-1.1f, tip2.GetComponent<RectTransform>().pivot.x, 3);   // one width further right

            // On the upper right the tooltips flip to the mouse's left and hang down; leaving the row hides them.
            Input.mousePosition = new Vector3(1500, 900, 0);
            // The pivot is only worked out again during a frame, so the new mouse position needs
            // frames to run before it shows.
            Harness.Run(0.1f);
            // A pivot above one on both axes flips the box to the left of and below the mouse.
            Assert.Equal(new Vector2(1.05f, 1.1f), rect.pivot);
            // Leaving the row hides both tooltips at once, with no delay.
            row.GetComponent<EventTrigger>().OnPointerExit(null);
            Assert.False(tip.gameObject.activeSelf || tip2.gameObject.activeSelf);

            // A ship in the hold, hovered: Shift shows its image and weapon-slot markers; the second is the current ship.
            GenericCargoItem model = new GenericCargoItem(4, ship.shipData.shipModelID, 0);
            ship.cs.StoreItem(4, ship.shipData.shipModelID, 0);
            Canvas().Find("PlayerUI/BtnInventory").GetComponent<Button>().onClick.Invoke();   // closed and opened: its row
            Canvas().Find("PlayerUI/BtnInventory").GetComponent<Button>().onClick.Invoke();
            Row(ship, ship.cs.cargo.FindIndex(c => c.itemType == 4)).GetComponent<EventTrigger>().OnPointerEnter(null);
            // Rewired actions read the Input button of the same name, so holding "Shift" here is
            // what the game's Shift action sees.
            Input.SetButton("Shift", true);
            // 0.5 s is longer than the 0.3 s delay, so the tooltip is fully shown before Extras is
            // checked.
            Harness.Run(0.5f);
            Transform extras = tip.transform.Find("Extras");
            Assert.True(extras.gameObject.activeSelf);
            // The D2 format pads the model id to two digits (id 3 gives ShipModel03), and the
            // tooltip needs one marker per child of the prefab's WeaponSlots.
            int slots = ObjManager.GetShip("Ship Models/ShipModel" + model.itemID.ToString("D2")).transform.Find("WeaponSlots").childCount;
            Assert.Equal(slots, extras.Find("Slots").childCount);
            Assert.Equal("Current ship", tip2.transform.Find("TopText/Text").GetComponent<Text>().text);
            Input.SetButton("Shift", false);
            // Extras are hidden again once Shift is released and a few frames have run.
            Harness.Run(0.1f);
            Assert.False(extras.gameObject.activeSelf);

            // Taller than 90% of the screen (as the layout sizes it): it shrinks to fit.
            rect.sizeDelta = new Vector2(300, 1200);
            Harness.Run(0.2f);
            // The scale is 90% of the screen height over the box height; for a 1080-pixel screen
            // that is 972 / 1200 = 0.81.
            Assert.Equal(Screen.height * 0.9f / 1200f, tip.transform.localScale.y, 3);
        }
        finally { Tooltip.scale = scale; Tooltip.delayTime = delay; Harness.End(); }
    }

    // ---------- J31 input dialog ----------

    // A button of the scene or of a row, pressed.
    static void Click(Transform parent, string path)
    {
        // This invokes onClick without any pointer event; a wrong path makes Find return null and
        // the test fails with a NullReferenceException.
        parent.Find(path).GetComponent<Button>().onClick.Invoke();
    }

    // The inventory row of the cargo stack at this index (carried stacks under Cargo, stored ones under Station).
    static Transform Row(SpaceShip ship, int index)
    {
        // Carried stacks (stockStationID -1) and stored stacks are listed under separate parents,
        // each in cargo order.
        CargoItem c = ship.cs.cargo[index];
        // The row's child index is the number of earlier stacks in the same group: for cargo [A
        // carried, B stored, C carried], C is child 1 of Cargo and B is child 0 of Station.
        int n = ship.cs.cargo.Take(index).Count(x => x.stockStationID == c.stockStationID);
        return Canvas().Find("Inventory/Panel/" + (c.stockStationID == -1 ? "Cargo" : "Station")).GetChild(n);
    }

    // Presses a row's button, types the quantity and presses OK.
    static void Confirm(Transform row, string button, string qnt)
    {
        Click(row, button);
        // The text is set directly, so any validation the field would do on typing does not run
        // here.
        Canvas().Find("InputDialog/Panel/NumberInput").GetComponent<InputField>().text = qnt;
        Click(Canvas(), "InputDialog/Panel/BtnExecute");
    }

    static int Stack(SpaceShip ship, int itemID, int stockStationID)
    {
        // Returns -1 when there is no goods stack (type 3) with that id in that place, which tests
        // use to check that a stack has been merged away or used up.
        return ship.cs.cargo.FindIndex(c => c.itemType == 3 && c.itemID == itemID && c.stockStationID == stockStationID);
    }

    [Fact]
    public void RowsBuySellUnloadLoadAndJettisonGoodsThroughTheDialogWhichBlocksTheShipKeysWhileOpen()
    {
        try
        {
            SpaceShip ship = Harness.NewGame();
            // The market rows and the buy, sell and load buttons exist only while the ship is
            // docked.
            Station st = Dock(ship);
            Click(Canvas(), "PlayerUI/BtnInventory");
            Transform panel = Canvas().Find("InputDialog/Panel");
            Transform offers = Canvas().Find("StationDocking/MarketPanel/Content");
            // There is one offer row per market entry, in market order, so offers.GetChild(offer)
            // is the row of st.market[offer].
            Assert.Equal(st.market.Count, offers.childCount);
            // At least 3 in stock means buying 2 leaves the offer row in the market; if there is
            // no such offer, FindIndex returns -1 and the indexing on the next line throws.
            int offer = st.market.FindIndex(m => m.itemType == 3 && m.qnt >= 3);
            MarketItem goods = st.market[offer];
            int id = goods.itemID, offered = goods.qnt;
            float credits = ship.cs.credits;

            // Buy: the number field with "Buy"; the launch key does nothing while the dialog is open.
            Click(offers.GetChild(offer), "BtnBuy");
            Assert.True(panel.gameObject.activeSelf);
            Assert.True(panel.Find("NumberInput").gameObject.activeSelf);
            Assert.False(panel.Find("TextInput").gameObject.activeSelf);
            Assert.Equal("Buy", panel.Find("Text").GetComponent<Text>().text);
            // The ship keys are blocked while the dialog is open, so the launch key must not
            // undock the ship.
            Press(GameOptions.defaultKeys.launchShip);
            Assert.True(Canvas().Find("StationDocking").GetComponent<DockingUI>().playerDocked, "still docked");
            Confirm(offers.GetChild(offer), "BtnBuy", "2x");          // an integer field: the letter is not taken
            Assert.False(panel.gameObject.activeSelf);
            // The station's stock goes down by the bought amount.
            Assert.Equal(offered - 2, goods.qnt);
            Assert.True(ship.cs.credits < credits, "credits paid");
            Assert.Equal(2, ship.cs.cargo[Stack(ship, id, -1)].qnt);
            string name = new GenericCargoItem(3, id, goods.rarity).name;
            // Row labels read "(quantity) name".
            Assert.Equal("(2) " + name, Row(ship, Stack(ship, id, -1)).Find("Name").GetComponent<Text>().text);
            Assert.StartsWith("(" + (offered - 2) + ") ", offers.GetChild(offer).Find("Name").GetComponent<Text>().text);

            // Unload one into the station's stock, load it back, sell one.
            Confirm(Row(ship, Stack(ship, id, -1)), "BtnLoad", "1");
            Assert.Equal(1, ship.cs.cargo[Stack(ship, id, st.id)].qnt);
            Assert.Contains(name, Row(ship, Stack(ship, id, st.id)).Find("Name").GetComponent<Text>().text);
            // Loading back merges the goods into the carried stack: the stored stack disappears
            // (Stack returns -1) and the carried count is 2 again.
            Confirm(Row(ship, Stack(ship, id, st.id)), "BtnLoad", "1");
            Assert.Equal(-1, Stack(ship, id, st.id));
            Assert.Equal(2, ship.cs.cargo[Stack(ship, id, -1)].qnt);
            float paid = ship.cs.credits;
            Confirm(Row(ship, Stack(ship, id, -1)), "BtnSell", "1");
            Assert.True(ship.cs.credits > paid, "sold");
            Assert.Equal(1, ship.cs.cargo[Stack(ship, id, -1)].qnt);
            // Selling one leaves the offer in the market, so the number of rows does not change.
            Assert.Equal(st.market.Count, offers.childCount);

            // Jettison the last one in space: it leaves the hold and floats as loot; the station's rows are gone.
            Press(GameOptions.defaultKeys.launchShip);
            Assert.Equal(0, offers.childCount);
            Assert.False(Row(ship, Stack(ship, id, -1)).Find("BtnSell").gameObject.activeSelf);
            Confirm(Row(ship, Stack(ship, id, -1)), "BtnJettison", "1");
            Assert.Equal(-1, Stack(ship, id, -1));
            // Frames run so that the dropped goods show up as a Collectible with the same item id.
            Harness.Run(0.2f);
            Assert.Contains(Object.FindObjectsOfType<Collectible>(), c => c.itemID == id);
            // The inventory button toggles, so this second press closes the panel opened at the
            // start.
            Click(Canvas(), "PlayerUI/BtnInventory");
            Assert.False(Canvas().Find("Inventory/Panel").gameObject.activeSelf);
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void RowsRenameAWeaponAndACrewMemberTheDialogIgnoresZeroLettersOrEmptyAndCancelCloses()
    {
        try
        {
            SpaceShip ship = Harness.NewGame();
            Station st = Dock(ship);
            Transform panel = Canvas().Find("InputDialog/Panel");
            InputField text = panel.Find("TextInput").GetComponent<InputField>();
            // The first crew member for hire at this station gives a real crew id to store and
            // rename.
            CrewMember crew = CrewDB.GetCrewMember(st.crewForHireIDs[0]);
            // Weapon item id 0 matches GameData.data.weaponList[0], whose name the rename changes.
            ship.cs.StoreItem(1, 0, 1);
            ship.cs.StoreItem(ItemEntry.ENTRY_CREW, crew.id, crew.rarity);
            Click(Canvas(), "PlayerUI/BtnInventory");

            string oldName = GameData.data.weaponList[0].name;
            Click(Row(ship, ship.cs.cargo.FindIndex(c => c.itemType == 1 && c.itemID == 0)), "BtnRename");
            Assert.False(panel.Find("NumberInput").gameObject.activeSelf);
            // The rename dialog shows the text field with the current name already filled in, and
            // the title with the name in bold.
            Assert.Equal(oldName, text.text);
            Assert.Equal("Rename <b>" + oldName + "</b>", panel.Find("Text").GetComponent<Text>().text);
            text.text = "Zapper";
            Click(panel, "BtnExecute");
            Assert.Equal("Zapper", GameData.data.weaponList[0].name);
            Assert.False(panel.gameObject.activeSelf);

            Click(Row(ship, ship.cs.cargo.FindIndex(c => c.itemType == ItemEntry.ENTRY_CREW && c.itemID == crew.id)), "BtnRename");
            text.text = "Ace";
            Click(panel, "BtnExecute");
            Assert.Equal("Ace", crew.aiChar.nickname);

            // A quantity of 0, letters or an empty field leave the dialog open and the credits as they were.
            float credits = ship.cs.credits;
            // Each bad input is tried on market row 0, which is still open from the previous
            // confirm; the dialog must stay open and no credits may be spent.
            foreach (string qnt in new[] { "0", "abc", "" })
            {
                Confirm(Canvas().Find("StationDocking/MarketPanel/Content").GetChild(0), "BtnBuy", qnt);
                Assert.True(panel.gameObject.activeSelf);
                Assert.Equal(credits, ship.cs.credits);
            }
            // Held for exactly one frame, so GetButtonDown is true during that frame only, and
            // then released.
            Input.SetButton("Cancel", true);
            Harness.Run(Harness.Frame);
            Input.SetButton("Cancel", false);
            Assert.False(panel.gameObject.activeSelf);
            // Closing the dialog must clear the keyboard block, or the ship keys would stay off.
            Assert.False(PlayerControl.inst.blockKeyboard);
        }
        finally { Harness.End(); }
    }

    // ---------- Scene_1 camera ----------

    [Fact]
    public void TheCameraLooksDownOnTheShipSoTheMouseAimsBehindItAndTurnsItAround()
    {
        try
        {
            SpaceShip ship = Harness.NewGame();
            // A dot product above 0.99 means the camera points within about 8 degrees of straight
            // down.
            Assert.True(Vector3.Dot(Camera.main.transform.forward, Vector3.down) > 0.99f, "looks down");
            // With no rotation the ship faces +z, so "behind" means a smaller z.
            ship.transform.rotation = Quaternion.identity;
            Input.mousePosition = new Vector3(Screen.width * 0.5f, Screen.height * 0.1f, 0);
            Assert.True(PlayerControl.inst.AimPoint().z < ship.transform.position.z - 1f, "the mouse low on the screen aims behind");
            // This gives up after 40 half-second steps (20 s) and stops early once the nose points
            // mostly toward -z.
            for (int i = 0; i < 40 && ship.transform.forward.z > -0.9f; i++) Harness.Run(0.5f);   // it turns at its turn rate
            Assert.True(ship.transform.forward.z < -0.9f, "turned around: " + ship.transform.forward);
        }
        finally { Harness.End(); }
    }

    // ---------- J32 UI helpers ----------

    [Fact]
    public void CoverDimsBehindTheQuestLogTheHudOpensWhileDockedAndTheHelpOpensAndClosesWithEscape()
    {
        try
        {
            SpaceShip ship = Harness.NewGame();
            Dock(ship);
            Transform cover = Canvas().Find("UICover/Panel");
            Image dim = cover.GetComponent<Image>();
            Button quests = Canvas().Find("PlayerUI/BtnQuests").GetComponent<Button>();
            // The HUD button toggles the quest log, here opening it.
            quests.onClick.Invoke();
            Assert.True(Canvas().Find("QuestControl/MainPanel").gameObject.activeSelf);
            // After 0.15 s the cover is partly faded in, so its alpha lies between the start and
            // the final 0.9.
            Harness.Run(0.15f);
            Assert.True(cover.gameObject.activeSelf);
            Assert.InRange(dim.color.a, 0.1f, 0.8f);
            Harness.Run(0.5f);
            Assert.Equal(0.9f, dim.color.a, 3);

            quests.onClick.Invoke();             // closed; docking still open: the cover fades out
            Assert.False(Canvas().Find("QuestControl/MainPanel").gameObject.activeSelf);
            Harness.Run(0.5f);
            Assert.False(cover.gameObject.activeSelf);
            // This opens the log again to show the cover; the log is then closed and the ship
            // launched, and with neither panel open the cover fades out.
            quests.onClick.Invoke();
            Harness.Run(0.1f);
            Assert.True(cover.gameObject.activeSelf);
            quests.onClick.Invoke();
            Press(GameOptions.defaultKeys.launchShip);
            Harness.Run(0.1f);
            Assert.False(cover.gameObject.activeSelf);

            // The pause menu's help button opens the help; Escape closes it and the menu panel stays.
            Transform menu = Canvas().Find("MainMenu");
            // The help is opened from the pause menu; Escape must close only the help, leaving the
            // menu panel open.
            menu.Find("Panel/BtnHelp").GetComponent<Button>().onClick.Invoke();
            Assert.True(menu.Find("Help").gameObject.activeSelf);
            Press(KeyCode.Escape);
            Assert.Equal("Independent pilots trade, mine and fight to make a name for themselves.", menu.Find("Help/Lore2").GetComponent<Text>().text);
            Assert.False(menu.Find("Help").gameObject.activeSelf);
            Assert.True(menu.Find("Panel").gameObject.activeSelf);
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void WaypointArrowPointsAtATargetBeyondScannerRangeScalesAndBlinks()
    {
        try
        {
            SpaceShip ship = Harness.NewGame();
            float scanner = ship.stats.scannerPower;
            GameObject target = new GameObject("Beacon");
            // Half the scanner range is inside it, where the minimap shows the target and the
            // arrow stays hidden.
            target.transform.position = ship.transform.position + new Vector3(scanner * 0.5f, 0, 0);
            WaypointArrowControl arrow = Canvas().Find("MinimapTemp").GetComponent<WaypointMasterControl>().AddCollectibleIcon(target.transform, 0);
            Image pointer = arrow.transform.GetChild(0).GetComponent<Image>();
            Harness.Run(0.2f);
            Assert.False(pointer.gameObject.activeSelf);    // inside scanner range the minimap shows it

            float dist = scanner + 200f;
            target.transform.position = ship.transform.position + new Vector3(dist, 0, 0);
            Harness.Run(0.2f);
            Assert.True(pointer.gameObject.activeSelf);
            // A target along +x is to the ship's right; the arrow's z angle for that is -90, which
            // is read back as 270.
            Assert.Equal(270f, arrow.transform.eulerAngles.z, 1);   // to the right of the ship
            // Mathf.Lerp clamps its factor to [0,1]: for a scanner of 300 the distance is 500, the
            // factor 0.5 and the size 1.05; from 1000 on the size stays 0.6.
            float size = Mathf.Lerp(0.6f, 1.5f, (1000 - dist) / 1000);
            Assert.Equal(size, pointer.transform.localScale.x, 3);
            // The alpha is sampled twice 0.1 s apart; a change shows the pointer blinking.
            float a = pointer.color.a;
            Harness.Run(0.1f);
            Assert.NotEqual(a, pointer.color.a);              // blinking

            // Once its target is destroyed, the arrow is hidden.
            Object.Destroy(target);
            Harness.Run(0.2f);
            Assert.False(arrow.gameObject.activeSelf);
        }
        finally { Harness.End(); }
    }

    // The small helpers the prefabs carry, put on scene objects as their prefabs would have them.
    [Fact]
    public void SmallHelpersDoTheirJobInTheScene()
    {
        try
        {
            SpaceShip ship = Harness.NewGame();

            // A station's minimap icon shows only inside scanner range; a light of the station flickers.
            Transform station = GameObject.FindGameObjectWithTag("Station").transform;
            GameObject icon = station.Find("MinimapIcon").gameObject;
            // 50 units outside scanner range the icon is hidden; 50 units inside, it is shown.
            ship.transform.position = station.position + new Vector3(0, 0, ship.stats.scannerPower + 50);
            Harness.Run(0.2f);
            Assert.False(icon.activeSelf);
            ship.transform.position = station.position + new Vector3(0, 0, ship.stats.scannerPower - 50);
            Harness.Run(0.2f);
            Assert.True(icon.activeSelf);
            Light lamp = station.Find("Light").GetComponent<Light>();
            float first = lamp.intensity;
            Harness.Run(0.15f);
            // The flicker keeps the intensity between 1 and 3 while it changes from frame to
            // frame.
            Assert.InRange(lamp.intensity, 1f, 3f);
            Assert.NotEqual(first, lamp.intensity);

            // The HUD's character button opens the character screen with the rotating preview of the player's ship;
            // a click on a skill of its tree spends a point.
            Canvas().Find("PlayerUI/BtnCharacter").GetComponent<Button>().onClick.Invoke();
            Transform charPanel = Canvas().Find("Character/MainPanel");
            Assert.True(charPanel.gameObject.activeSelf);
            // Half a second lets the preview build its model copy and start turning.
            Harness.Run(0.5f);
            ShipImageControl image = charPanel.Find("ShipImage").GetComponent<ShipImageControl>();
            Transform model = image.transform.Find("Model");
            Transform copy = model.GetChild(0);
            // The preview is a copy without the SpaceShip component, so it does not act as a ship
            // in the scene.
            Assert.Null(copy.GetComponent<SpaceShip>());
            Assert.Equal(ship.shipData.shipModelID, image.currModelID);
            Assert.True(model.transform.localEulerAngles.y > 1f, "the model turns");
            Assert.Equal(EquipmentDB.GetThrusterExhaustMat(ship.thrusterMatIndex), copy.Find("Thrusters").GetChild(0).GetComponent<Renderer>().material);
            // Exactly one point is given, so the click raises skill 3 from 0 to 1.
            PChar.Char.skillPoints = 1;
            Input.SetMouseButton(0, true);
            Harness.Run(Harness.Frame);
            Input.SetMouseButton(0, false);
            charPanel.GetComponentsInChildren<SkillSlot>().First(x => x.skillReference.id == 3).GetComponent<EventTrigger>().OnPointerClick(null);
            Assert.Equal(1, PChar.Char.SK[3]);
            Canvas().Find("PlayerUI/BtnCharacter").GetComponent<Button>().onClick.Invoke();
            Assert.False(charPanel.gameObject.activeSelf);

            // Galaxy map: a tile's label follows it and scales with the map camera's zoom (the swatches are in J6).
            GalaxyMap map = GalaxyMap.instance;
            // This needs at least two sectors; with only one, Find returns null and the next line
            // throws.
            TSector other = GameData.data.sectors.Find(x => x != GameData.data.GetCurrentSector());
            other.spotted = true;                // a sector the player has spotted
            // The galaxy map key is read from the game's control keys, not from a fixed key code.
            Press(GameManager.instance.GetControlKey(GameManager.KEY_GALAXY_MAP));
            Assert.True(map.IsOpen);
            Harness.Run(0.1f);
            Transform tile = map.transform.Find("Tiles/" + other.name);
            GameObject label = map.labelsGroup.GetComponentsInChildren<GalaxyMapLabel>().Single(l => l.owner == tile).gameObject;
            Camera mapCam = map.transform.Find("Camera").GetComponent<Camera>();
            mapCam.orthographicSize = 30f;
            Harness.Run(0.1f);
            Assert.Equal(mapCam.WorldToScreenPoint(tile.position), label.transform.position);
            // At an orthographic size of 30 the label's scale is 0.5.
            Assert.Equal(0.5f, label.transform.localScale.x, 3);
            Object.Destroy(tile.gameObject);
            Harness.Run(1f);
            // Unity's == compares a destroyed object equal to null, so this checks that the label
            // was destroyed along with its tile.
            Assert.True(label == null, "the label goes with its owner");

            // A link button.
            URLIntegration link = new GameObject("Link").AddComponent<URLIntegration>();
            link.url = "https://example.org/";
            link.OpenURL();
            // The test reads back the last address opened through Application to check that
            // OpenURL passed the field's url on.
            Assert.Equal("https://example.org/", Application.lastOpenedURL);
        }
        finally { Harness.End(); }
    }
}
