using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The menu object ("MainMenu"): its "Panel" child holds the menu buttons; the other children
/// are the panels it opens: "NewGameSetup" (NewGameSetupControl), "LoadGame" (slot list),
/// "Setup" (SetupControl, the options), "Help" (HelpControl) and "ControlMapper" (key map).
/// menuMode 1 is the main menu scene; menuMode 2 is the pause menu inside the game, opened and
/// closed with Escape, where the game can be saved or left.
/// </summary>
public class MenuControl : MonoBehaviour
{
    public int menuMode = 1;
    public int saveSlots = 10;
    public string gameSceneName = "Scene_1";
    public string menuSceneName = "Menu";

    public GameObject menuPanel;
    public NewGameSetupControl newGameSetupControl;
    public SetupControl setupControl;
    public HelpControl helpControl;
    public GameObject loadGamePanel;
    public Transform loadSlotsContent;
    public GameObject loadSlotPrefab;
    public GameObject controlMapper;
    public GameData gameData;

    bool subPanelWasOpen;

    void Awake()
    {
        GameData.Validate(); // the options read GameData.data (permadeath) before any game exists
        if (menuPanel == null) menuPanel = Child("Panel");
        if (newGameSetupControl == null && transform.Find("NewGameSetup") != null)
            newGameSetupControl = transform.Find("NewGameSetup").GetComponent<NewGameSetupControl>();
        if (setupControl == null && transform.Find("Setup") != null)
            setupControl = transform.Find("Setup").GetComponent<SetupControl>();
        if (helpControl == null && transform.Find("Help") != null)
            helpControl = transform.Find("Help").GetComponent<HelpControl>();
        if (loadGamePanel == null) loadGamePanel = Child("LoadGame");
        if (loadSlotsContent == null && loadGamePanel != null) loadSlotsContent = loadGamePanel.transform.Find("Content");
        if (controlMapper == null) controlMapper = Child("ControlMapper");
        if (gameData == null)
        {
            GameObject gm = GameObject.FindGameObjectWithTag("GameManager");
            if (gm != null) gameData = gm.GetComponent<GameData>();
        }
    }

    void Start()
    {
        if (loadGamePanel != null) loadGamePanel.SetActive(false);
        if (controlMapper != null) controlMapper.SetActive(false);
        if (newGameSetupControl != null && menuMode == 1) newGameSetupControl.gameObject.SetActive(false);
        // In the game the pause menu starts closed.
        if (menuMode == 2 && menuPanel != null) menuPanel.SetActive(false);
    }

    GameObject Child(string childName)
    {
        Transform t = transform.Find(childName);
        return t != null ? t.gameObject : null;
    }

    bool AnySubPanelOpen()
    {
        return (setupControl != null && setupControl.gameObject.activeSelf) ||
            (helpControl != null && helpControl.gameObject.activeSelf) ||
            (loadGamePanel != null && loadGamePanel.activeSelf) ||
            (controlMapper != null && controlMapper.activeSelf) ||
            (newGameSetupControl != null && newGameSetupControl.gameObject.activeSelf);
    }

    void Update()
    {
        if (!Input.GetKeyDown(KeyCode.Escape)) return;

        if (controlMapper != null && controlMapper.activeSelf)
        {
            CloseControlMapper();
            return;
        }
        if (loadGamePanel != null && loadGamePanel.activeSelf)
        {
            CloseLoadGame();
            return;
        }
        if (newGameSetupControl != null && newGameSetupControl.gameObject.activeSelf)
        {
            CloseNewGame();
            return;
        }
        // The options and help panels close themselves on Escape; the state of the last frame is
        // used, so the Escape that closed one of them does not also close the pause menu.
        if (menuMode == 2 && !subPanelWasOpen && !AnySubPanelOpen() && menuPanel != null)
        {
            if (menuPanel.activeSelf) Resume();
            else Pause();
        }
    }

    void LateUpdate()
    {
        subPanelWasOpen = AnySubPanelOpen();
    }

    // ----- Pause menu (in game) -----

    public void Pause()
    {
        if (menuPanel != null) menuPanel.SetActive(true);
        Time.timeScale = 0;
        if (PlayerControl.inst != null) PlayerControl.inst.BlockControls(false);
    }

    public void Resume()
    {
        if (menuPanel != null) menuPanel.SetActive(false);
        Time.timeScale = 1;
        if (PlayerControl.inst != null) PlayerControl.inst.ReleaseControls(true);
    }

    public bool SaveGame()
    {
        if (menuMode != 2 || gameData == null) return false;
        GameData.SetSaveType(0);
        bool saved = gameData.SaveGame();
        SoundSys.PlaySound(saved ? SoundID.Menu : SoundID.Error, true);
        return saved;
    }

    public void ExitToMenu()
    {
        Time.timeScale = 1;
        GameData.StopThreadFunctions();
        SceneManager.LoadScene(menuSceneName);
    }

    public void Quit()
    {
        GameData.StopThreadFunctions();
        Application.Quit();
    }

    // ----- Sub panels -----

    void HideMenuPanel()
    {
        if (menuPanel != null) menuPanel.SetActive(false);
    }

    void ShowMenuPanel()
    {
        if (menuPanel != null) menuPanel.SetActive(true);
    }

    public void OpenNewGame()
    {
        if (newGameSetupControl == null) return;
        HideMenuPanel();
        newGameSetupControl.Open();
    }

    public void CloseNewGame()
    {
        if (newGameSetupControl != null) newGameSetupControl.Close();
        ShowMenuPanel();
    }

    public void OpenOptions()
    {
        if (setupControl != null) setupControl.Open();
    }

    public void OpenHelp()
    {
        if (helpControl != null) helpControl.Open();
    }

    /// <summary>
    /// The key mapping screen, opened from the options' controls page.
    /// </summary>
    public void OpenControlMapper()
    {
        if (controlMapper == null) return;
        if (setupControl != null) setupControl.gameObject.SetActive(false);
        controlMapper.SetActive(true);
    }

    public void CloseControlMapper()
    {
        if (controlMapper != null) controlMapper.SetActive(false);
        if (setupControl != null) setupControl.Open();
    }

    // ----- Loading -----

    public void OpenLoadGame()
    {
        if (loadGamePanel == null) return;
        HideMenuPanel();
        loadGamePanel.SetActive(true);
        ShowSaveSlots();
    }

    public void CloseLoadGame()
    {
        if (loadGamePanel != null) loadGamePanel.SetActive(false);
        ShowMenuPanel();
    }

    /// <summary>
    /// One row per used save slot with its character, level, credits, game mode, play time (h:mm) and last save time.
    /// </summary>
    void ShowSaveSlots()
    {
        if (loadSlotsContent == null || loadSlotPrefab == null || gameData == null) return;

        for (int i = loadSlotsContent.childCount - 1; i >= 0; i--)
        {
            GameObject old = loadSlotsContent.GetChild(i).gameObject;
            old.SetActive(false);
            Destroy(old);
        }

        int keepIndex = GameData.gameFileIndex;
        for (int slot = 1; slot <= saveSlots; slot++)
        {
            if (!GameData.ExistsAnySaveFile(slot)) continue;

            GameData.gameFileIndex = slot;
            SaveFileInfo info = gameData.GetSaveGameInfo();

            GameObject row = Instantiate(loadSlotPrefab, loadSlotsContent);
            row.SetActive(true);
            Text text = row.GetComponentInChildren<Text>(true);
            if (text != null)
            {
                int minutes = (int)(info.timePlayed / 60f);
                text.text = "<b>" + info.charName + "</b> [" + info.level + "]  " + info.credits.ToString("0") + " cr  " +
                    GameOptions.GetGameMode(info.gameMode) + "  " + (minutes / 60) + ":" + (minutes % 60).ToString("00") + "  " +
                    info.lastSaveDateTime.ToString("g");
            }
            Button button = row.GetComponentInChildren<Button>(true);
            if (button != null)
            {
                int slotIndex = slot;
                button.onClick.AddListener(() => LoadGame(slotIndex));
            }
        }
        GameData.gameFileIndex = keepIndex;
    }

    /// <summary>
    /// Loads the slot's most recent save (manual or auto) and enters the game scene.
    /// </summary>
    public bool LoadGame(int slot)
    {
        if (gameData == null) return false;

        GameData.gameFileIndex = slot;
        SaveFileInfo info = gameData.GetSaveGameInfo();
        int first = info.recentSaveType == 1 ? 1 : 0;

        GameData.SetSaveType(first);
        bool loaded = gameData.LoadGame();
        if (!loaded)
        {
            GameData.SetSaveType(1 - first);
            loaded = gameData.LoadGame();
        }
        GameData.SetSaveType(0);

        if (!loaded)
        {
            SoundSys.PlaySound(SoundID.Error, true);
            return false;
        }

        Time.timeScale = 1;
        SceneManager.LoadScene(gameSceneName);
        return true;
    }

    /// <summary>
    /// Removes the current slot's auto-save (auto-saving was turned off).
    /// </summary>
    public void DeleteAutoSaveGame()
    {
        string keep = GameData.saveType;
        GameData.SetSaveType(1);
        string path = GameData.fullSaveGamePath;
        GameData.saveType = keep;
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }
}
