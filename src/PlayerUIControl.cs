/*
 * Reads the player's SpaceShip, found through the Player tag and cached by Validate, and writes
 * its values into UI elements. Fields left empty in the inspector are looked up in Awake by child
 * name. UpdateUI and UpdateEnergyPanel do nothing until a player ship with stats exists, and this
 * class never calls them itself. Update only runs the heat slot blinking. BlinkHeatSlot sets a
 * per-slot countdown that Update turns into a red and white flash.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's HUD (object tagged "PlayerUI"): hull, shield and energy bars, weapon slot heat,
/// credits and the energy distribution panel (weapons, shields, engines). Bars are Images whose
/// fillAmount shows the fraction.
/// </summary>
public class PlayerUIControl : MonoBehaviour
{
    public Image hpFill;
    public Image shieldFill;
    public Image energyFill;
    public Text hpText;
    public Text shieldText;
    public Text energyText;
    public Text creditsText;
    /// <summary>
    /// One child per weapon slot, each with an Image whose fillAmount is the slot heat.
    /// </summary>
    public Transform heatSlotsPanel;
    /// <summary>
    /// Texts for the three energy levels (0 weapons, 1 shields, 2 engines) and the balance.
    /// </summary>
    public Text[] energyLevelTexts = new Text[3];
    public Text energyBalanceText;
    public CanvasGroup canvasGroup;
    public Transform scaledPanel;

    SpaceShip ss;
    /// <summary>
    /// Seconds left to blink for each heat slot child. It stays null until the first BlinkHeatSlot
    /// call.
    /// </summary>
    float[] blinkTime;
    float blinkCount;

    void Awake()
    {
        if (hpFill == null) hpFill = FindImage("HPBar");
        if (shieldFill == null) shieldFill = FindImage("ShieldBar");
        if (energyFill == null) energyFill = FindImage("EnergyBar");
        if (hpText == null) hpText = FindText("HPText");
        if (shieldText == null) shieldText = FindText("ShieldText");
        if (energyText == null) energyText = FindText("EnergyText");
        if (creditsText == null) creditsText = FindText("CreditsText");
        if (heatSlotsPanel == null) heatSlotsPanel = transform.Find("HeatSlots");
        if (energyBalanceText == null) energyBalanceText = FindText("EnergyBalance");
        // Missing level texts are looked up as EnergyLevel0, EnergyLevel1 and so on, one per array
        // slot.
        for (int i = 0; i < energyLevelTexts.Length; i++)
        {
            if (energyLevelTexts[i] == null) energyLevelTexts[i] = FindText("EnergyLevel" + i);
        }
        if (canvasGroup == null) canvasGroup = GetComponent<CanvasGroup>();
        // Without a panel set, the whole HUD is scaled.
        if (scaledPanel == null) scaledPanel = transform;
    }

    Image FindImage(string childName)
    {
        Transform t = transform.Find(childName);
        return t != null ? t.GetComponent<Image>() : null;
    }

    Text FindText(string childName)
    {
        Transform t = transform.Find(childName);
        return t != null ? t.GetComponent<Text>() : null;
    }

    bool Validate()
    {
        if (ss == null)
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null) ss = player.GetComponent<SpaceShip>();
        }
        // A ship found without stats still counts as invalid. The ship is searched again only
        // while none is cached or the cached one is destroyed.
        return ss != null && ss.stats != null;
    }

    public void UpdateUI()
    {
        if (!Validate()) return;

        SetBar(hpFill, hpText, ss.currHP, ss.baseHP);
        SetBar(shieldFill, shieldText, ss.stats.currShield, ss.stats.baseShield);
        SetBar(energyFill, energyText, ss.stats.currEnergy, ss.stats.baseEnergy);

        if (creditsText != null && ss.cs != null)
        {
            creditsText.text = MarketSystem.GetSimplePriceString(ss.cs.credits, true);
        }

        if (heatSlotsPanel != null && ss.weaponSlotHeat != null)
        {
            for (int i = 0; i < heatSlotsPanel.childCount; i++)
            {
                Transform slot = heatSlotsPanel.GetChild(i);
                // Children beyond the ship's slot count are hidden, so the panel can hold more
                // slots than a ship uses.
                bool used = i < ss.weaponSlotHeat.Length;
                slot.gameObject.SetActive(used);
                if (!used) continue;

                Image img = slot.GetComponent<Image>();
                if (img == null) continue;
                // The heat cap falls back to 100 when no positive cap is known for the slot. Heat
                // 45 with cap 60 fills 0.75.
                float cap = (ss.slotHeatCap != null && i < ss.slotHeatCap.Length && ss.slotHeatCap[i] > 0) ? ss.slotHeatCap[i] : 100f;
                img.fillAmount = Mathf.Clamp01(ss.weaponSlotHeat[i] / cap);
            }
        }
    }

    void SetBar(Image fill, Text text, float curr, float max)
    {
        if (fill != null)
        {
            // A max of 0 or less shows an empty bar instead of dividing by zero. The text still
            // shows current, floored at 0, over max.
            fill.fillAmount = max > 0 ? Mathf.Clamp01(curr / max) : 0f;
        }
        if (text != null)
        {
            text.text = Mathf.Max(0f, curr).ToString("0") + " / " + max.ToString("0");
        }
    }

    public void UpdateEnergyPanel()
    {
        if (!Validate()) return;

        int[] levels = ss.energyMmt.level;
        for (int i = 0; i < energyLevelTexts.Length; i++)
        {
            if (energyLevelTexts[i] == null || levels == null || i >= levels.Length) continue;
            // Levels at or below EnergyManagement.Off read OFF. Other levels show their number,
            // with a plus when positive, so 2 reads +2.
            energyLevelTexts[i].text = levels[i] <= EnergyManagement.Off ? "OFF" : (levels[i] > 0 ? "+" : "") + levels[i];
        }
        if (energyBalanceText != null)
        {
            float balance = ss.EnergyBalance();
            // Zero or above gets the infoPos colour and a plus, and below zero gets infoNeg. At
            // most one decimal is shown, so 3 reads +3 and -1.5 reads -1.5.
            energyBalanceText.text = (balance >= 0 ? ColorSys.infoPos + "+" : ColorSys.infoNeg) + balance.ToString("0.#") + "</color>";
        }
    }

    /// <summary>
    /// Makes an overheated weapon slot blink for the given seconds.
    /// </summary>
    public void BlinkHeatSlot(int slotIndex, float time)
    {
        if (heatSlotsPanel == null || slotIndex < 0 || slotIndex >= heatSlotsPanel.childCount) return;
        // The array is recreated when the number of slot children has changed, which drops any
        // blinks still running.
        if (blinkTime == null || blinkTime.Length != heatSlotsPanel.childCount)
        {
            blinkTime = new float[heatSlotsPanel.childCount];
        }
        blinkTime[slotIndex] = time;
    }

    /// <summary>
    /// transparency 0 is fully opaque, 1 fully clear.
    /// </summary>
    public void SetUIAlpha(float transparency)
    {
        if (canvasGroup != null)
        {
            // Transparency is inverted into CanvasGroup alpha: 0.25 gives alpha 0.75.
            canvasGroup.alpha = 1f - Mathf.Clamp01(transparency);
        }
    }

    public void SetUIScale(float scale)
    {
        // Scale is clamped to 0.5–1.2 and applied on all three axes, unlike FleetControl, which
        // keeps z at 1.
        scaledPanel.localScale = Vector3.one * Mathf.Clamp(scale, 0.5f, 1.2f);
    }

    void Update()
    {
        if (blinkTime == null) return;

        blinkCount += Time.deltaTime;
        // One 0.3 s cycle, on for its first 0.15 s, is shared by all slots so they flash in step.
        bool on = Mathf.Repeat(blinkCount, 0.3f) < 0.15f;
        for (int i = 0; i < blinkTime.Length; i++)
        {
            if (blinkTime[i] <= 0) continue;
            blinkTime[i] -= Time.deltaTime;
            Image img = heatSlotsPanel.GetChild(i).GetComponent<Image>();
            if (img == null) continue;
            // On the frame a slot's time runs out it is set back to white, and later frames skip
            // it.
            img.color = (blinkTime[i] > 0 && on) ? Color.red : Color.white;
        }
    }
}
