// The scenes, built as the engine would load them: only the objects the game's code finds (by tag, by
// child name through transform.Find, by inspector field), with the components it needs, wired as the
// inspector would. Art stays blank. Rows and ships that the code instantiates are prefab files in Resources/.
using System;
using UnityEngine;
using UnityEngine.Events;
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
        Add<Dropdown>(setup, "GameModeDropdown").onValueChanged.AddListener(ngs.SetGameMode);
        Add<Dropdown>(setup, "DifficultyDropdown").onValueChanged.AddListener(ngs.SetDifficulty);
        Add<Dropdown>(setup, "GalaxySizeDropdown").onValueChanged.AddListener(ngs.SetGalaxySize);
        Add<Toggle>(setup, "Permadeath").onValueChanged.AddListener(ngs.SetPermadeath);
        Btn(setup, "BtnStart", "Start", () => ngs.StartGame());
        Btn(setup, "BtnBack", "Back", menu.CloseNewGame);
        Hide(Node(setup, "ShipsPanel/Content").transform.parent.gameObject);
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
        MainCamera(true);
        GameObject map = new GameObject("GalaxyMap") { tag = "GalaxyMap" };
        Node(map.transform, "Camera").AddComponent<Camera>();
        Node(map.transform, "Tiles");
        GalaxyMap galaxyMap = map.AddComponent<GalaxyMap>();
        galaxyMap.sectorTilePrefab = Prefab("UI/SectorTile");

        Transform canvas = NewCanvas();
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

        Transform inv = Node(canvas, "Inventory").transform;
        foreach (string text in new[] { "CargoText", "StationText", "CreditsText" }) Label(inv, "Panel/" + text);
        Hide(inv.Find("Panel").gameObject);
        inv.gameObject.AddComponent<Inventory>();

        Transform dialog = Node(canvas, "InputDialog").transform;
        Add<InputField>(dialog, "Panel/NumberInput");
        Add<InputField>(dialog, "Panel/TextInput");
        Label(dialog, "Panel/Text");
        Button execute = Btn(dialog, "Panel/BtnExecute", "OK", null);
        // The panel stays active until InputDialog.Awake has found the button's label; Awake hides it.
        execute.onClick.AddListener(dialog.gameObject.AddComponent<InputDialog>().Execute);

        Transform quests = Node(canvas, "QuestControl").transform;
        Label(quests, "MainPanel/Text");
        Hide(quests.Find("MainPanel").gameObject);
        quests.gameObject.AddComponent<QuestControl>();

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
            skillSlot.gameObject.AddComponent<SkillSlot>().skillReference = skill;
        }
        Hide(charPanel.gameObject);
        Add<Image>(canvas, "UICover/Panel");
        Add<UICoverControl>(canvas, "UICover");

        FleetControl fleet = Add<FleetControl>(canvas, "Fleet");
        fleet.listParent = Node(fleet.transform, "List").transform;
        fleet.rowPrefab = Prefab("UI/FleetRow");
        fleet.background = Add<Image>(fleet.transform, "BG");

        // Seat buttons three levels under the crew dialog, captain rows five (the slots look their dialog up so).
        CrewAssignDialog crewDialog = Add<CrewAssignDialog>(canvas, "CrewAssignDialog");
        foreach (CrewPosition position in Enum.GetValues(typeof(CrewPosition)))
            Add<CrewPositionSlot>(crewDialog.transform, "Panel/Positions/" + position).crewPosition = position;
        Hide(crewDialog.gameObject);
        AssignCaptainDialog captain = Add<AssignCaptainDialog>(canvas, "AssignCaptainDialog");
        captain.content = Node(captain.transform, "Panel/ScrollView/Viewport/Content").transform;
        captain.slotPrefab = Prefab("UI/CrewAssignSlot");
        Hide(captain.gameObject);

        MainMenu(canvas, 2);
        Fade(canvas);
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
        Add<Market>(st, "MarketPanel");

        // The workshop's three pages: weapon design (WeaponCrafting), blueprints and ship enhancements.
        Transform ws = Node(st, "Workshop").transform;
        Transform w = Node(ws, "Weapons").transform;
        Add<Dropdown>(w, "PresetsDropdown");
        Btn(w, "BtnDelete", "Delete", null);
        Node(w, "ConfirmDeletePanel");
        Node(w, "MenuPanel");
        foreach (string p in new[] { "Panels/Components", "Panels/Modifiers", "MixPanels/Components", "MixPanels/Modifiers" }) Node(w, p + "/ScrollView/Panel");
        Label(w, "Panels/Components/FreeBoosterText");
        foreach (string text in new[] { "Text1", "Text2", "CompareText" }) Label(w, "Result/" + text);
        Add<Toggle>(w, "Result/ShowRawToggle");
        Add<InputField>(w, "Result/EdtWeaponName");
        Node(ws, "Blueprints/Materials");
        Btn(ws, "Blueprints/BtnCraft", "Craft", () => ws.GetComponent<BlueprintCrafting>().Craft());
        Label(ws, "Blueprints/Info");
        Hide(ws.Find("Blueprints").gameObject);
        Node(ws, "ShipEnhancement/Installed");
        Node(ws, "ShipEnhancement/Available");
        Hide(ws.Find("ShipEnhancement").gameObject);
        WeaponCrafting wc = ws.gameObject.AddComponent<WeaponCrafting>();
        wc.componentSlot = Prefab("UI/WeaponComponentSlot");
        wc.modifierSlot = Prefab("UI/WeaponModifierSlot");
        ws.gameObject.AddComponent<BlueprintCrafting>().materialSlot = Prefab("UI/CraftingMaterialSlot");
        ws.gameObject.AddComponent<ShipEnhancement>().enhancementSlot = Prefab("UI/ShipEnhancementSlot");
        // WeaponCrafting switches the workshop off in its Start; the docking panel's button brings it up.
        Btn(st, "DockingPanel/BtnWorkshop", "Workshop", () => { ws.gameObject.SetActive(true); wc.Open(); });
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
        gm.repairDroneBaseObj = new[] { Prefab("Drones/RepairDrone") };
        gm.attackDroneBaseObj = new[] { Prefab("Drones/AttackDrone") };
        return gm;
    }

    static void MainCamera(bool control)
    {
        GameObject cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>();
        cam.AddComponent<AudioListener>();
        if (!control) return;
        Node(cam.transform, "Background");
        cam.AddComponent<CameraControl>();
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
        Add<HelpControl>(m, "Help");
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
        vid.Find("AntialiasingFXAADropdown").GetComponent<Dropdown>().AddOptions(new System.Collections.Generic.List<string> { "", "", "" });
        foreach (string c in new[] { "FriendlyColor", "NeutralColor", "HostileColor", "AlliedColor", "RepairDroneColor", "AttackDroneColor" })
            Add<Image>(gen, c + "/Color");
        Label(ctl, "LaunchShipButton/Text");
        Label(ctl, "DockShipButton/Text");
        SetupControl setup = s.gameObject.AddComponent<SetupControl>();
        setup.ppp = ScriptableObject.CreateInstance<PostProcessingProfile>();
        setup.equipmentKeySlot = Prefab("UI/EquipmentKeySlot");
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
