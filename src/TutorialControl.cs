/*
 * Drives the tutorial panel that Tutorial.Show opens. It fills in the title and body, flashes the
 * background briefly, and, if the player's preference allows and the id is not exempt, freezes
 * time and blocks controls. The pause preference is kept in PlayerPrefs under "PauseOnTutorial".
 * Close only hides the panel and releases controls. CloseDefinetly, run by the UIClose button or
 * by turning tutorials off, also marks the current id as seen and sets timeScale back to 1.
 * Because the flash counts down with Time.deltaTime, it does not advance while timeScale is 0.
 */
using UnityEngine;

using UnityEngine.UI;
using Rewired;

// Tutorial control script class
public class TutorialControl : MonoBehaviour
{
    private Text tittleText, mainText;
    private GameObject panel, panelBG;
    PlayerControl pc;
    Toggle showToggle;
    Toggle pauseToggle;
    int currTutorialID;

    float timeCount;
    int state = 0;
    Color color;
    bool pauseOnTutorial = true;

    public bool panelStatus
    {
        get { return panel.activeSelf; }
    }

    /// <summary>
    /// Tutorial ids listed here never pause the game, whatever the pause preference is.
    /// </summary>
    readonly int[] ignorePauseIDs = { 0, 2, 15, 18, 22, 25, 26, 27, 37, 38, 40 };

    Player player;

    // Called on Awake
    void Awake()
    {
        Setup();
        Close();
    }

    // Gets the proper references
    void Setup()
    {
        pc = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerControl>();
        panel = transform.Find("Panel").gameObject;
        panelBG = panel.transform.Find("BG").gameObject;
        color = panelBG.GetComponent<Image>().color;
        mainText = panel.transform.Find("MainText").GetComponent<Text>();
        tittleText = panel.transform.Find("Tittle").GetComponent<Text>();
        showToggle = panel.transform.Find("ShowToggle").GetComponent<Toggle>();

        // With no stored value, pausing is on.
        pauseOnTutorial = PlayerPrefs.GetInt("PauseOnTutorial", 1) == 1;
        pauseToggle = panel.transform.Find("PauseToggle").GetComponent<Toggle>();
        pauseToggle.isOn = pauseOnTutorial;
        player = ReInput.players.GetPlayer(0);
    }

    // Turns the tutorial triggering on or off
    public void TurnTutorialOnOff(bool toggle)
    {
        if (PChar.Char != null)
        {
            PChar.Char.showTutorial = toggle;
        }
        SoundSys.PlaySound(SoundID.Menu);

        if (!toggle)
        {
            CloseDefinetly();
        }
    }

    // Changes the tutorial to pause the game or work as a info board
    public void SetPauseOnTutorial(bool mode)
    {
        pauseOnTutorial = mode;
        pauseToggle.isOn = pauseOnTutorial;
        SoundSys.PlaySound(SoundID.Menu);

        // Takes effect at once, without checking whether the open tutorial is on the ignore list.
        if (pauseOnTutorial)
        {
            pc.BlockControls(false);
            Time.timeScale = 0;
            PlayerPrefs.SetInt("PauseOnTutorial", 1);
        }
        else
        {
            pc.ReleaseControls(true);
            Time.timeScale = 1;
            PlayerPrefs.SetInt("PauseOnTutorial", 0);
        }
    }

    // Called on frame
    void Update()
    {
        // Two-step flash: after 0.06 s the background turns dark blue, then after another 0.06 s
        // the colour saved in Setup comes back and state returns to 0.
        if (state == 1)
        {
            timeCount -= Time.deltaTime;
            if (timeCount <= 0)
            {
                panelBG.GetComponent<Image>().color = new Color(0, 0.1f, 0.3f);
                state++;
                timeCount = 0.06f;
            }
        }
        if (state == 2)
        {
            timeCount -= Time.deltaTime;
            if (timeCount <= 0)
            {
                panelBG.GetComponent<Image>().color = color;
                state = 0;
            }
        }

        if (panel.activeSelf)
        {
            if (player.GetButtonDown("UIClose"))
            {
                CloseDefinetly();
            }
        }
    }

    // Checks wether a tutorial should pause the game or not
    bool ShouldIgnorePause(int tutorialID)
    {
        for (int i = 0; i < ignorePauseIDs.Length; i++)
        {
            if (ignorePauseIDs[i] == tutorialID)
            {
                return true;
            }
        }
        return false;
    }

    // Opens a tutorial
    public void Open(int tutorialID, string tittle, string str)
    {
        // Open can run before Awake has set up the references, so Setup is called here first when
        // needed.
        if (tittleText == null)
        {
            Setup();
        }

        currTutorialID = tutorialID;
        tittleText.text = tittle;
        mainText.text = str;
        panelBG.GetComponent<Image>().color = color;
        panel.SetActive(true);
        InterfaceFade.inst.Finish();

        if (!ShouldIgnorePause(tutorialID))
        {
            if (pauseOnTutorial)
            {
                pc.BlockControls(false);
                Time.timeScale = 0;
            }
        }

        // Requires PChar.Char to be non-null, unlike TurnTutorialOnOff.
        showToggle.isOn = PChar.Char.showTutorial;
        state = 1;
        timeCount = 0.06f;
        transform.localScale = Vector3.one * SetupControl.uiScale;
    }

    // Closes the tutorial
    public void Close()
    {
        panel.SetActive(false);
        SoundSys.PlaySound(SoundID.Deactivate);
        pc.ReleaseControls(true);
        state = 0;
    }

    // Closes the tutorial defintely
    public void CloseDefinetly()
    {
        // The seen array must cover currTutorialID, which Tutorial.Validate ensures by growing it
        // to tutorialSize.
        PChar.Char.tutorialSeen[currTutorialID] = 1;
        Time.timeScale = 1;
        Close();
    }
}
