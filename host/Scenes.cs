// The scenes, built as the engine would load them: only the objects the game's code finds (by tag, by
// child name through transform.Find, by inspector field), with the components it needs, wired as the
// inspector would. Art stays blank. Rows and ships that the code instantiates are prefab files in Resources/.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

public static class Scenes
{
    public static void Build(string sceneName)
    {
        switch (sceneName)
        {
            case "Splash": Splash(); break;
            case "Menu": Menu(); break;
            case "Scene_1": Game(); break;
            default: throw new ArgumentException("No such scene: " + sceneName);
        }
    }

    // ===================== Splash =====================

    static void Splash()
    {
        MainCamera(false);
        Transform canvas = NewCanvas();
        Fade(canvas);
        GameObject steamManager = new GameObject("SteamManager");
        SplashControl splash = Add<SplashControl>(canvas, "Splash");
        GameObject panel = Node(splash.transform, "PanelAuthFail");
        Label(panel.transform, "Text", "Store login failed: the Steam client is not running or you are not logged in. " +
            "Start Steam and log in; the login is checked again every second.");
        Hide(panel);
        Btn(splash.transform, "BtnQuit", "Quit", splash.Quit);
        splash.panelAuthFail = panel;
        splash.steamManager = steamManager;
    }

    // ===================== Menu =====================

    static void Menu()
    {
        Manager();
        MainCamera(true);
        Transform canvas = NewCanvas();
        Tooltips(canvas);
        SideInfoPanel(canvas);
        MenuControl menu = MainMenu(canvas, 1);
        Transform setup = menu.transform.Find("NewGameSetup");
        NewGameSetupControl ngs = setup.gameObject.AddComponent<NewGameSetupControl>();
        Label(setup, "PointsText");
        ngs.tooltip = canvas.Find("Tooltip").GetComponent<Tooltip>();
        Add<InputField>(setup, "NameInput").onEndEdit.AddListener(ngs.SetCharName);
        // The choices GameData.NewGame and CreateGalaxy take, named from Language/ (main section 0); each shows the setup's default.
        Dropdown modes = Add<Dropdown>(setup, "GameModeDropdown");
        modes.AddOptions(new System.Collections.Generic.List<string> { GameOptions.GetGameMode(0), GameOptions.GetGameMode(1), GameOptions.GetGameMode(2) });
        modes.onValueChanged.AddListener(ngs.SetGameMode);
        Dropdown difficulty = Add<Dropdown>(setup, "DifficultyDropdown");
        difficulty.AddOptions(new System.Collections.Generic.List<string> { Lang.Get(0, 376), Lang.Get(0, 377), Lang.Get(0, 378) });
        difficulty.value = 1;
        difficulty.onValueChanged.AddListener(ngs.SetDifficulty);
        Dropdown sizes = Add<Dropdown>(setup, "GalaxySizeDropdown");
        sizes.AddOptions(new System.Collections.Generic.List<string> { Lang.Get(0, 379), Lang.Get(0, 380), Lang.Get(0, 381), Lang.Get(0, 382) });
        sizes.onValueChanged.AddListener(ngs.SetGalaxySize);
        Add<Toggle>(setup, "Permadeath").onValueChanged.AddListener(ngs.SetPermadeath);
        Btn(setup, "BtnStart", "Start", () => ngs.StartGame());
        Btn(setup, "BtnBack", "Back", menu.CloseNewGame);
        Hide(Node(setup, "ShipsPanel/Content").transform.parent.gameObject);
        Node(setup, "Perks/Content");
        ngs.perkGO = Prefab("UI/Perk");
        StartingShipControl slot = Add<StartingShipControl>(setup, "StartingShip");
        slot.basePerkGO = Prefab("UI/Perk");
        slot.newGameSC = ngs;
        Node(slot.transform, "EmptyPerk");
        Node(slot.transform, "RandomMode");
        Btn(slot.transform, "BtnRemove", "X", slot.RemoveShip);
        Btn(slot.transform, "BtnRandom", "?", slot.SetRandomShipMode);
        Node(slot.transform, "ImgLock");
        Btn(slot.transform, "BtnChoose", "Ship", slot.CallOpenShipsPanel);
        Fade(canvas);
    }

    // ===================== Scene_1 =====================

    static void Game()
    {
        Manager();
        // The camera looks down onto the plane the ships fly in (CameraControl keeps it above the ship).
        MainCamera(true).transform.rotation = Quaternion.Euler(90, 0, 0);
        GameObject map = new GameObject("GalaxyMap") { tag = "GalaxyMap" };
        // The map camera looks down onto the galaxy plane, where the tiles lie at the sectors' places.
        Camera mapCamera = Node(map.transform, "Camera").AddComponent<Camera>();
        mapCamera.orthographic = true;
        mapCamera.orthographicSize = 10f;
        mapCamera.transform.position = new Vector3(0f, 50f, 0f);
        mapCamera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        Node(map.transform, "Tiles");
        GalaxyMap galaxyMap = map.AddComponent<GalaxyMap>();
        galaxyMap.sectorTilePrefab = Prefab("UI/SectorTile");

        Transform canvas = NewCanvas();
        GalaxyMapPanel(canvas, galaxyMap);
        Tooltips(canvas);
        // Before the player's ship: the ship's Awake puts its equipment icons (a saved cooldown) in this row.
        BuffIcons buffs = Add<BuffIcons>(canvas, "BuffIcons");
        Node(buffs.transform, "BuffPanel");
        Node(buffs.transform, "CooldownPanel");

        // The player's ship is in the scene from the start (the panels look it up in Awake); GameManager places it.
        GameObject player = UnityEngine.Object.Instantiate(Prefab("Ships/PlayerShip"));
        player.name = "Player";
        player.tag = "Player";

        Transform ui = Node(canvas, "PlayerUI").transform;
        ui.tag = "PlayerUI";
        ui.gameObject.AddComponent<CanvasGroup>();
        foreach (string bar in new[] { "HPBar", "ShieldBar", "EnergyBar" }) Add<Image>(ui, bar);
        foreach (string text in new[] { "HPText", "ShieldText", "EnergyText", "CreditsText", "EnergyBalance", "EnergyLevel0", "EnergyLevel1", "EnergyLevel2" }) Label(ui, text);
        Node(ui, "HeatSlots");
        ui.gameObject.AddComponent<PlayerUIControl>();

        Docking(canvas);

        // The market's offer rows (the market lists them while the player is docked).
        Market market = canvas.Find("StationDocking/MarketPanel").GetComponent<Market>();
        market.content = Node(market.transform, "Content").transform;
        market.slotPrefab = Prefab("UI/MarketSlot");

        // The inventory: a row per cargo stack carried, per stack stored at the docked station and per weapon and device installed.
        Transform inv = Node(canvas, "Inventory").transform;
        foreach (string text in new[] { "CargoText", "StationText", "CreditsText" }) Label(inv, "Panel/" + text);
        Hide(inv.Find("Panel").gameObject);
        Inventory inventory = inv.gameObject.AddComponent<Inventory>();
        inventory.cargoContent = Node(inv, "Panel/Cargo").transform;
        inventory.stationContent = Node(inv, "Panel/Station").transform;
        inventory.installedContent = Node(inv, "Panel/Installed").transform;
        inventory.slotPrefab = Prefab("UI/CargoSlot");

        // The quantity field is an integer field: it takes digits only.
        Transform dialog = Node(canvas, "InputDialog").transform;
        Add<InputField>(dialog, "Panel/NumberInput").contentType = InputField.ContentType.IntegerNumber;
        Add<InputField>(dialog, "Panel/TextInput");
        Label(dialog, "Panel/Text");
        Button execute = Btn(dialog, "Panel/BtnExecute", "OK", null);
        // The panel stays active until InputDialog.Awake has found the button's label; Awake hides it.
        execute.onClick.AddListener(dialog.gameObject.AddComponent<InputDialog>().Execute);

        Transform quests = Node(canvas, "QuestControl").transform;
        Label(quests, "MainPanel/Text");
        Hide(quests.Find("MainPanel").gameObject);
        QuestControl questControl = quests.gameObject.AddComponent<QuestControl>();

        Label(canvas, "InfoPanel/Text");
        Add<InfoPanelControl>(canvas, "InfoPanel");

        SideInfoPanel(canvas);

        SidePanelControl sidePanel = Add<SidePanelControl>(canvas, "SidePanel");
        sidePanel.sidePanelPerk = Prefab("UI/SidePanelPerk");
        sidePanel.perkGO = Prefab("UI/Perk");

        Transform tutorial = Node(canvas, "Tutorial").transform;
        Add<Image>(tutorial, "Panel/BG");
        Label(tutorial, "Panel/MainText");
        Label(tutorial, "Panel/Tittle");
        // The two option toggles start checked and call the panel's handlers when clicked.
        Toggle showToggle = Add<Toggle>(tutorial, "Panel/ShowToggle");
        Toggle pauseToggle = Add<Toggle>(tutorial, "Panel/PauseToggle");
        showToggle.isOn = pauseToggle.isOn = true;
        TutorialControl tutorialControl = tutorial.gameObject.AddComponent<TutorialControl>();
        showToggle.onValueChanged.AddListener(tutorialControl.TurnTutorialOnOff);
        pauseToggle.onValueChanged.AddListener(tutorialControl.SetPauseOnTutorial);

        Add<WaypointMasterControl>(canvas, "MinimapTemp");

        // The character screen's skill tree: one slot per skill asset (frame, icon, points counter).
        Transform charPanel = Node(canvas, "Character/MainPanel").transform;
        foreach (Skill skill in Resources.LoadAll<Skill>("Skills"))
        {
            Transform skillSlot = Add<Image>(charPanel, "SkillTree/Skill" + skill.id).transform;
            Add<Image>(skillSlot, "Sprite");
            Add<Image>(skillSlot, "Points");
            Label(skillSlot, "Points/Text");
            SkillSlot slot = skillSlot.gameObject.AddComponent<SkillSlot>();
            slot.skillReference = skill;
            Pointer(skillSlot.gameObject, slot.SlotMouseEnter, slot.SlotMouseExit, slot.SlotMouseClick);
        }
        // The player's ship turning on the character screen: Model (ModelRotator), CameraBase/Camera/Light.
        Transform shipImage = Node(charPanel, "ShipImage").transform;
        Node(shipImage, "Model").AddComponent<ModelRotator>();
        Node(shipImage, "CameraBase/Camera/Light").AddComponent<Light>();
        shipImage.Find("CameraBase/Camera").gameObject.AddComponent<Camera>();
        ShipImageControl shipImageControl = shipImage.gameObject.AddComponent<ShipImageControl>();
        // The pilot's progress: the level bar, XP by kind, the deeds and the explorer, fleet commander and space pilot bonuses.
        Image levelBar = Add<Image>(charPanel, "LevelBar");
        Text[] charTexts = Array.ConvertAll(new[] { "XPStats", "GeneralStats", "ExplorerBonus", "FleetCommanderBonus", "SpacePilotBonus" }, t => Label(charPanel, t));
        Hide(charPanel.gameObject);
        Add<Image>(canvas, "UICover/Panel");
        Add<UICoverControl>(canvas, "UICover");

        FleetControl fleet = Add<FleetControl>(canvas, "Fleet");
        fleet.listParent = Node(fleet.transform, "List").transform;
        fleet.rowPrefab = Prefab("UI/FleetRow");
        fleet.background = Add<Image>(fleet.transform, "BG");

        // The HUD's buttons open and close the inventory, the quest log, the character screen and the fleet panel.
        Btn(ui, "BtnInventory", "Inventory", () => { if (inv.Find("Panel").gameObject.activeSelf) inventory.Close(); else inventory.Open(); });
        Btn(ui, "BtnQuests", "Quests", () => { if (questControl.mainPanel.activeSelf) questControl.Close(); else questControl.Open(); });
        Btn(ui, "BtnCharacter", "Character", () =>
        {
            charPanel.gameObject.SetActive(!charPanel.gameObject.activeSelf);
            if (!charPanel.gameObject.activeSelf) return;
            shipImageControl.Setup(player.GetComponent<SpaceShip>());
            levelBar.fillAmount = PChar.GetXPProgress();
            string[] texts = { PChar.GetXpStats(), PChar.GetGeneralStats(), PChar.GetExplorerBonus(), PChar.GetFleetCommanderBonus(), PChar.GetSpacePilotBonus() };
            for (int i = 0; i < texts.Length; i++) charTexts[i].text = texts[i];
        });
        Btn(ui, "BtnFleet", "Fleet", () => { if (fleet.gameObject.activeSelf) fleet.gameObject.SetActive(false); else fleet.Refresh(); });

        // Seat buttons three levels under the crew dialog, captain rows five (the slots look their dialog up so).
        CrewAssignDialog crewDialog = Add<CrewAssignDialog>(canvas, "CrewAssignDialog");
        foreach (CrewPosition position in Enum.GetValues(typeof(CrewPosition)))
        {
            CrewPositionSlot seat = Add<CrewPositionSlot>(crewDialog.transform, "Panel/Positions/" + position);
            seat.crewPosition = position;
            Btn(crewDialog.transform, "Panel/Positions/" + position, position.ToString(), seat.SlotClick);
            Pointer(seat.gameObject, seat.SlotMouseEnter, seat.SlotMouseExit, null);
        }
        Btn(crewDialog.transform, "Panel/BtnClose", "Close", () => { crewDialog.DeactivateTooltip(); crewDialog.gameObject.SetActive(false); });
        Hide(crewDialog.gameObject);
        AssignCaptainDialog captain = Add<AssignCaptainDialog>(canvas, "AssignCaptainDialog");
        captain.content = Node(captain.transform, "Panel/ScrollView/Viewport/Content").transform;
        captain.slotPrefab = Prefab("UI/CrewAssignSlot");
        Btn(captain.transform, "Panel/BtnClose", "Close", () => { captain.DeactivateTooltip(); captain.gameObject.SetActive(false); });
        Hide(captain.gameObject);

        MainMenu(canvas, 2);
        Fade(canvas);
    }

    // The galaxy map's panel (GalaxyMap.mapPanel): the selected sector, Warp, Close, the tiles' name labels
    // and the swatches that put a colour note on the selected sector (IconColorSelect).
    static void GalaxyMapPanel(Transform canvas, GalaxyMap map)
    {
        Transform panel = Node(canvas, "GalaxyMapPanel").transform;
        map.mapPanel = panel.gameObject;
        map.labelsGroup = Node(panel, "Labels").transform;
        map.sectorLabelPrefab = Prefab("UI/SectorLabel");
        map.selectedSectorText = Label(panel, "SelectedSector");
        Btn(panel, "BtnWarp", "Warp", map.Warp);
        Btn(panel, "BtnClose", "Close", map.Close);
        Color[] notes = { Color.red, Color.yellow, Color.cyan, Color.magenta };
        for (int i = 0; i < notes.Length; i++)
        {
            IconColorSelect swatch = Add<IconColorSelect>(panel, "Colors/Color" + i);
            swatch.galaxyMap = map;
            Btn(panel, "Colors/Color" + i, "", swatch.Click).GetComponent<Image>().color = notes[i];
        }
    }

    // The message log (MainCanvas/SideInfo); in the menu it takes the reputation messages of the starting perks.
    static void SideInfoPanel(Transform canvas)
    {
        Transform side = Add<Image>(canvas, "SideInfo").transform;
        for (int i = 0; i < 8; i++)
        {
            Label(side, "Slot" + i + "/Text");
            side.Find("Slot" + i).gameObject.AddComponent<SideInfoSlot>();
        }
    }

    // The station screen (MainCanvas/StationDocking): docking panel, market and the workshop.
    static void Docking(Transform canvas)
    {
        Transform st = Node(canvas, "StationDocking").transform;
        DockingUI dock = st.gameObject.AddComponent<DockingUI>();
        dock.dockingPanel = Node(st, "DockingPanel");
        dock.dockPrompt = Node(st, "DockPrompt");
        dock.stationNameText = Label(st, "DockingPanel/StationName");
        dock.questContent = Node(st, "DockingPanel/Quests/Content").transform;
        dock.questSlotPrefab = Prefab("UI/StationQuestSlot");
        dock.crewContent = Node(st, "DockingPanel/Crew/Content").transform;
        dock.crewSlotPrefab = Prefab("UI/CrewHireSlot");
        dock.questInfoPanel = Node(st, "DockingPanel/QuestInfo");
        dock.questInfoText = Label(st, "DockingPanel/QuestInfo/Text");
        Btn(st, "DockingPanel/QuestInfo/BtnAccept", "Accept", () => dock.AcceptStationQuest());
        Btn(st, "DockingPanel/QuestInfo/BtnClose", "Close", dock.CloseStationQuest);
        // Full and light repair, each with the price the station asks (DockingUI writes it when docking).
        dock.repairPriceText = Label(Btn(st, "DockingPanel/BtnRepair", "Repair", () => dock.RepairShip(true)).transform, "Price");
        dock.lightRepairPriceText = Label(Btn(st, "DockingPanel/BtnLightRepair", "Light repair", () => dock.RepairShip(false)).transform, "Price");
        Btn(st, "DockingPanel/BtnLaunch", "Launch", dock.Undock);
        Add<Market>(st, "MarketPanel");

        // The workshop's three pages: weapon design (WeaponCrafting), blueprints and ship enhancements.
        Transform ws = Node(st, "Workshop").transform;
        Transform w = Node(ws, "Weapons").transform;
        Dropdown presets = Add<Dropdown>(w, "PresetsDropdown");
        Button delete = Btn(w, "BtnDelete", "Delete", null);
        GameObject confirmDelete = Node(w, "ConfirmDeletePanel");
        Node(w, "MenuPanel");
        foreach (string p in new[] { "Panels/Components", "Panels/Modifiers", "MixPanels/Components", "MixPanels/Modifiers" }) Node(w, p + "/ScrollView/Panel");
        Label(w, "Panels/Components/FreeBoosterText");
        foreach (string text in new[] { "Text1", "Text2", "CompareText" }) Label(w, "Result/" + text);
        Toggle showRaw = Add<Toggle>(w, "Result/ShowRawToggle");
        Add<InputField>(w, "Result/EdtWeaponName");
        Node(ws, "Blueprints/Materials");
        Node(ws, "Blueprints/Known");
        Btn(ws, "Blueprints/BtnCraft", "Craft", () => ws.GetComponent<BlueprintCrafting>().Craft());
        Label(ws, "Blueprints/Info");
        Hide(ws.Find("Blueprints").gameObject);
        Node(ws, "ShipEnhancement/Installed");
        Node(ws, "ShipEnhancement/Available");
        Hide(ws.Find("ShipEnhancement").gameObject);
        WeaponCrafting wc = ws.gameObject.AddComponent<WeaponCrafting>();
        wc.componentSlot = Prefab("UI/WeaponComponentSlot");
        wc.modifierSlot = Prefab("UI/WeaponModifierSlot");
        BlueprintCrafting bc = ws.gameObject.AddComponent<BlueprintCrafting>();
        bc.materialSlot = Prefab("UI/CraftingMaterialSlot");
        ShipEnhancement se = ws.gameObject.AddComponent<ShipEnhancement>();
        se.enhancementSlot = Prefab("UI/ShipEnhancementSlot");
        se.installedSlot = Prefab("UI/ShipEnhancementInstalledSlot");
        // WeaponCrafting switches the workshop off in its Start; the docking panel's button brings it up.
        Btn(st, "DockingPanel/BtnWorkshop", "Workshop", () => { ws.gameObject.SetActive(true); wc.Open(); });
        Btn(ws, "BtnWeapons", "Weapons", wc.Open);
        Btn(ws, "BtnBlueprints", "Blueprints", bc.Open);
        Btn(ws, "BtnShipEnhancement", "Ship enhancements", se.Open);
        Btn(ws, "BtnClose", "Close", () => ws.gameObject.SetActive(false));
        // The weapon page: presets (load from the list, delete after confirming, copy and paste as text), the
        // add and remove buttons beside the lists, the raw-stats switch and Build.
        presets.onValueChanged.AddListener(wc.LoadWeaponPreset);
        delete.onClick.AddListener(() => confirmDelete.SetActive(true));
        Btn(w, "ConfirmDeletePanel/BtnYes", "Delete", wc.DeleteWeaponPreset);
        Btn(w, "ConfirmDeletePanel/BtnNo", "Cancel", () => confirmDelete.SetActive(false));
        Btn(w, "BtnMenu", "Menu", wc.OpenCloseMenuPanel);
        Btn(w, "MenuPanel/BtnCopy", "Copy", wc.CopyWeaponPresetToClipboard);
        Btn(w, "MenuPanel/BtnPaste", "Paste", wc.PasteWeaponPresetFromClipboard);
        Btn(w, "MenuPanel/BtnReset", "New", wc.ResetWeapon);
        Btn(w, "Panels/Components/BtnAdd", "Add", wc.AddComponent);
        Btn(w, "Panels/Modifiers/BtnAdd", "Add", wc.AddModifier);
        Btn(w, "MixPanels/Components/BtnRemove", "Remove", wc.RemoveComponent);
        Btn(w, "MixPanels/Modifiers/BtnRemove", "Remove", wc.RemoveModifier);
        Btn(w, "Result/BtnBuild", "Build", wc.BuildWeapon);
        showRaw.onValueChanged.AddListener(wc.SetShowRawWeapon);
        // The ship's keys rest while the pointer is on the weapon's name field (its letters are typed, not flown).
        Pointer(w.Find("Result/EdtWeaponName").gameObject, wc.EnterWeaponNameLabel, wc.ExitWeaponNameLabel, null);
    }

    // ===================== Shared parts =====================

    // The GameManager object: GameData, LootSystem, the two AudioSources and GameManager (it wakes first).
    static GameManager Manager()
    {
        GameObject go = new GameObject("GameManager") { tag = "GameManager" };
        go.AddComponent<AudioSource>();
        Node(go.transform, "AudioSource2").AddComponent<AudioSource>();
        go.AddComponent<GameData>();
        go.AddComponent<LootSystem>().collectiblePrefab = Prefab("Collectibles/Collectible");
        GameManager gm = go.AddComponent<GameManager>();
        // Station models by faction index (small and large: the same plain model), drone prefabs by manufacturer.
        GameObject station = Prefab("Stations/Station");
        gm.stationModel = new StationModelSet[Enum.GetValues(typeof(TFaction)).Length];
        for (int i = 0; i < gm.stationModel.Length; i++) gm.stationModel[i] = new StationModelSet { model = new[] { station, station } };
        gm.repairDroneBaseObj = new GameObject[gm.stationModel.Length];
        gm.attackDroneBaseObj = new GameObject[gm.stationModel.Length];
        for (int i = 0; i < gm.stationModel.Length; i++)
        {
            gm.repairDroneBaseObj[i] = Prefab("Drones/RepairDrone");
            gm.attackDroneBaseObj[i] = Prefab("Drones/AttackDrone");
        }
        return gm;
    }

    static GameObject MainCamera(bool control)
    {
        GameObject cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>();
        cam.AddComponent<AudioListener>();
        if (!control) return cam;
        Node(cam.transform, "Background");
        cam.AddComponent<CameraControl>();
        return cam;
    }

    static Transform NewCanvas()
    {
        GameObject go = new GameObject("Canvas", typeof(RectTransform)) { tag = "MainCanvas" };
        go.AddComponent<Canvas>();
        go.AddComponent<CanvasScaler>();
        return go.transform;
    }

    // Full-screen black cover that fades the interface in.
    static void Fade(Transform canvas)
    {
        Image cover = Add<Image>(canvas, "Fade");
        cover.color = Color.black;
        cover.gameObject.AddComponent<InterfaceFade>().coverImage = cover;
    }

    static void Tooltips(Transform canvas)
    {
        for (int i = 0; i < 2; i++)
        {
            Transform t = Node(canvas, i == 0 ? "Tooltip" : "Tooltip2").transform;
            Add<Image>(t, "Image");
            foreach (string text in new[] { "Image/Text", "Text", "ExtraText1", "ExtraText2", "Extras/Text", "TopText/Text" }) Label(t, text);
            Add<Image>(t, "Extras/Image");
            Node(t, "Extras/Slots");
            Tooltip tip = t.gameObject.AddComponent<Tooltip>();
            tip.tooltipIndex = i;
            tip.weaponSlotPlacement = Prefab("UI/WeaponSlotPlacement");
        }
        Transform input = Node(canvas, "EquipInput").transform;
        Label(input, "Panel/Text");
        input.gameObject.AddComponent<EquipInputControl>();
    }

    // "MainMenu" (MenuControl): the button panel and the panels it opens; mode 1 the menu scene, 2 the pause menu.
    static MenuControl MainMenu(Transform canvas, int mode)
    {
        Transform m = Node(canvas, "MainMenu").transform;
        MenuControl menu = m.gameObject.AddComponent<MenuControl>();
        menu.menuMode = mode;
        Transform panel = Node(m, "Panel").transform;
        if (mode == 1)
        {
            Btn(panel, "BtnNewGame", "New game", menu.OpenNewGame);
            Btn(panel, "BtnLoadGame", "Load game", menu.OpenLoadGame);
            Node(m, "NewGameSetup");
            Node(m, "LoadGame/Content");
            menu.loadSlotPrefab = Prefab("UI/LoadSlot");
        }
        else
        {
            Btn(panel, "BtnResume", "Resume", menu.Resume);
            Btn(panel, "BtnSave", "Save", () => menu.SaveGame());
            Btn(panel, "BtnExit", "Exit to menu", menu.ExitToMenu);
        }
        Btn(panel, "BtnOptions", "Options", menu.OpenOptions);
        Btn(panel, "BtnHelp", "Help", menu.OpenHelp);
        Btn(panel, "BtnQuit", "Quit", menu.Quit);
        Options(m);
        // The tutorial switch is the character's (PChar.Char, which ShowData reads only in the game): not shown in the menu scene.
        if (mode == 1) Hide(m.Find("Setup/GeneralPanel/TutorialMode").gameObject);
        // The help screen's lore lines (Language/english_lore.txt, lines 0 to 2).
        Transform help = Add<HelpControl>(m, "Help").transform;
        for (int i = 0; i < 3; i++) Label(help, "Lore" + i).gameObject.AddComponent<LoreText>().textIndex = i;
        Node(m, "ControlMapper");
        return menu;
    }

    // The options (SetupControl): every widget its Awake and ShowData look up.
    static void Options(Transform menu)
    {
        Transform s = Node(menu, "Setup").transform;
        Transform gen = Node(s, "GeneralPanel").transform, vid = Node(s, "VideoPanel").transform;
        Transform aud = Node(s, "AudioPanel").transform, ctl = Node(s, "ControlsPanel").transform;
        Add<RectTransform>(ctl, "EquipmentKeys/Panel/Content");
        Labels(aud, "MusicVolume", "SFXVolume");
        Sliders(aud, "MusicSlider", "SFXSlider");
        Toggles(aud, "AlarmSounds", "SafeMusic");
        Dropdowns(vid, "ResolutionDropdown", "GraphicsDropdown", "FullscreenModeDropdown", "AntialiasingFXAADropdown");
        Toggles(vid, "Fullscreen", "Antialiasing", "ProjectileLights", "VSyncMode", "ScreenFade");
        // The fullscreen toggle's caption follows the language (main section 0, line 455).
        LangText fullscreenCaption = Label(vid, "Fullscreen/Label").gameObject.AddComponent<LangText>();
        fullscreenCaption.textCode = 455;
        fullscreenCaption.Refresh();
        Labels(vid, "Bloom", "TargetFPS");
        Sliders(vid, "BloomSlider", "TargetFPSSlider");
        Dropdowns(gen, "Dropdown");
        Labels(gen, "UIAlpha", "UIScale", "TooltipScale", "TooltipDelay", "NameLabelScale", "DroneGlowIntensity");
        Sliders(gen, "UIAlphaSlider", "UIScaleSlider", "TooltipScaleSlider", "TooltipDelaySlider", "NameLabelScaleSlider", "DroneGlowIntensitySlider");
        Toggles(gen, "TutorialMode", "FloatingNumbersMode", "UseGenericShipIcon", "RunInBackgroundMode", "AutoSaveMode",
            "FriendlyFireMode", "ShowFriendly", "ShowNeutral", "ShowHostile", "ShowAllied", "ColorblindMode");
        Add<InputField>(gen, "AutoSaveMode/AutoSaveTime");
        // Sliders whose range is not 0..1 (SetupControl's clamps and steps); one option per quality level and per FXAA preset (0..4).
        Range(vid, "BloomSlider", 0.1f, 0.75f); Range(vid, "TargetFPSSlider", 30, 240); Range(gen, "UIScaleSlider", 0.5f, 1.2f);
        Range(gen, "TooltipScaleSlider", 0.5f, 1.5f); Range(gen, "TooltipDelaySlider", 0, 20); Range(gen, "NameLabelScaleSlider", 0.5f, 1.5f);
        Range(gen, "DroneGlowIntensitySlider", 0, 10);
        Dropdown quality = vid.Find("GraphicsDropdown").GetComponent<Dropdown>();
        quality.ClearOptions();
        quality.AddOptions(new System.Collections.Generic.List<string>(QualitySettings.names));
        foreach (string c in new[] { "FriendlyColor", "NeutralColor", "HostileColor", "AlliedColor", "RepairDroneColor", "AttackDroneColor" })
            Add<Image>(gen, c + "/Color");
        vid.Find("AntialiasingFXAADropdown").GetComponent<Dropdown>().options = new System.Collections.Generic.List<Dropdown.OptionData>(
            Array.ConvertAll(Enum.GetNames(typeof(AntialiasingModel.FxaaPreset)), n => new Dropdown.OptionData(n)));
        // One option per language whose files ship, in the order of the language codes (the option index is the code).
        Dropdown languages = gen.Find("Dropdown").GetComponent<Dropdown>();
        languages.ClearOptions();
        for (int code = 0; code <= 10 && System.IO.File.Exists("Language/" + Lang.GetLanguageName(code) + "_main.txt"); code++)
            languages.options.Add(new Dropdown.OptionData(System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(Lang.GetLanguageName(code))));
        languages.RefreshShownValue();
        Button launchKey = Btn(ctl, "LaunchShipButton", "", null), dockKey = Btn(ctl, "DockShipButton", "", null);
        Button mapper = Btn(ctl, "BtnControlMapper", "Controller", null);
        SetupControl setup = s.gameObject.AddComponent<SetupControl>();
        setup.ppp = ScriptableObject.CreateInstance<PostProcessingProfile>();
        setup.equipmentKeySlot = Prefab("UI/EquipmentKeySlot");

        // The inspector's joins: each widget calls its handler (after Awake, which loads the settings into the handlers' fields).
        void Slide(Transform p, string path, UnityAction<float> call) { p.Find(path).GetComponent<Slider>().onValueChanged.AddListener(call); }
        void Tick(Transform p, string path, UnityAction<bool> call) { p.Find(path).GetComponent<Toggle>().onValueChanged.AddListener(call); }
        void Pick(Transform p, string path, UnityAction<int> call) { p.Find(path).GetComponent<Dropdown>().onValueChanged.AddListener(call); }
        Slide(aud, "MusicSlider", setup.SetMusicVolume); Slide(aud, "SFXSlider", setup.SetSFXVolume);
        Tick(aud, "AlarmSounds", setup.SetAlarmSounds); Tick(aud, "SafeMusic", setup.SetSafeMusic);
        Pick(vid, "ResolutionDropdown", setup.SetResolution); Pick(vid, "GraphicsDropdown", setup.SetGraphicsQuality);
        Pick(vid, "FullscreenModeDropdown", setup.SetFullscreenMode); Pick(vid, "AntialiasingFXAADropdown", setup.SetAntialiasingFXAAPreset);
        Tick(vid, "Fullscreen", setup.SetFullscreen); Tick(vid, "Antialiasing", setup.SetAntialiasing); Tick(vid, "ProjectileLights", setup.SetProjectileLights);
        Tick(vid, "VSyncMode", setup.SetVSyncMode); Tick(vid, "ScreenFade", setup.SetScreenFade);
        Slide(vid, "BloomSlider", setup.SetBloom); Slide(vid, "TargetFPSSlider", setup.SetTargetFramerate);
        Pick(gen, "Dropdown", setup.SetLanguageTo);
        Slide(gen, "UIAlphaSlider", setup.SetUIAlpha); Slide(gen, "UIScaleSlider", setup.SetUIScale); Slide(gen, "TooltipScaleSlider", setup.SetTooltipScale);
        Slide(gen, "TooltipDelaySlider", setup.SetTooltipDelay); Slide(gen, "NameLabelScaleSlider", setup.SetNameLabelScale);
        Slide(gen, "DroneGlowIntensitySlider", setup.SetDroneGlowIntensity);
        Tick(gen, "TutorialMode", setup.SetTutorialMode); Tick(gen, "FloatingNumbersMode", setup.SetFloatingNumbersMode);
        Tick(gen, "UseGenericShipIcon", setup.SetUseGenericShipIcon); Tick(gen, "RunInBackgroundMode", setup.SetRunInBackground);
        Tick(gen, "AutoSaveMode", setup.SetAutoSaveMode); Tick(gen, "FriendlyFireMode", setup.SetFriendlyFireMode);
        Tick(gen, "ShowFriendly", setup.SetShowFriendlyNames); Tick(gen, "ShowNeutral", setup.SetShowNeutralNames);
        Tick(gen, "ShowHostile", setup.SetShowHostileNames); Tick(gen, "ShowAllied", setup.SetShowAlliedNames);
        Tick(gen, "ColorblindMode", setup.SetColorblindMode);
        gen.Find("AutoSaveMode/AutoSaveTime").GetComponent<InputField>().onEndEdit.AddListener(setup.SetAutoSaveTime);
        // In the game the ship's keys rest while the field is selected (what is typed there is not flown); SetAutoSaveTime gives them back.
        if (menu.GetComponent<MenuControl>().menuMode == 2) Pointer(gen.Find("AutoSaveMode/AutoSaveTime").gameObject, null, null, null, setup.EnterInputLabel);
        // A colour row picks which colour SetRelationColor changes (0 friendly ... 5 attack drones).
        string[] colors = { "FriendlyColor", "NeutralColor", "HostileColor", "AlliedColor", "RepairDroneColor", "AttackDroneColor" };
        for (int i = 0; i < colors.Length; i++)
        {
            int index = i;
            Add<Button>(gen, colors[i]).onClick.AddListener(() => setup.SetRelationColorIndex(index));
        }
        // The colour picker: its red, green and blue channels give SetRelationColor the picked row's colour.
        Slider[] rgb = Array.ConvertAll(new[] { "R", "G", "B" }, c => Add<Slider>(gen, "ColorPicker/" + c));
        foreach (Slider channel in rgb) channel.onValueChanged.AddListener(v => setup.SetRelationColor(new Color(rgb[0].value, rgb[1].value, rgb[2].value)));
        launchKey.onClick.AddListener(() => setup.RebindDefaultKey(0));
        dockKey.onClick.AddListener(() => setup.RebindDefaultKey(1));
        mapper.onClick.AddListener(setup.OpenControlMapper);
        // The page tabs: each remembers its page (SetCurrentPanel) and shows it; Back closes the options.
        Transform[] pages = { gen, vid, aud, ctl };
        string[] tabs = { "General", "Video", "Audio", "Controls" };
        for (int i = 0; i < pages.Length; i++)
        {
            int page = i;
            Btn(s, "Tabs/Btn" + tabs[i], tabs[i], () =>
            {
                setup.SetCurrentPanel(page);
                for (int j = 0; j < pages.Length; j++) pages[j].gameObject.SetActive(j == page);
            });
        }
        Btn(s, "BtnClose", "Back", () => setup.Close(true));
    }

    // ===================== Helpers =====================

    static GameObject Prefab(string path)
    {
        GameObject go = Resources.Load<GameObject>(path);
        if (go == null) Debug.LogWarning("Scenes: no prefab Resources/" + path);
        return go;
    }

    /// <summary>The object at path under parent, made where missing; children of UI objects are UI objects.</summary>
    static GameObject Node(Transform parent, string path)
    {
        GameObject go = null;
        foreach (string part in path.Split('/'))
        {
            Transform t = parent.Find(part);
            if (t == null)
            {
                go = parent is RectTransform ? new GameObject(part, typeof(RectTransform)) : new GameObject(part);
                go.transform.SetParent(parent, false);
                t = go.transform;
            }
            go = t.gameObject;
            parent = t;
        }
        return go;
    }

    static T Add<T>(Transform parent, string path) where T : Component
    {
        GameObject go = Node(parent, path);
        T c = go.GetComponent<T>();
        return c != null ? c : go.AddComponent<T>();
    }

    static Text Label(Transform parent, string path, string text = "")
    {
        Text t = Add<Text>(parent, path);
        t.text = text;
        return t;
    }

    static Button Btn(Transform parent, string path, string caption, UnityAction click)
    {
        Add<Image>(parent, path);
        Button b = Add<Button>(parent, path);
        Label(b.transform, "Text", caption);
        if (click != null) b.onClick.AddListener(click);
        return b;
    }

    static void Hide(GameObject go) { go.SetActive(false); }

    // The pointer joins of an object (EventTrigger): hover enter and exit, a click and a selection, each when given.
    static void Pointer(GameObject go, UnityAction enter, UnityAction exit, UnityAction click, UnityAction select = null)
    {
        EventTrigger trigger = go.AddComponent<EventTrigger>();
        foreach (var join in new[] { Tuple.Create(EventTriggerType.PointerEnter, enter), Tuple.Create(EventTriggerType.PointerExit, exit), Tuple.Create(EventTriggerType.PointerClick, click), Tuple.Create(EventTriggerType.Select, select) })
        {
            if (join.Item2 == null) continue;
            EventTrigger.Entry entry = new EventTrigger.Entry { eventID = join.Item1 };
            UnityAction call = join.Item2;
            entry.callback.AddListener(data => call());
            trigger.triggers.Add(entry);
        }
    }

    static void Labels(Transform p, params string[] paths) { foreach (string s in paths) Label(p, s); }
    static void Toggles(Transform p, params string[] paths) { foreach (string s in paths) Add<Toggle>(p, s); }
    static void Sliders(Transform p, params string[] paths) { foreach (string s in paths) Add<Slider>(p, s); }
    static void Range(Transform p, string path, float min, float max) { Slider s = p.Find(path).GetComponent<Slider>(); s.minValue = min; s.maxValue = max; }

    // Dropdowns with two blank options (the code relabels the first two of some).
    static void Dropdowns(Transform p, params string[] paths)
    {
        foreach (string s in paths) Add<Dropdown>(p, s).AddOptions(new System.Collections.Generic.List<string> { "", "" });
    }
}
