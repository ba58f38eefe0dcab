/*
 * Key rebinding panel. ShowInputPanel stores a mode and shows the panel. While the mode is zero or
 * more, Update checks every KeyCode each frame. Escape closes the panel. Otherwise the first key
 * pressed goes to SetKey. SetKey writes that key into GameOptions.defaultKeys for the mode, then
 * closes the panel and refreshes SetupControl. For mode 6, set equipmentID before showing the
 * panel.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// "Press a key" panel for key rebinding. Mode 4 sets the default launch ship key, mode 5 the
/// dock ship key, mode 6 the default key of equipment equipmentID. Escape cancels. The new key is
/// saved to defaultKeys.dat through GameOptions.
/// </summary>
public class EquipInputControl : MonoBehaviour
{
    public const int MODE_LAUNCH_SHIP = 4;
    public const int MODE_DOCK_SHIP = 5;
    public const int MODE_EQUIPMENT_DEFAULT = 6;

    public static EquipInputControl inst;

    public GameObject panel;
    public Text titleText;
    [NonSerialized]
    public int equipmentID = -1;

    /// <summary>
    /// -1 means no key is awaited, so Update does nothing. Close resets the mode, so only one key
    /// is taken each time the panel is shown.
    /// </summary>
    int mode = -1;
    static KeyCode[] allKeys;

    void Awake()
    {
        inst = this;
        if (panel == null)
        {
            Transform t = transform.Find("Panel");
            panel = t != null ? t.gameObject : gameObject;
        }
        if (titleText == null)
        {
            titleText = panel.GetComponentInChildren<Text>(true);
        }
        // When no Panel child exists, the panel is this object; hiding it here would also stop
        // Update.
        if (panel != gameObject) panel.SetActive(false);
    }

    void OnDestroy()
    {
        if (inst == this) inst = null;
    }

    public void ShowInputPanel(string title, int newMode)
    {
        mode = newMode;
        if (titleText != null) titleText.text = title;
        gameObject.SetActive(true);
        panel.SetActive(true);
    }

    public void Close()
    {
        mode = -1;
        panel.SetActive(false);
    }

    void Update()
    {
        if (mode < 0) return;

        // Escape is itself a KeyCode, so it is checked first; otherwise it would be bound instead
        // of cancelling.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Close();
            return;
        }

        if (allKeys == null)
        {
            // The KeyCode list is built once and shared by all instances.
            allKeys = (KeyCode[])Enum.GetValues(typeof(KeyCode));
        }
        for (int i = 0; i < allKeys.Length; i++)
        {
            // If several keys go down in one frame, the first in enum order wins.
            if (allKeys[i] != KeyCode.None && Input.GetKeyDown(allKeys[i]))
            {
                SetKey(allKeys[i]);
                return;
            }
        }
    }

    public void SetKey(KeyCode key)
    {
        // Makes sure the options (and the key map) are loaded before changing them.
        GameOptions.GetFloatingNumbers();

        switch (mode)
        {
            case MODE_LAUNCH_SHIP:
                GameOptions.defaultKeys.launchShip = key;
                GameOptions.SaveDefaultKeys();
                break;
            case MODE_DOCK_SHIP:
                GameOptions.defaultKeys.dockShip = key;
                GameOptions.SaveDefaultKeys();
                break;
            case MODE_EQUIPMENT_DEFAULT:
                // The default of -1 means no equipment was chosen, so no key is set.
                if (equipmentID >= 0)
                {
                    GameOptions.defaultKeys.SetKey(equipmentID, key);
                }
                break;
        }

        SoundSys.PlaySound(SoundID.Menu, false);
        Close();

        if (SetupControl.inst != null)
        {
            SetupControl.inst.UpdateData();
        }
    }
}
