// The menu's jobs (issue 5): J2 options, J3 language, J4 new game, J5 save and load.
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Harness;

/// <summary>
/// Works the game's menu through its widgets: the options screen, the language files, the new-game
/// setup, and saving and loading. Helpers find widgets by path and invoke their events directly;
/// OpenNewGame and NewGame walk the setup screen into a running game. Tests that touch the options
/// file, the key file or the save backups read those bytes first with Keep and write them back with
/// PutBack in finally. NewProgramStart clears GameOptions' static loaded flag and SetupControl's
/// name-label listeners, so the next scene start behaves like a fresh program start. Most tests
/// first set the working directory to Harness.RepoRoot().
/// </summary>
public class MenuJobTests
{
    // ---------- helpers ----------

    static void Click(Transform parent, string path)
    {
        // A wrong path makes Find return null, so the failure shows as a null reference here
        // rather than as an assertion.
        parent.Find(path).GetComponent<Button>().onClick.Invoke();
    }

    static Slider Slider(Transform parent, string path) { return parent.Find(path).GetComponent<Slider>(); }
    static Toggle Toggle(Transform parent, string path) { return parent.Find(path).GetComponent<Toggle>(); }
    static Dropdown Dropdown(Transform parent, string path) { return parent.Find(path).GetComponent<Dropdown>(); }

    static MenuControl Menu()
    {
        // First throws when no MenuControl is loaded; in a game scene the same type is the pause
        // menu, which is how the save and auto-save tests use it.
        return Object.FindObjectsOfType<MenuControl>().First();
    }

    // The menu's new-game screen, opened with its button; the slot's Start has run.
    static NewGameSetupControl OpenNewGame()
    {
        // Half a second lets the menu scene start up before its buttons are pressed.
        Harness.Start("Menu");
        Harness.Run(0.5f);
        MenuControl menu = Menu();
        Click(menu.transform, "Panel/BtnNewGame");
        Harness.Run(0.1f);
        return menu.newGameSetupControl;
    }

    // The card (a prefab row with its button) whose name is shown, in the setup's list at path.
    static Button Card(NewGameSetupControl setup, string path, string name)
    {
        // The Name text must match exactly; First throws when no card shows it.
        return setup.transform.Find(path).GetComponentsInChildren<Button>().First(b => b.transform.Find("Name").GetComponent<Text>().text == name);
    }

    static void NewGame(string charName)
    {
        NewGameSetupControl setup = OpenNewGame();
        // onEndEdit is invoked with the name, as when the player finishes typing.
        setup.transform.Find("NameInput").GetComponent<InputField>().onEndEdit.Invoke(charName);
        Click(setup.transform, "StartingShip/BtnChoose");
        // Cards are labelled with GetModelNameModified, so that is the name to look up for ship
        // model 1.
        Card(setup, "ShipsPanel/Content", ShipDB.GetModel(1).GetModelNameModified()).onClick.Invoke();
        Click(setup.transform, "BtnStart");
        // One second covers the scene load; the game scene is Scene_1.
        Harness.Run(1f);
        Assert.Equal("Scene_1", SceneManager.GetActiveScene().name);
    }

    // Options and key files are kept across starts: each test that changes them puts them back.
    static string PrefsFile { get { return Path.Combine(Application.dataPath, "PlayerPrefs.txt"); } }
    static string KeysFile { get { return Path.Combine(Application.dataPath, "defaultKeys.dat"); } }

    /// <summary>
    /// null marks a file that did not exist, so PutBack deletes whatever the test wrote in its
    /// place.
    /// </summary>
    static byte[] Keep(string path) { return File.Exists(path) ? File.ReadAllBytes(path) : null; }

    static void PutBack(string path, byte[] bytes)
    {
        if (bytes != null) File.WriteAllBytes(path, bytes);
        else if (File.Exists(path)) File.Delete(path);
    }

    // GameOptions loads once per run of the program: a new start (or a test putting the options file back) loads again.
    // Harness.Start does not destroy the last scene's objects through OnDestroy, so the name-label listeners of earlier
    // tests' bars are dropped as a new program start would have none.
    static void NewProgramStart()
    {
        // Private static fields are reached by name through reflection; if one is renamed,
        // GetField returns null and SetValue throws. Passing null as the target is how static
        // fields are set.
        typeof(GameOptions).GetField("loaded", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        // An empty delegate replaces all earlier subscribers at once.
        typeof(SetupControl).GetField("OnUpdateNameLabel", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, (System.Action)delegate { });
    }

    // ---------- J2 options ----------

    [Fact]
    public void OptionsApplyAndSaveEachSettingAndANewStartShowsThemAgain()
    {
        Directory.SetCurrentDirectory(Harness.RepoRoot());
        // Both files are kept before anything is written, and finally puts them back whatever
        // happens.
        byte[] prefs = Keep(PrefsFile), keys = Keep(KeysFile);
        try
        {
            // Clearing the loaded flag makes the menu read the options from the file on this
            // start.
            NewProgramStart();
            Harness.Start("Menu");
            Harness.Run(0.5f);
            MenuControl menu = Menu();
            Click(menu.transform, "Panel/BtnOptions");
            Harness.Run(0.1f);
            SetupControl setup = menu.setupControl;
            Transform gen = setup.transform.Find("GeneralPanel"), vid = setup.transform.Find("VideoPanel"), aud = setup.transform.Find("AudioPanel");
            Assert.True(setup.gameObject.activeSelf);
            Assert.False(menu.menuPanel.activeSelf);
            // The slider opens at the stored music volume, or 0.7 when none is stored.
            Assert.Equal(PlayerPrefs.GetFloat("musicVolume", 0.7f), aud.Find("MusicSlider").GetComponent<Slider>().value);

            // Each setting through its widget, as the player moves it.
            Slider(aud, "MusicSlider").value = 0.25f;
            // A value of 0.25 shows as a whole percent, 25%.
            Assert.Equal("Music volume: <b>25%</b>", aud.Find("MusicVolume").GetComponent<Text>().text);
            Slider(aud, "SFXSlider").value = 0.5f;
            Assert.Equal(0.5f, SoundSys.SFXvolume);
            Toggle(aud, "AlarmSounds").isOn = false;
            Toggle(aud, "SafeMusic").isOn = true;
            Toggle(vid, "ProjectileLights").isOn = false;
            Slider(gen, "UIAlphaSlider").value = 0.3f;
            Slider(gen, "UIScaleSlider").value = 1.2f;
            Assert.Equal("Interface scale: <b>120%</b>", gen.Find("UIScale").GetComponent<Text>().text);
            Slider(gen, "TooltipScaleSlider").value = 1.1f;
            Slider(gen, "TooltipDelaySlider").value = 8f;
            // Slider value 8 gives 0.4 seconds, which is 50 ms per step; the label checked after
            // the restart reads 400 ms.
            Assert.Equal(0.4f, Tooltip.delayTime);
            Slider(gen, "NameLabelScaleSlider").value = 0.8f;
            Dropdown(vid, "GraphicsDropdown").value = 2;
            // Dropdown index 2 becomes quality level 2 at once.
            Assert.Equal(2, QualitySettings.GetQualityLevel());
            Dropdown(vid, "FullscreenModeDropdown").value = 0;
            Toggle(vid, "Fullscreen").isOn = false;
            Assert.False(Screen.fullScreen);
            Dropdown(vid, "AntialiasingFXAADropdown").value = 3;
            // FXAA index 3 maps to the Quality preset on the post-processing profile.
            Assert.Equal(AntialiasingModel.FxaaPreset.Quality, setup.ppp.antialiasing.settings.fxaaSettings.preset);
            Toggle(vid, "Antialiasing").isOn = false;
            Assert.False(setup.ppp.antialiasing.enabled);
            // With antialiasing off, the FXAA dropdown is hidden.
            Assert.False(vid.Find("AntialiasingFXAADropdown").gameObject.activeSelf);
            Slider(vid, "BloomSlider").value = 0.5f;
            Assert.Equal(0.5f, setup.ppp.bloom.settings.bloom.intensity);
            Slider(vid, "TargetFPSSlider").value = 60f;
            // The target-FPS slider sets Application.targetFrameRate directly.
            Assert.Equal(60, Application.targetFrameRate);
            Toggle(vid, "VSyncMode").isOn = false;
            Toggle(gen, "RunInBackgroundMode").isOn = true;
            Toggle(gen, "FloatingNumbersMode").isOn = false;
            Toggle(gen, "UseGenericShipIcon").isOn = true;
            Toggle(gen, "AutoSaveMode").isOn = false;
            Slider(gen, "DroneGlowIntensitySlider").value = 3f;
            Toggle(gen, "FriendlyFireMode").isOn = true;
            Toggle(gen, "ColorblindMode").isOn = true;
            // The hostile colour row, then the picker's channels: blue.
            gen.Find("HostileColor").GetComponent<Button>().onClick.Invoke();
            Slider(gen, "ColorPicker/B").value = 1f;
            Assert.Equal(Color.blue, gen.Find("HostileColor/Color").GetComponent<Image>().color);
            // With colorblind mode on, tier 3 gets a grey-bracketed "T3" prefix.
            Assert.Equal("<color=#676767>[</color>T3<color=#676767>]</color> ", GameOptions.GetColorblindTier(3));
            Toggle(vid, "ScreenFade").isOn = false;
            Toggle(gen, "ShowHostile").isOn = false;
            // ShowShipName(2) turns false as soon as ShowHostile is cleared.
            Assert.False(GameOptions.ShowShipName(2));
            Toggle(gen, "ShowNeutral").isOn = false;
            Toggle(gen, "ShowAllied").isOn = false;
            // The auto-save time is taken from onEndEdit; after the restart the field must read
            // "7".
            gen.Find("AutoSaveMode/AutoSaveTime").GetComponent<InputField>().onEndEdit.Invoke("7");
            Dropdown(vid, "ResolutionDropdown").value = 0;
            // Choosing resolution 0 applies the first listed resolution's width.
            Assert.Equal(Screen.resolutions[0].width, Screen.width);
            // The language list offers English only.
            Assert.Equal(new[] { "English" }, Dropdown(gen, "Dropdown").options.Select(o => o.text).ToArray());

            // The controls page through its tab; a key for the first equipment of the key list, the launch and the dock key,
            // each asked for by name.
            Click(setup.transform, "Tabs/BtnControls");
            // The Controls tab shows its page and hides the general page.
            Assert.True(setup.transform.Find("ControlsPanel").gameObject.activeSelf);
            Assert.False(gen.gameObject.activeSelf);
            // The key prompt's title is read from the one EquipInputControl in the scene.
            Text prompt = Object.FindObjectOfType<EquipInputControl>().titleText;
            EquipmentKeySlot row = setup.transform.Find("ControlsPanel/EquipmentKeys/Panel/Content").GetChild(0).GetComponent<EquipmentKeySlot>();
            // The first equipment row of the key list is bound to F6 through the next key press.
            Click(row.transform, "KeyButton");
            Press(KeyCode.F6);
            Click(setup.transform, "ControlsPanel/LaunchShipButton");
            // Each key button names what it is asking for before it takes the press.
            Assert.Equal("Press the key for launching", prompt.text);
            Press(KeyCode.F7);
            Click(setup.transform, "ControlsPanel/DockShipButton");
            Assert.Equal("Press the key for docking", prompt.text);
            Press(KeyCode.F8);
            Assert.Equal("F6", row.transform.Find("KeyButton/Text").GetComponent<Text>().text);
            Assert.Equal("F8", setup.transform.Find("ControlsPanel/DockShipButton/Text").GetComponent<Text>().text);
            // Binding a key writes the key file at once.
            Assert.True(File.Exists(KeysFile), "defaultKeys.dat is written");

            Press(KeyCode.Escape);
            // Escape closes the options and brings the menu panel back.
            Assert.False(setup.gameObject.activeSelf);
            Assert.True(menu.menuPanel.activeSelf);

            // A new start of the program shows the same values.
            NewProgramStart();
            Harness.Start("Menu");
            Harness.Run(0.5f);
            // The old row object still holds its equipment, so its id is read to look up the
            // reloaded binding.
            Assert.Equal(KeyCode.F6, GameOptions.defaultKeys.GetKey(row.equipment.id));
            Assert.Equal(KeyCode.F7, GameOptions.defaultKeys.launchShip);
            Assert.Equal(KeyCode.F8, GameOptions.defaultKeys.dockShip);
            menu = Menu();
            // The options screen opened again without running frames; the widgets already show the
            // loaded values.
            Click(menu.transform, "Panel/BtnOptions");
            setup = menu.setupControl;
            gen = setup.transform.Find("GeneralPanel"); vid = setup.transform.Find("VideoPanel"); aud = setup.transform.Find("AudioPanel");
            Assert.Equal(0.25f, aud.Find("MusicSlider").GetComponent<Slider>().value);
            Assert.Equal(0.5f, aud.Find("SFXSlider").GetComponent<Slider>().value);
            Assert.False(Toggle(aud, "AlarmSounds").isOn);
            Assert.True(Toggle(aud, "SafeMusic").isOn);
            Assert.False(Toggle(vid, "ProjectileLights").isOn);
            Assert.Equal(0.3f, gen.Find("UIAlphaSlider").GetComponent<Slider>().value);
            Assert.Equal(1.2f, gen.Find("UIScaleSlider").GetComponent<Slider>().value);
            Assert.Equal(1.1f, gen.Find("TooltipScaleSlider").GetComponent<Slider>().value);
            Assert.Equal("Tooltip delay: <b>400 ms</b>", gen.Find("TooltipDelay").GetComponent<Text>().text);
            Assert.Equal(0.8f, gen.Find("NameLabelScaleSlider").GetComponent<Slider>().value);
            Assert.Equal(2, vid.Find("GraphicsDropdown").GetComponent<Dropdown>().value);
            Assert.Equal(0, vid.Find("FullscreenModeDropdown").GetComponent<Dropdown>().value);
            Assert.False(vid.Find("Fullscreen").GetComponent<Toggle>().isOn);
            Assert.False(vid.Find("Antialiasing").GetComponent<Toggle>().isOn);
            Assert.Equal(3, vid.Find("AntialiasingFXAADropdown").GetComponent<Dropdown>().value);
            Assert.Equal("Bloom: <b>50%</b>", vid.Find("Bloom").GetComponent<Text>().text);
            Assert.Equal(60f, vid.Find("TargetFPSSlider").GetComponent<Slider>().value);
            Assert.False(vid.Find("VSyncMode").GetComponent<Toggle>().isOn);
            Assert.False(vid.Find("ScreenFade").GetComponent<Toggle>().isOn);
            Assert.True(gen.Find("RunInBackgroundMode").GetComponent<Toggle>().isOn);
            Assert.False(gen.Find("FloatingNumbersMode").GetComponent<Toggle>().isOn);
            Assert.True(gen.Find("UseGenericShipIcon").GetComponent<Toggle>().isOn);
            Assert.False(gen.Find("AutoSaveMode").GetComponent<Toggle>().isOn);
            Assert.Equal("Drone glow intensity: <b>3</b>", gen.Find("DroneGlowIntensity").GetComponent<Text>().text);
            Assert.True(gen.Find("FriendlyFireMode").GetComponent<Toggle>().isOn);
            Assert.True(gen.Find("ColorblindMode").GetComponent<Toggle>().isOn);
            Assert.False(gen.Find("ShowHostile").GetComponent<Toggle>().isOn);
            Assert.False(gen.Find("ShowNeutral").GetComponent<Toggle>().isOn);
            Assert.False(gen.Find("ShowAllied").GetComponent<Toggle>().isOn);
            Assert.Equal("7", gen.Find("AutoSaveMode/AutoSaveTime").GetComponent<InputField>().text);
            Assert.Equal(Color.blue, GameOptions.hostileColor);
            // ShowFriendly was never changed, so it keeps its default of on.
            Assert.True(gen.Find("ShowFriendly").GetComponent<Toggle>().isOn);
            Assert.Equal("F7", setup.transform.Find("ControlsPanel/LaunchShipButton/Text").GetComponent<Text>().text);
        }
        finally
        {
            // The game is ended before the files are put back, and the flag is cleared last so the
            // next test loads the files that were put back.
            Harness.End();
            PutBack(PrefsFile, prefs);
            PutBack(KeysFile, keys);
            NewProgramStart();
        }
    }
    // In the game the auto-save time field, once selected, takes the keys typed: the map key stays in it until it is left.
    [Fact]
    public void KeysTypedInTheAutoSaveTimeFieldStayInTheField()
    {
        // Only the options file is kept, since this test can only change options.
        byte[] prefs = Keep(PrefsFile);
        try
        {
            Harness.NewGame();
            MenuControl pause = Menu();
            // In the game, Escape opens the pause menu, which has its own options screen.
            Press(KeyCode.Escape);
            Click(pause.transform, "Panel/BtnOptions");
            GameObject field = pause.setupControl.transform.Find("GeneralPanel/AutoSaveMode/AutoSaveTime").gameObject;
            KeyCode map = GameManager.instance.GetControlKey(GameManager.KEY_GALAXY_MAP);
            // Each select handler on the field is called with null event data, which selects it
            // without the event system.
            foreach (UnityEngine.EventSystems.ISelectHandler h in field.GetComponents<UnityEngine.EventSystems.ISelectHandler>()) h.OnSelect(null);
            Press(map);
            // While the field holds the selection, the galaxy map key does not open the map.
            Assert.False(GalaxyMap.instance.IsOpen);
            foreach (UnityEngine.EventSystems.IDeselectHandler h in field.GetComponents<UnityEngine.EventSystems.IDeselectHandler>()) h.OnDeselect(null);
            Press(map);
            // Once the field is deselected, the same key opens the map.
            Assert.True(GalaxyMap.instance.IsOpen);
        }
        finally
        {
            Harness.End();
            PutBack(PrefsFile, prefs);
            NewProgramStart();
        }
    }

    // ---------- J3 language ----------

    [Fact]
    public void LanguageFilesGiveTheLinesAndTheLanguageChoiceRefreshesLabelsAndCatalogues()
    {
        Directory.SetCurrentDirectory(Harness.RepoRoot());
        byte[] prefs = Keep(PrefsFile);
        try
        {
            Harness.Start("Menu");
            Harness.Run(0.5f);
            // Lang.Get takes a section and a line number; the arguments that follow fill the
            // line's placeholders in order.
            Assert.Equal("Music volume", Lang.Get(0, 9));
            Assert.Equal("Deliver to Tau. Time left: 5", Lang.Get(0, 388, "Tau", 5));
            Assert.Equal("10% chance to find ore in wrecks, 2 per gear charge.", Lang.Get(5, 430, "10%", "2", "ore"));
            // A missing line or section returns an error string naming it instead of throwing.
            Assert.Equal("LANG. ERROR on [0] 5000", Lang.Get(0, 5000));
            Assert.Equal("LANG. ERROR: no section 40", Lang.Get(40, 0));
            Assert.StartsWith("The galaxy is split", Lang.GetLore(0));
            Assert.Equal("LORE. ERROR on 500", Lang.GetLore(500));
            // <key=N> becomes the bound key's name with "Alpha" stripped, so a digit key shows as
            // the bare digit; here 9 is the launch key and 0 is W.
            Assert.Equal("Press " + GameOptions.defaultKeys.launchShip.ToString().Replace("Alpha", "") + " to launch, W to fly.",
                Lang.ReplaceInputKeys("Press <key=9> to launch, <key=0> to fly."));

            // The options' language choice reads the files again and renames labels and catalogues.
            MenuControl menu = Menu();
            Click(menu.transform, "Panel/BtnOptions");
            Text caption = menu.setupControl.transform.Find("VideoPanel/Fullscreen/Label").GetComponent<Text>();
            Assert.Equal("Fullscreen", caption.text);
            // The label and the equipment name are blanked, so only a reload of the files can fill
            // them again.
            caption.text = "";
            Equipment equipment = EquipmentDB.GetEquipment(3);
            string equipmentName = equipment.equipName;
            equipment.equipName = "";
            // The only language whose files ship is English: its choice in the dropdown.
            Dropdown(menu.setupControl.transform, "GeneralPanel/Dropdown").onValueChanged.Invoke(0);
            Assert.Equal("Fullscreen", caption.text);
            Assert.Equal(equipmentName, equipment.equipName);
            // The chosen language is stored in the prefs.
            Assert.Equal(0, PlayerPrefs.GetInt("currentLanguage", -1));

            // Tutorial texts, with their markup and key names, in the game.
            NewGame("Reader");
            Assert.Equal("Enemy Drones", Tutorial.GetTitle(34));
            // The tutorial text keeps its colour markup, and the boost key is filled in by name.
            Assert.Equal("An enemy launched <b>" + ColorSys.tutorial1 + "attack drones</color></b> at you.\nShoot them down, or press LeftShift to boost away.</color>",
                Tutorial.GetText(34, ""));
        }
        finally
        {
            Harness.End();
            PutBack(PrefsFile, prefs);
        }
    }

    // ---------- J4 new game ----------

    [Fact]
    public void NewGameBuildsTheCharacterShipCrewAndGalaxyFromTheSetupChoices()
    {
        Directory.SetCurrentDirectory(Harness.RepoRoot());
        byte[] prefs = Keep(PrefsFile);
        try
        {
            // Unlocked in earlier games: a karma and a second capacity perk; every other perk that does not start unlocked is locked.
            Harness.Start("Menu");
            Harness.Run(0.5f);
            // Every perk's unlock flag is set, on for 305 and 309 and off for the rest, so the
            // perk list below is known.
            foreach (Perk perk in Resources.LoadAll<Perk>("Perks")) PlayerPrefs.SetInt("PerkUnlocked_" + perk.id, perk.id == 305 || perk.id == 309 ? 1 : 0);
            MenuControl menu = Menu();
            Click(menu.transform, "Panel/BtnNewGame");
            Harness.Run(0.1f);
            NewGameSetupControl setup = menu.newGameSetupControl;
            Transform slot = setup.transform.Find("StartingShip");
            InputField nameInput = setup.transform.Find("NameInput").GetComponent<InputField>();

            // A blank name is refused: the menu stays.
            nameInput.onEndEdit.Invoke("   ");
            Click(slot, "BtnRandom");
            Click(setup.transform, "BtnStart");
            Harness.Run(0.2f);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
            Assert.True(setup.gameObject.activeSelf);

            // Ship slot: a ship card costs its rarity and takes the place of the random mark, removing it gives the point back.
            Click(slot, "BtnChoose");
            Card(setup, "ShipsPanel/Content", ShipDB.GetModel(1).GetModelNameModified()).onClick.Invoke();
            Assert.Equal(1, setup.newGameSetup.shipID);
            // Choosing ship 1 costs one point from the starting points, and removing it gives the
            // point back.
            Assert.Equal(setup.startingPoints - 1, setup.PointsLeft());
            // Of the slot's four marks, only the Remove button is shown while a ship is chosen.
            Assert.Equal(new[] { "BtnRemove" }, new[] { "EmptyPerk", "RandomMode", "BtnRandom", "BtnRemove" }.Where(n => slot.Find(n).gameObject.activeSelf).ToArray());
            Click(slot, "BtnRemove");
            Assert.Equal(0, setup.newGameSetup.shipID);
            Assert.Equal(setup.startingPoints, setup.PointsLeft());

            // A card per unlocked perk of the kinds a new game grants (no background perk); a second capacity perk is refused.
            Assert.Equal(new[] { 1, 2, 3, 4, 305, 309 }.Select(PerkDB.GetName).ToArray(),
                setup.transform.Find("Perks/Content").GetComponentsInChildren<PerkControl>().Select(c => c.transform.Find("Name").GetComponent<Text>().text).ToArray());
            // 309 is picked last and refused because a capacity perk is already chosen, which
            // leaves three picks.
            foreach (int perk in new[] { 305, 3, 1, 309 }) Card(setup, "Perks/Content", PerkDB.GetName(perk)).onClick.Invoke();
            Assert.Equal(new[] { 305, 3, 1 }, setup.newGameSetup.startingPerks.Select(p => p.id).ToArray());

            // The surrounding spaces are trimmed; the character is named "Ripley".
            nameInput.onEndEdit.Invoke(" Ripley ");
            Click(slot, "BtnChoose");
            Card(setup, "ShipsPanel/Content", ShipDB.GetModel(1).GetModelNameModified()).onClick.Invoke();
            Assert.Equal(new[] { "Standard", "Arena", "Relaxed" }, Dropdown(setup.transform, "GameModeDropdown").options.Select(o => o.text).ToArray());
            Assert.Equal(new[] { "Cadet", "Normal", "Hard" }, Dropdown(setup.transform, "DifficultyDropdown").options.Select(o => o.text).ToArray());
            Assert.Equal(new[] { "Open", "Small", "Medium", "Large" }, Dropdown(setup.transform, "GalaxySizeDropdown").options.Select(o => o.text).ToArray());
            Dropdown(setup.transform, "GameModeDropdown").value = 2;
            Dropdown(setup.transform, "DifficultyDropdown").value = 2;
            // Galaxy size index 1 leads to the fixed galaxy of size 4 checked below.
            Dropdown(setup.transform, "GalaxySizeDropdown").value = 1;
            // These are set to 1 so the checks at the end show that a new game puts them back to
            // 0.
            PlayerPrefs.SetInt("BoostToggle", 1);
            PlayerPrefs.SetInt("SteerMode", 1);
            Click(setup.transform, "BtnStart");
            Harness.Run(1f);
            Assert.Equal("Scene_1", SceneManager.GetActiveScene().name);

            GameDataInfo data = GameData.data;
            Assert.Equal("Ripley", data.character.name);
            Assert.Same(data.character, PChar.Char);
            Assert.Equal(2, data.gameMode);
            Assert.Equal(1, data.difficulty);
            // Capacity first, then experience and feat, then karma; the karma perk sets the pirates to rank 1.
            Assert.Equal(new[] { 1, 3, 305 }, data.character.perks.Select(p => p.perkID).ToArray());
            Assert.Equal(1, PChar.GetRepRank((int)TFaction.Pirates));
            // The relaxed mode's 5000 credits on top of the starting 1000.
            Assert.Equal(6000f, PlayerControl.inst.GetComponent<CargoSystem>().credits);

            SpaceShipData ship = data.spaceShipData;
            Assert.Equal(1, ship.shipModelID);
            Assert.Equal(new[] { KeyCode.Mouse0, KeyCode.Mouse1 }, ship.weapons.Select(w => w.key).ToArray());
            Assert.Equal(new[] { 0, 7 }, ship.weapons.Select(w => w.weaponIndex).ToArray());
            foreach (int equipment in new[] { 3, 12, 11, 65, 20 })
                Assert.Contains(ship.equipments, e => e.equipmentID == equipment);
            foreach (CrewSeat seat in ship.GetShipModelData().crewSpace)
                Assert.True(ship.members.Count(m => m.position == seat.position) >= seat.minRequired, "seat " + seat.position + " is manned");
            // Each ship member points at an entry of the game's crew list.
            Assert.All(ship.members, m => Assert.Contains(data.crew, c => c.id == m.crewMemberID));

            // A fixed galaxy of radius 4 quadrants around the start sector, with the factions' home sectors.
            Assert.True(data.fixedSize);
            Assert.Equal(4, data.galaxy.size);
            Assert.NotEmpty(data.quadrants);
            // Every quadrant lies within distance 4 of the origin.
            Assert.All(data.quadrants, q => Assert.True(Vector2.Distance(new Vector2(q.x, q.y), Vector2.zero) <= 4f, "quadrant " + q.x + "," + q.y));
            Assert.True(data.sectors.Count > data.quadrants.Count, "the quadrants hold sectors");
            Assert.Equal(0, data.currentSectorIndex);
            Assert.Equal(GameData.startSectorX, data.sectors[0].x);
            Assert.Equal(GameData.startSectorY, data.sectors[0].y);
            Assert.NotEmpty(data.factionsData);
            foreach (FactionData faction in data.factionsData.Where(f => f.mainSector != null))
                Assert.Contains(data.sectors, s => s.x == faction.mainSector.x && s.y == faction.mainSector.y && s.factionControl > 0);
            TSector start = data.GetCurrentSector();
            Assert.NotEmpty(start.stationIDs);
            foreach (int id in start.stationIDs)
            {
                Station station = StationSystem.GetStation(id, false);
                Assert.Equal(0, station.sectorIndex);
                // Every start-sector station belongs to sector 0 and has a faction index inside
                // TFaction's range.
                Assert.InRange(station.factionIndex, 0, System.Enum.GetValues(typeof(TFaction)).Length - 1);
            }

            Assert.Equal(0, PlayerPrefs.GetInt("BoostToggle"));
            Assert.Equal(0, PlayerPrefs.GetInt("SteerMode"));
            Assert.Equal(0, PlayerPrefs.GetInt("AimMode"));
        }
        finally
        {
            Harness.End();
            PutBack(PrefsFile, prefs);
        }
    }
    // ---------- J5 save and load ----------

    // The load panel's row of the slot: one row per used slot, in slot order.
    static Text SlotRow(MenuControl menu, int slot)
    {
        // Counts the used slots before this one; for example, slot 3 with slot 1 used and slot 2
        // empty gives row 1, and slot 1 always gives row 0. This relies on each row holding
        // exactly one Text.
        int row = Enumerable.Range(1, slot - 1).Count(GameData.ExistsAnySaveFile);
        return menu.loadSlotsContent.GetComponentsInChildren<Text>()[row];
    }

    [Fact]
    public void SavingInGameListsTheSlotInTheMenuAndLoadingItRestoresTheGame()
    {
        Directory.SetCurrentDirectory(Harness.RepoRoot());
        // The backup files are kept too, since saving twice below overwrites them.
        byte[] prefs = Keep(PrefsFile), backup = Keep(GameData.lastSaveGameBackupPath), infoBackup = Keep(GameData.lastSaveGameInfoBackupPath);
        // -1 tells finally that no game slot was made, so no save files are deleted.
        int slot = -1;
        try
        {
            NewGame("Saver");
            slot = GameData.gameFileIndex;
            MenuControl pause = Menu();

            // Tutorials off; auto-save on, every minute; from the pause menu's options.
            Press(KeyCode.Escape);
            Click(pause.transform, "Panel/BtnOptions");
            Toggle(pause.setupControl.transform, "GeneralPanel/TutorialMode").isOn = false;
            // The tutorial toggle writes through to the character at once.
            Assert.False(PChar.Char.showTutorial);
            Toggle(pause.setupControl.transform, "GeneralPanel/AutoSaveMode").isOn = true;
            pause.setupControl.transform.Find("GeneralPanel/AutoSaveMode/AutoSaveTime").GetComponent<InputField>().onEndEdit.Invoke("1");
            Press(KeyCode.Escape);
            // The first Escape closes the options and the second closes the pause menu.
            Press(KeyCode.Escape);
            Assert.False(pause.menuPanel.activeSelf);
            // 61 seconds is just past the one-minute auto-save interval.
            Harness.Run(61f);
            // Save type 1 points fullSaveGamePath at the auto-save file; type 0 turns it back to
            // the manual save.
            GameData.SetSaveType(1);
            Assert.True(File.Exists(GameData.fullSaveGamePath), "the auto-save file is written");
            GameData.SetSaveType(0);

            // Damaged, richer and elsewhere; saved from the pause menu.
            SpaceShip ship = PlayerControl.inst.GetSpaceShip;
            // Half the base HP, rounded, so the restored value compares exactly.
            ship.currHP = Mathf.Round(ship.baseHP * 0.5f);
            ship.GetComponent<CargoSystem>().credits = 4321f;
            ship.transform.position = new Vector3(120f, 0f, -80f);
            float hp = ship.currHP;
            int sectors = GameData.data.sectors.Count, sectorIndex = GameData.data.currentSectorIndex;
            Press(KeyCode.Escape);
            Click(pause.transform, "Panel/BtnSave");
            Assert.True(File.Exists(GameData.fullSaveGamePath));
            Assert.True(File.Exists(GameData.fullSaveInfoPath));
            // The slot is padded to two digits, so slot 3 gives "SaveGameData_03_Info.dat".
            Assert.EndsWith("SaveGameData_" + slot.ToString("00") + "_Info.dat", GameData.fullSaveInfoPath);
            // No temporary file is left once the save is done.
            Assert.False(File.Exists(GameData.tempSaveGamePath));
            Assert.False(File.Exists(GameData.tempInfoGamePath));
            // Saving again replaces the file and keeps the last one as the backup.
            File.Delete(GameData.lastSaveGameBackupPath);
            Click(pause.transform, "Panel/BtnSave");
            Assert.True(File.Exists(GameData.lastSaveGameBackupPath));
            Assert.False(File.Exists(GameData.tempSaveGamePath));

            // The menu lists the slot and loads it.
            Click(pause.transform, "Panel/BtnExit");
            Harness.Run(0.5f);
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
            MenuControl menu = Menu();
            Click(menu.transform, "Panel/BtnLoadGame");
            Text row = SlotRow(menu, slot);
            // The row begins with the bold character name, the credits, and the Standard mode
            // given by NewGame.
            Assert.StartsWith("<b>Saver</b> [1]  4321 cr  Standard  0:01  ", row.text);
            row.GetComponentInParent<Button>().onClick.Invoke();
            Harness.Run(1f);
            Assert.Equal("Scene_1", SceneManager.GetActiveScene().name);
            ship = PlayerControl.inst.GetSpaceShip;
            Assert.Equal("Saver", PChar.Char.name);
            Assert.Equal(4321f, ship.GetComponent<CargoSystem>().credits);
            // Precision 0 compares the position to whole units.
            Assert.Equal(120f, ship.transform.position.x, 0);
            Assert.Equal(-80f, ship.transform.position.z, 0);
            Assert.Equal(hp, ship.currHP);
            Assert.Equal(sectors, GameData.data.sectors.Count);
            Assert.Equal(sectorIndex, GameData.data.currentSectorIndex);

            // A broken info file gives the error entry; the game still loads from the slot.
            File.WriteAllText(GameData.fullSaveInfoPath, "not an info file");
            Press(KeyCode.Escape);
            Click(Menu().transform, "Panel/BtnExit");
            Harness.Run(0.5f);
            menu = Menu();
            Click(menu.transform, "Panel/BtnLoadGame");
            row = SlotRow(menu, slot);
            // The row falls back to the error entry with [-1] in place of its usual bracketed
            // value.
            Assert.StartsWith("<b>ERROR ON INFO FILE.</b> [-1]", row.text);
            row.GetComponentInParent<Button>().onClick.Invoke();
            Harness.Run(1f);
            Assert.Equal("Saver", PChar.Char.name);
            File.Delete(GameData.fullSaveInfoPath);
            // With the info file gone, GetSaveGameInfo also returns the error entry.
            Assert.Equal("ERROR ON INFO FILE.", GameManager.instance.GetComponent<GameData>().GetSaveGameInfo().charName);
        }
        finally
        {
            Harness.End();
            PutBack(PrefsFile, prefs);
            PutBack(GameData.lastSaveGameBackupPath, backup);
            PutBack(GameData.lastSaveGameInfoBackupPath, infoBackup);
            NewProgramStart();
            // Every file whose name starts with this slot's prefix is deleted, so the save does
            // not appear in later tests.
            if (slot > 0)
                foreach (string f in Directory.GetFiles(Path.GetDirectoryName(GameData.fullSaveGamePath), "SaveGameData_" + slot.ToString("00") + "*"))
                    File.Delete(f);
        }
    }
}
