/*
 * Drives an options screen. On Awake it finds its child panels, loads stored settings from
 * PlayerPrefs, applies them to audio, quality, post-processing, screen and UI, builds the
 * equipment key slots, and then hides itself. UI callbacks call the public setters. Each setter
 * applies its value at once, some also write PlayerPrefs straight away, and most then call
 * ShowData to redraw labels and controls from the current state. Volumes, UI scales and tooltip
 * values live in static fields and reach PlayerPrefs only through SaveConfig when Close runs. Open
 * and Close show and hide the screen, and menuControl.menuMode decides whether in-game objects
 * such as the player ship and player UI are touched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

public class SetupControl : MonoBehaviour
{
    /// <summary>
    /// Starts as an empty delegate, so raising it with no subscribers does not throw. It is raised
    /// whenever a setting that affects ship name labels changes.
    /// </summary>
    public static event Action OnUpdateNameLabel = delegate { };

	/// <summary>
	/// Set in Awake. If a second instance wakes, a message is logged and the newest instance
	/// replaces the reference.
	/// </summary>
	public static SetupControl inst;

    /// <summary>
    /// The volumes and UI and tooltip values are static, so they can be read without an instance.
    /// LoadConfig fills them from PlayerPrefs and SaveConfig stores them.
    /// </summary>
    public static float musicVolume;
    public static float sfxVolume;
	public static float uiTransparency;
    public static float uiScale = 1.0f;
	public static float tooltipScale = 1.0f;
	/// <summary>
	/// Tooltip delay in seconds. Its slider works in twentieths of a second (see SetTooltipDelay).
	/// </summary>
	public static float tooltipDelay = 0.2f;
    public static float nameLabelScale = 1f;
	/// <summary>
	/// Post-processing profile. Its bloom and antialiasing settings are read in Awake, edited in
	/// the fields below and assigned back whole after each change.
	/// </summary>
	public PostProcessingProfile ppp;

	/// <summary>
	/// Prefab instantiated once per equipment entry by LoadEquipmentDefaultKeys.
	/// </summary>
	public GameObject equipmentKeySlot;

    GameObject menuPanel;
    MenuControl menuControl;
    SpaceShip playerSS;
    Dropdown langDropdown;
    Dropdown resDropdown;
    PlayerUIControl puc;

	/// <summary>
	/// Settings values edited by the setters and LoadConfig. A change reaches ppp only when the
	/// value is assigned back to ppp.bloom.settings or ppp.antialiasing.settings.
	/// </summary>
	BloomModel.Settings bloomSettings;
	AntialiasingModel.Settings antialiasingSettings;

	Transform generalPanel, videoPanel, audioPanel, controlsPanel, equipmentKeyItemPanel;

    /// <summary>
    /// Screen resolutions with duplicate width/height pairs removed, in the order
    /// Screen.resolutions gives them. Indices match the resolution dropdown options.
    /// </summary>
    List<Resolution> resolutions;

    /// <summary>
    /// False until Start has filled the resolution dropdown. SetResolution and SetGraphicsQuality
    /// return early while it is false.
    /// </summary>
    bool ready;

    CameraControl cameraControl;

    /// <summary>
    /// Chooses which relation or drone color the next SetRelationColor call changes, from 0 to 5.
    /// </summary>
    int colorTypeIndex;

    /// <summary>
    /// Chooses which of the four panels Open shows: 0 general, 1 video, 2 audio, 3 controls.
    /// </summary>
    int currentPanel;

    void Awake()
    {
		if (inst != null)
		{
			Debug.Log("ERROR? Multiple SetupControl");
		}

		inst = this;

        // The menu panel and MenuControl come from the parent, so this object must sit under a
        // transform that has a "Panel" child and a MenuControl component.
        menuPanel = transform.parent.Find("Panel").gameObject;
        menuControl = transform.parent.GetComponent<MenuControl>();
        generalPanel = transform.Find("GeneralPanel");
        videoPanel = transform.Find("VideoPanel");
        audioPanel = transform.Find("AudioPanel");
        controlsPanel = transform.Find("ControlsPanel");

		equipmentKeyItemPanel  = controlsPanel.Find("EquipmentKeys").Find("Panel").Find("Content");

        langDropdown = generalPanel.Find("Dropdown").GetComponent<Dropdown>();

        // Read before LoadConfig, which changes these fields and writes them back to the profile.
        antialiasingSettings = ppp.antialiasing.settings;
        bloomSettings = ppp.bloom.settings;

        // The player ship and player UI are looked up only in menu mode 2. In other modes playerSS
        // and puc stay null, and the setters that use them check first.
        if (menuControl.menuMode == 2)
        {
            playerSS = GameObject.FindGameObjectWithTag("Player").GetComponent<SpaceShip>();
            puc = GameObject.FindGameObjectWithTag("PlayerUI").GetComponent<PlayerUIControl>();
        }

        resDropdown = videoPanel.Find("ResolutionDropdown").GetComponent<Dropdown>();

        videoPanel.Find("FullscreenModeDropdown").GetComponent<Dropdown>().options[0].text = Lang.Get(0, 455);
        videoPanel.Find("FullscreenModeDropdown").GetComponent<Dropdown>().options[1].text = Lang.Get(0, 456);

        cameraControl = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<CameraControl>();

        // LoadConfig runs before the object hides itself, so stored settings are applied at scene
        // start even if the screen is never opened.
        LoadConfig();

		LoadEquipmentDefaultKeys();

        // Because the object is inactive here, Unity runs Start only when Open first activates it.
        gameObject.SetActive(false);
    }

	void LoadEquipmentDefaultKeys()
	{
		List<Equipment> equipmentList = EquipmentDB.GetList(true);
		GameObject newSlot;
		// One slot per equipment entry; each slot configures itself from its entry.
		for (int i=0; i < equipmentList.Count; i++)
		{
			newSlot = Instantiate(equipmentKeySlot, equipmentKeyItemPanel);
			newSlot.GetComponent<EquipmentKeySlot>().Setup(equipmentList[i]);
		}
		// The content height is 25 units per slot and the width is kept, e.g. 12 entries give a
		// height of 300.
		Vector2 newSize = new Vector2(equipmentKeyItemPanel.GetComponent<RectTransform>().sizeDelta.x, equipmentList.Count*25);
		equipmentKeyItemPanel.GetComponent<RectTransform>().sizeDelta = newSize;
	}

    // Start is called before the first frame update
    void Start()
    {
        Resolution[] allResolutions = Screen.resolutions;

        resolutions = new List<Resolution>();

        bool newRes = true;

        // Keeps the first entry for each width/height pair and drops later ones, so modes that
        // differ only in refresh rate collapse into one option, e.g. 1920x1080 at 60 Hz and at 144
        // Hz.
        for (int a = 0; a < allResolutions.Length; a++)
        {
            newRes = true;
            
            for (int b = 0; b < resolutions.Count; b++)
            {
                if (allResolutions[a].width == resolutions[b].width)
                {
                    if (allResolutions[a].height == resolutions[b].height)
                    {
                        newRes = false;
                    }
                }
            }

            if (newRes)
            {
                resolutions.Add(allResolutions[a]);
            }
        }

        // and add the resolutions in a new nicer list:
        int crIndex = 0;
        // crIndex stays 0, the first option, if the current screen resolution is not in the list.
        List<string> resOptions = new List<string>();
        resDropdown.ClearOptions();
        for (int i = 0; i < resolutions.Count; i++)
        {
            string option = resolutions[i].width + " x " + resolutions[i].height;
            resOptions.Add(option);

            if (resolutions[i].width == Screen.currentResolution.width)
            {
                if (resolutions[i].height == Screen.currentResolution.height)
                {
                    crIndex = i;
                }
            }
        }

        // The dropdown value is assigned before ready becomes true, so this assignment cannot
        // reach Screen.SetResolution through SetResolution's guard.
        resDropdown.AddOptions(resOptions);
        resDropdown.value = crIndex;
        resDropdown.RefreshShownValue();

        ready = true;
    }

    /// <summary>
    /// An event can only be invoked from inside its declaring class, so this lets other code raise
    /// it.
    /// </summary>
    public static void UpdateNameLabels()
    {
        OnUpdateNameLabel();
    }

    // ----- Audio -----

    public void SetMusicVolume(float volume)
    {
		// Applied immediately; it is saved only when Close calls SaveConfig.
		musicVolume = volume;
		Music.ChangeVolume(volume);
		ShowData();
    }

    public void SetSFXVolume(float volume)
    {
		sfxVolume = volume;
        SoundSys.SetSFXVolume(volume);
        // playerSS is null outside menu mode 2, so only in-game ship sounds are adjusted.
        if (playerSS != null)
        {
            playerSS.AdjustSounds();
        }
		ShowData();
    }

    public void SetAlarmSounds(bool mode)
    {
        GameOptions.SetAlarmSound(mode);
        ShowData();
    }

    public void SetSafeMusic(bool mode)
    {
        GameOptions.SetSafeMusic(mode);
        ShowData();
    }

    // ----- General -----

    public void SetUIAlpha(float transparency)
    {
		// The transparency is passed to the player UI and the fleet view only when each exists.
		uiTransparency = transparency;
		if (puc)
		{
			puc.SetUIAlpha(uiTransparency);
		}
		if (FleetControl.instance)
		{
			FleetControl.instance.SetBGTransparency(transparency);
		}

		ShowData();
    }

    public void SetUIScale(float scale)
    {
		// Values outside 0.5–1.2 are clamped, e.g. 1.5 becomes 1.2. Both UIs receive the clamped
		// value, and ShowData shows it.
		uiScale = Mathf.Clamp(scale, 0.5f, 1.2f);

        if (puc)
		{
			puc.SetUIScale(uiScale);
		}
		if (FleetControl.instance)
		{
			FleetControl.instance.SetUIScale(uiScale);
		}

        ShowData();
    }

	public void SetTooltipScale(float scale)
	{
		tooltipScale = scale;
		// The tooltip always draws at 95% of the chosen scale, e.g. 1.0 gives 0.95 on each axis.
		// LoadConfig uses the same factor.
		Tooltip.scale = Vector3.one * scale * 0.95f;

		ShowData();
	}

	public void SetTooltipDelay(float delay)
	{
		// The slider value is in twentieths of a second. A value of 4 becomes 0.2 s, which
		// ShowData prints as "200 ms" and multiplies back to 4 for the slider.
		tooltipDelay = delay/20.0f;
		Tooltip.delayTime = tooltipDelay;

		ShowData();
	}

    public void SetNameLabelScale(float scale)
    {
        // Clamped to 0.5–1.5. The event is raised after the field changes, so subscribers read the
        // new scale.
        nameLabelScale = Mathf.Clamp(scale, 0.5f, 1.5f);

        ShowData();
        OnUpdateNameLabel();
    }

    // ----- Video -----

    public void SetResolution(int resolutionIndex)
    {
        // Ignores calls made before Start has built the resolutions list, whose indices
        // resolutionIndex must match.
        if (!ready)
        {
            return;
        }

        Resolution resolution = resolutions[resolutionIndex];
        // Keeps the current fullscreen state and changes only the size.
        Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
        PlayClickSound();

        // Unity applies screen changes at the end of the frame, so the background adjustment runs
        // 0.1 s later. Invoke calls it by name, so the string must match the method below.
        Invoke("CallAdjustBackgroundToResolution", 0.1f);
    }

    void CallAdjustBackgroundToResolution()
    {
        cameraControl.AdjustBackgroundToResolution();
    }

    public void SetGraphicsQuality(int index)
    {
        if (!ready)
        {
            return;
        }

        QualitySettings.SetQualityLevel(index);
        // Stored under "VideoQuality", which LoadConfig reads back with a default of 4.
        PlayerPrefs.SetInt("VideoQuality", index);
        PlayClickSound();
    }

    public void SetFullscreen(bool isFullscreen)
    {
        PlayerPrefs.SetInt("fullscreen", isFullscreen? 1 : 0);
        PlayClickSound();

        // When turning fullscreen on, the stored mode is applied before fullScreen is set, so the
        // switch goes into that mode.
        if (isFullscreen)
		{
            Screen.fullScreenMode = (FullScreenMode)PlayerPrefs.GetInt("fullscreenMode");
        }

        Screen.fullScreen = isFullscreen;

        Invoke("CallAdjustBackgroundToResolution", 0.1f);
    }

    public void SetFullscreenMode(int mode)
    {
        // Stored even while windowed but applied only in fullscreen. SetFullscreen and LoadConfig
        // apply the stored mode later.
        PlayerPrefs.SetInt("fullscreenMode", mode);

        if (Screen.fullScreen)
        {
            Screen.fullScreenMode = (FullScreenMode)mode;
        }

        PlayClickSound();

        Invoke("CallAdjustBackgroundToResolution", 0.1f);
    }

	public void SetAntialiasing(bool antialiasing)
	{
        PlayerPrefs.SetInt("antialiasing", antialiasing ? 1 : 0);
		ppp.antialiasing.enabled = antialiasing;
		ShowData();
		PlayClickSound();
	}

	public void SetAntialiasingMethod(int method)
    {
        PlayerPrefs.SetInt("antialiasingMethod", method);
		// 0 selects FXAA; any other value selects TAA.
		antialiasingSettings.method = method == 0 ? AntialiasingModel.Method.Fxaa : AntialiasingModel.Method.Taa;
        ppp.antialiasing.settings = antialiasingSettings;
		ShowData();
		PlayClickSound();
	}

	public void SetAntialiasingFXAAPreset(int preset)
	{
        PlayerPrefs.SetInt("antialiasingFXAAPreset", preset);
		// The preset index is cast straight to the enum. LoadConfig clamps the stored value to
		// 0–4.
		antialiasingSettings.fxaaSettings.preset = (AntialiasingModel.FxaaPreset)preset;
		ppp.antialiasing.settings = antialiasingSettings;
		PlayClickSound();
	}

    public void SetProjectileLights(bool projectileLights)
    {
        GameManager.AdjustProjectileLights(projectileLights);
        PlayerPrefs.SetInt("projectileLights", projectileLights ? 1 : 0);
        PlayClickSound();
    }

	public void SetBloom(float newIntensity)
	{
		// Applied now and stored by SaveConfig as a whole percentage, e.g. 0.305 is saved as 30.
		bloomSettings.bloom.intensity = newIntensity;
		ppp.bloom.settings = bloomSettings;
		ShowData();
	}

	public void SetTargetFramerate(float newFramerate)
	{
		// The float is truncated toward zero, e.g. 59.9 becomes 59.
		Application.targetFrameRate = (int)newFramerate;
		ShowData();
	}

	// ----- General extras -----

	public void SetTutorialMode(bool mode)
	{
		PChar.Char.showTutorial = mode;
		PlayClickSound();
	}

    public void SetFloatingNumbersMode(bool mode)
    {
        GameOptions.SetFloatingNumbers(mode);
        PlayClickSound();
    }

    public void SetUseGenericShipIcon(bool mode)
    {
        GameOptions.SetUseGenericShipIcon(mode);
        PlayClickSound();

        // Minimap icons are rebuilt only while a game is running.
        if (GameManager.instance.inGame)
        {
            GameManager.instance.UpdateMinimapIcons(true);
            PlayerControl.inst.GetSpaceShip.UpdateMinimapSprite();
        }
    }

    public void SetRunInBackground(bool mode)
    {
        Application.runInBackground = mode;
        PlayClickSound();
		ShowData();
    }

    public void SetVSyncMode(bool mode)
    {
        // Not written to PlayerPrefs here; SaveConfig stores vSyncCount under "VSync".
        if (mode)
        {
            QualitySettings.vSyncCount = 1;
        }
        else
        {
            QualitySettings.vSyncCount = 0;
        }
    }

    public void SetAutoSaveMode(bool mode)
    {
        GameOptions.SetAutoSave(mode);
        PlayClickSound();

        // Turning autosave off in a game also deletes that game's autosave.
        if (!mode && menuControl.menuMode == 2)
        {
            menuControl.DeleteAutoSaveGame();
        }
    }

    public void SetAutoSaveTime(string str)
    {
        int time;
        // A string that does not parse leaves time at 0, e.g. "abc" or an empty field gives 0.
        int.TryParse(str, out time);

        GameOptions.SetAutoSaveTime(time);

        PlayClickSound();

        // For values below 1, ShowData redraws the field from GameOptions.AutoSaveTime(),
        // replacing what the player typed.
        if (time < 1)
        {
            ShowData();
        }

        // Leaving the field gives keyboard input back to the player controls (in the game; the main menu has none).
        if (menuControl.menuMode == 2) ExitInputLabel();
    }

    public void SetDroneGlowIntensity(float newIntensity)
    {
        GameOptions.SetDroneGlowIntensity(newIntensity);
        GameManager.instance.UpdateDroneEmissiveColors();
        ShowData();
    }

    public void SetRelationColorIndex(int index)
    {
        colorTypeIndex = index;
    }

    public void SetRelationColor(Color newColor)
    {
        // Applies the color to the slot chosen by the last SetRelationColorIndex call. An index
        // outside 0–5 changes no color, but drones, the panel and labels are still refreshed.
        switch (colorTypeIndex)
        {
            case 0:
                GameOptions.SetFriendlyColor(newColor);
                break;
            case 1:
                GameOptions.SetNeutralColor(newColor);
                break;
            case 2:
                GameOptions.SetHostileColor(newColor);
                break;
            case 3:
                GameOptions.SetAlliedColor(newColor);
                break;
            case 4:
                GameOptions.SetRepairDroneColor(newColor);
                break;
            case 5:
                GameOptions.SetAttackDroneColor(newColor);
                break;

        }

        // Drones, widgets and name labels are refreshed so the new color shows everywhere.
        GameManager.instance.UpdateDroneEmissiveColors();
        ShowData();
        OnUpdateNameLabel();
    }

    public void EnterInputLabel() // whenever the player is in an inputLabel, we must define the PlayerControl to blockKeyboard
    {
        PlayerControl.inst.blockKeyboard = true;
    }

    public void ExitInputLabel()
    {
        PlayerControl.inst.blockKeyboard = false;
    }

    public void SetFriendlyFireMode(bool mode)
    {
        GameOptions.SetFriendlyFire(mode);
        PlayClickSound();
    }

    public void SetColorblindMode(bool mode)
    {
        GameOptions.SetColorblind(mode);
        PlayClickSound();
    }

    public void SetScreenFade(bool mode)
    {
        GameOptions.SetScreenFade(mode);
        PlayClickSound();
    }

    public void SetShowFriendlyNames(bool mode)
    {
        GameOptions.SetShowFriendlyNames(mode);
        OnUpdateNameLabel();
    }

    public void SetShowNeutralNames(bool mode)
    {
        GameOptions.SetShowNeutralNames(mode);
        OnUpdateNameLabel();
    }

    public void SetShowHostileNames(bool mode)
    {
        GameOptions.SetShowHostileNames(mode);
        OnUpdateNameLabel();
    }

    public void SetShowAlliedNames(bool mode)
    {
        GameOptions.SetShowAlliedNames(mode);
        OnUpdateNameLabel();
    }

    // ----- Language -----
    public void SetLanguageTo(int languageID)
    {
        PlayClickSound();
        Lang.SetLanguageTo(languageID);
        ShowData();
    }

    public void PlayClickSound()
    {
        SoundSys.PlaySound(SoundID.Menu, false);
    }

    public void OpenControlMapper()
    {
        menuControl.OpenControlMapper();
    }

	public void RebindDefaultKey(int type)
	{
		// The two types open the same input panel with different text and a different second
		// argument. Any other type does nothing.
		if (type == 0)
		{
			EquipInputControl.inst.ShowInputPanel(Lang.Get(23, 138), 4);
		}

		if (type == 1)
		{
			EquipInputControl.inst.ShowInputPanel(Lang.Get(23, 139), 5);
		}
	}

	/// <summary>
	/// Remembered until the next Open, which shows the matching panel.
	/// </summary>
	public void SetCurrentPanel(int mode)
	{
		currentPanel = mode;
	}

    public void UpdateData()
    {
        ShowData();
    }

    /// <summary>
    /// Reads each setting from the statics, GameOptions, PlayerPrefs, QualitySettings and
    /// Application, and writes it into the widgets. Percent labels multiply by 100 and round, e.g.
    /// a music volume of 0.7 shows "70%".
    /// </summary>
    void ShowData()
    {
        // audio
        audioPanel.Find("MusicVolume").GetComponent<Text>().text = Lang.Get(0, 9) + ": <b>" + (musicVolume * 100.0f).ToString("0") + "%</b>";
        audioPanel.Find("MusicSlider").GetComponent<Slider>().value = musicVolume;
        audioPanel.Find("SFXVolume").GetComponent<Text>().text = Lang.Get(0, 10) + ": <b>" + (sfxVolume * 100.0f).ToString("0") + "%</b>";
        audioPanel.Find("SFXSlider").GetComponent<Slider>().value = sfxVolume;

        audioPanel.Find("AlarmSounds").GetComponent<Toggle>().isOn = GameOptions.GetAlarmSound();
        audioPanel.Find("SafeMusic").GetComponent<Toggle>().isOn = GameOptions.safeMusic;
		// video
        videoPanel.Find("GraphicsDropdown").GetComponent<Dropdown>().value = QualitySettings.GetQualityLevel();
        // These PlayerPrefs defaults match the ones LoadConfig uses, so a setting that was never
        // saved shows the value actually applied.
        videoPanel.Find("FullscreenModeDropdown").GetComponent<Dropdown>().value = PlayerPrefs.GetInt("fullscreenMode", 1);
        videoPanel.Find("Fullscreen").GetComponent<Toggle>().isOn = (PlayerPrefs.GetInt("fullscreen", 1) == 1);


		bool antialiasing = PlayerPrefs.GetInt("antialiasing", 1) > 0;
		videoPanel.Find("Antialiasing").GetComponent<Toggle>().isOn = antialiasing;
		videoPanel.Find("AntialiasingFXAADropdown").GetComponent<Dropdown>().value = PlayerPrefs.GetInt("antialiasingFXAAPreset", 2);
		// The FXAA preset dropdown is visible only while antialiasing is on.
		videoPanel.Find("AntialiasingFXAADropdown").gameObject.SetActive(antialiasing);

        videoPanel.Find("ProjectileLights").GetComponent<Toggle>().isOn = PlayerPrefs.GetInt("projectileLights", 1) == 1;
        videoPanel.Find("VSyncMode").GetComponent<Toggle>().isOn = QualitySettings.vSyncCount == 1;

		videoPanel.Find("Bloom").GetComponent<Text>().text = "Bloom: <b>" + (bloomSettings.bloom.intensity*100.0f).ToString("0") + "%</b>";
		videoPanel.Find("BloomSlider").GetComponent<Slider>().value = bloomSettings.bloom.intensity;

		videoPanel.Find("TargetFPS").GetComponent<Text>().text = Lang.Get(5, 258, "<b>" + Application.targetFrameRate + "</b>");
		videoPanel.Find("TargetFPSSlider").GetComponent<Slider>().value = Application.targetFrameRate;

        videoPanel.Find("ScreenFade").GetComponent<Toggle>().isOn = GameOptions.screenFade;

        // general
        generalPanel.Find("UIAlpha").GetComponent<Text>().text = Lang.Get(0, 274) + ": <b>" + (uiTransparency * 100.0f).ToString("0") + "%</b>";
		generalPanel.Find("UIAlphaSlider").GetComponent<Slider>().value = uiTransparency;

		generalPanel.Find("UIScale").GetComponent<Text>().text = Lang.Get(0, 412) + ": <b>" + (uiScale * 100.0f).ToString("0") + "%</b>";
		generalPanel.Find("UIScaleSlider").GetComponent<Slider>().value = uiScale;

		generalPanel.Find("TooltipScale").GetComponent<Text>().text = Lang.Get(0, 458) + ": <b>" + (tooltipScale * 100.0f).ToString("0") + "%</b>";
		generalPanel.Find("TooltipScaleSlider").GetComponent<Slider>().value = tooltipScale;

		generalPanel.Find("TooltipDelay").GetComponent<Text>().text = Lang.Get(0, 459) + ": <b>" + (tooltipDelay*1000.0f).ToString("0") + " ms</b>";
		generalPanel.Find("TooltipDelaySlider").GetComponent<Slider>().value = tooltipDelay*20.0f;

		generalPanel.Find("NameLabelScale").GetComponent<Text>().text = Lang.Get(0, 413) + ": <b>" + (nameLabelScale * 100.0f).ToString("0") + "%</b>";
		generalPanel.Find("NameLabelScaleSlider").GetComponent<Slider>().value = nameLabelScale;

        // The tutorial toggle is updated only in menu mode 2.
        if (menuControl.menuMode == 2)
		{
			generalPanel.Find("TutorialMode").GetComponent<Toggle>().isOn = PChar.Char.showTutorial;
		}

        generalPanel.Find("FloatingNumbersMode").GetComponent<Toggle>().isOn = GameOptions.GetFloatingNumbers();

        generalPanel.Find("UseGenericShipIcon").GetComponent<Toggle>().isOn = GameOptions.GetUseGenericShipIcon();

        generalPanel.Find("RunInBackgroundMode").GetComponent<Toggle>().isOn = Application.runInBackground;

        generalPanel.Find("AutoSaveMode").GetComponent<Toggle>().isOn = GameOptions.AutoSave();
        generalPanel.Find("AutoSaveMode").Find("AutoSaveTime").GetComponent<InputField>().text = GameOptions.AutoSaveTime().ToString("0");

        generalPanel.Find("FriendlyFireMode").GetComponent<Toggle>().isOn = GameOptions.friendlyFire == 1;

        generalPanel.Find("ShowFriendly").GetComponent<Toggle>().isOn = GameOptions.ShowShipName(0);
        generalPanel.Find("ShowNeutral").GetComponent<Toggle>().isOn = GameOptions.ShowShipName(1);
        generalPanel.Find("ShowHostile").GetComponent<Toggle>().isOn = GameOptions.ShowShipName(2);
        generalPanel.Find("ShowAllied").GetComponent<Toggle>().isOn = GameOptions.ShowShipName(3);

        generalPanel.Find("FriendlyColor").GetChild(0).GetComponent<Image>().color = GameOptions.friendlyColor;
        generalPanel.Find("NeutralColor").GetChild(0).GetComponent<Image>().color = GameOptions.neutralColor;
        generalPanel.Find("HostileColor").GetChild(0).GetComponent<Image>().color = GameOptions.hostileColor;
        generalPanel.Find("AlliedColor").GetChild(0).GetComponent<Image>().color = GameOptions.alliedColor;

        generalPanel.Find("RepairDroneColor").GetChild(0).GetComponent<Image>().color = GameOptions.repairDroneColor;
        generalPanel.Find("AttackDroneColor").GetChild(0).GetComponent<Image>().color = GameOptions.attackDroneColor;

        generalPanel.Find("DroneGlowIntensity").GetComponent<Text>().text = Lang.Get(0, 453) + ": <b>" + GameOptions.droneGlowIntensity.ToString("0") + "</b>";
        generalPanel.Find("DroneGlowIntensitySlider").GetComponent<Slider>().value = GameOptions.droneGlowIntensity;

        generalPanel.Find("ColorblindMode").GetComponent<Toggle>().isOn = GameOptions.colorblindMode;

        langDropdown.value = Lang.current;

		// controls
        controlsPanel.Find("LaunchShipButton").GetChild(0).GetComponent<Text>().text = PChar.ModifyKey(GameOptions.defaultKeys.launchShip);
        controlsPanel.Find("DockShipButton").GetChild(0).GetComponent<Text>().text = PChar.ModifyKey(GameOptions.defaultKeys.dockShip);

		// Each equipment slot created in Awake refreshes its own key text.
		for (int a=0; a < equipmentKeyItemPanel.childCount; a++)
		{
			equipmentKeyItemPanel.GetChild(a).GetComponent<EquipmentKeySlot>().ShowKey();
		}
    }

	// -----

	public void LoadConfig()
	{
		// audio
		musicVolume = PlayerPrefs.GetFloat("musicVolume", 0.7f);
		// Reads each stored setting with its default and applies it to the engine, the profile and
		// the static fields. Values that SaveConfig writes are read back here under the same keys.
		sfxVolume = PlayerPrefs.GetFloat("sfxVolume", 1.0f);
        Music.ChangeVolume(musicVolume);
		// video
		int videoQuality = PlayerPrefs.GetInt("VideoQuality", 4);
		// The quality level is changed only when it differs from the stored one, which defaults to
		// 4.
		if (QualitySettings.GetQualityLevel() != videoQuality)
        {
            QualitySettings.SetQualityLevel(videoQuality);
        }

		QualitySettings.vSyncCount = PlayerPrefs.GetInt("VSync", 1);

		// Stored as a whole percentage, so the default of 30 gives 0.3. The result is clamped to
		// 0.1–0.75 and the clamped percentage is written back, e.g. a stored 5 becomes 0.1 and is
		// saved as 10.
		bloomSettings.bloom.intensity = PlayerPrefs.GetInt("bloom", 30)/100.0f;
		if (bloomSettings.bloom.intensity < 0.1f)
		{
			bloomSettings.bloom.intensity = 0.1f;
            PlayerPrefs.SetInt("bloom", 10);
		}

		if (bloomSettings.bloom.intensity > 0.75f)
		{
			bloomSettings.bloom.intensity = 0.75f;
            PlayerPrefs.SetInt("bloom", 75);
		}
		// Only intensity is adjustable; threshold, knee, radius and anti-flicker are fixed each
		// time the config loads.
		bloomSettings.bloom.threshold = 0.7f;
		bloomSettings.bloom.softKnee = 0;
		bloomSettings.bloom.radius = 4.5f;
		bloomSettings.bloom.antiFlicker = true;
		ppp.bloom.settings = bloomSettings;

		int antialiasing = PlayerPrefs.GetInt("antialiasing", 1);
		ppp.antialiasing.enabled = antialiasing > 0;
        antialiasingSettings.method = AntialiasingModel.Method.Fxaa;
		int fxaaPreset = PlayerPrefs.GetInt("antialiasingFXAAPreset", 2);
        // Out-of-range stored presets are clamped, e.g. 7 becomes 4.
        fxaaPreset = Mathf.Clamp(fxaaPreset, 0, 4);
		antialiasingSettings.fxaaSettings.preset = (AntialiasingModel.FxaaPreset)fxaaPreset;
        ppp.antialiasing.settings = antialiasingSettings;

        GameManager.AdjustProjectileLights(PlayerPrefs.GetInt("projectileLights", 1) == 1);

        Application.targetFrameRate = PlayerPrefs.GetInt("targetFramerate", 120);

        Application.runInBackground = (PlayerPrefs.GetInt("RunInBackground", 0) == 1);

        bool fullscreen = PlayerPrefs.GetInt("fullscreen", 1) == 1;

        Screen.fullScreen = fullscreen;


        int fullscreenMode = PlayerPrefs.GetInt("fullscreenMode", 1);

        // The stored mode is applied only when fullscreen is on.
        if (fullscreen)
        {
            Screen.fullScreenMode = (FullScreenMode)fullscreenMode;
        }

        uiTransparency = PlayerPrefs.GetFloat("uiTransparency", 0.0f);
        uiScale = PlayerPrefs.GetFloat("uiScale", 1.0f);
		tooltipScale = PlayerPrefs.GetFloat("tooltipScale", 1.0f);
		Tooltip.scale = Vector3.one * tooltipScale * 0.95f;
		// Stored in seconds, so it needs no slider conversion here.
		tooltipDelay = PlayerPrefs.GetFloat("tooltipDelay", 0.0f);
		Tooltip.delayTime = tooltipDelay;
		nameLabelScale = PlayerPrefs.GetFloat("nameLabelScale", 1f);

        // The autosave interval is handed to GameManager in seconds.
        GameManager.timeBetweenAutoSave = GameOptions.AutoSaveTimeInSeconds();

        // In mode 2, the SFX volume and UI values go to the player ship and UI found in Awake.
        // Otherwise SFX is silenced until Open in mode 1 restores sfxVolume.
        if (menuControl.menuMode == 2)
        {
            SoundSys.SetSFXVolume(sfxVolume);
            playerSS.AdjustSounds();
            puc.SetUIAlpha(uiTransparency);
            puc.SetUIScale(uiScale);
        }
        else
        {
            SoundSys.SetSFXVolume(0f);
        }
		
	}

	/// <summary>
	/// Writes the values that the setters keep only in fields or engine state. Quality, fullscreen,
	/// antialiasing and projectile lights are written by their own setters. It is called only from
	/// Close.
	/// </summary>
	void SaveConfig()
	{
		PlayerPrefs.SetFloat("musicVolume", musicVolume);
		PlayerPrefs.SetFloat("sfxVolume", sfxVolume);
		PlayerPrefs.SetInt("VSync", QualitySettings.vSyncCount);
        PlayerPrefs.SetInt("bloom", (int)(bloomSettings.bloom.intensity*100));
        PlayerPrefs.SetInt("targetFramerate", Application.targetFrameRate);
		PlayerPrefs.SetFloat("uiTransparency", uiTransparency);
		PlayerPrefs.SetFloat("uiScale", uiScale);
		PlayerPrefs.SetFloat("tooltipScale", tooltipScale);
		PlayerPrefs.SetFloat("tooltipDelay", tooltipDelay);
		PlayerPrefs.SetFloat("nameLabelScale", nameLabelScale);

        PlayerPrefs.SetInt("RunInBackground", (Application.runInBackground)? 1 : 0);
	}

	public void Open()
	{
		// ShowData runs before activation, so the widgets already hold current values when they
		// appear.
		ShowData();

		gameObject.SetActive(true);
		// Exactly one panel is active for currentPanel 0–3; any other value shows none.
		generalPanel.gameObject.SetActive(currentPanel == 0);
		videoPanel.gameObject.SetActive(currentPanel == 1);
		audioPanel.gameObject.SetActive(currentPanel == 2);
		controlsPanel.gameObject.SetActive(currentPanel == 3);
		// In mode 1 the menu panel is hidden while the screen is open, and the SFX volume is
		// restored so click sounds play at the chosen level.
		if (menuControl.menuMode == 1)
		{
			menuPanel.SetActive(false);
			SoundSys.SetSFXVolume(sfxVolume);
		}
	}

	void Update()
	{
		// Update runs only while the object is active, so Escape closes the screen only while it
		// is shown, and the close always brings the menu panel back.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Close(true);
		}
	}

	public void Close(bool affectMenuPanel)
	{
        // Saving comes first, so every way of closing stores the current values.
        SaveConfig();

		gameObject.SetActive(false);
		
		if (menuControl.menuMode == 1)
		{
			// Mode 1 mutes SFX again, matching the silence LoadConfig sets outside mode 2.
			SoundSys.SetSFXVolume(0f);
		}
		// With affectMenuPanel false, the menu panel is left as it is.
		if (affectMenuPanel)
		{
			menuPanel.SetActive(true);
		}
	}
}
