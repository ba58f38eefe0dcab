/*
 * Keeps a short on-screen message log in the child slots of the "SideInfo" panel under the canvas
 * tagged MainCanvas. Validate finds the panel on first use, and Reset sizes the message and slot
 * arrays to the panel's child count. AddMsg fills slots from the first downward. Once the last
 * slot is filled, each new message shifts the older ones up by one and takes the last slot. The
 * size and lighting methods change the panel's layout and the slots' alpha.
 */
using static UnityEngine.GameObject;
using UnityEngine;
using UnityEngine.UI;

public static class SideInfo {
    /// <summary>
    /// Public because SideInfoSlot reads it to tell whether any message has been shown yet.
    /// </summary>
    public static int nextIndex = 0;

    static Transform panel;
    static string[] msgs;
    static SideInfoSlot[] slots;
    static int totalSlots;
    static bool isFull;
    static Color panelColor;

    /// <summary>
    /// Returns false when no MainCanvas exists, letting callers such as AddMsg skip quietly.
    /// </summary>
    public static bool Validate() {
        if(panel == null) {

            if(!FindGameObjectWithTag("MainCanvas")) {
                return false;
            }

            Reset();
        }

        return panel != null;
    }

    /// <summary>
    /// Clears all state, so a new canvas or a new set of child slots is picked up after calling it.
    /// </summary>
    public static void Reset() {
        panel = FindGameObjectWithTag("MainCanvas").transform.Find("SideInfo");
        panel.gameObject.SetActive(true);
        totalSlots = panel.childCount;
        msgs = new string[totalSlots];
        slots = new SideInfoSlot[totalSlots];
        for(int i=0;i<totalSlots;i++) {
            slots[i] = panel.GetChild(i).GetComponent<SideInfoSlot>();
        }

        panelColor = panel.GetComponent<Image>().color;
        // The panel background is kept fully transparent here and in the other methods that touch
        // its color.
        panelColor.a = 0;
        panel.GetComponent<Image>().color = panelColor;


        nextIndex = 0;
        isFull = false;
    }

    public static void SetNormal() {
        Validate();

        // Normal mode is 400 wide and catches pointer events, then dims the slots.
        panel.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 215);
        panel.GetComponent<Image>().raycastTarget = true;
        panel.gameObject.SetActive(true);

        DarkenPanel();
    }

    public static void SetDiscreet() {
        Validate();

        // Discreet mode is narrower and lets pointer events pass through.
        panel.GetComponent<RectTransform>().sizeDelta = new Vector2(210, 215);
        panel.gameObject.SetActive(true);
        panel.GetComponent<Image>().raycastTarget = false;
    }

    public static void Hide() {
        Validate();

        panel.gameObject.SetActive(false);
    }

    public static void AddMsg(string msg) {
        if(!Validate()) {
            return;
        }
        
        // When full, the oldest message is dropped by shifting everything up one before the new
        // one is written.
        if(isFull) {
            CopyMsgs();
        }
        else {
            panelColor.a = 0;
            panel.GetComponent<Image>().color = panelColor;
        }

        msgs[nextIndex] = msg;
        slots[nextIndex].SetMsg(msg, 1f);
        // For example, with 5 slots the first five messages go to slots 0 to 4. After the fifth,
        // isFull is set and nextIndex stays 4, so every later message lands in slot 4 after a
        // shift.
        if(nextIndex == totalSlots - 1) {
            isFull = true;
        }
        else {
            nextIndex++;
        }
    }

    /// <summary>
    /// Each slot takes the text, current alpha and remaining timer from the slot below, so fading
    /// continues where it was; slot 0's old message is lost.
    /// </summary>
    static void CopyMsgs() {
        for(int i=0;i<totalSlots - 1;i++) {
            msgs[i] = msgs[i+1];
            slots[i].SetMsg(msgs[i], slots[i+1].color.a);
            slots[i].count = slots[i+1].count;
        }
    }

    /// <summary>
    /// Shows every slot at full alpha and stops its fade timer.
    /// </summary>
    public static void LightPanel() {
        Validate();
        for(int i=0;i<totalSlots;i++) {
            slots[i].LightOn();
        }
        panelColor.a = 0;
        panel.GetComponent<Image>().color = panelColor;
    }
    
    public static void DarkenPanel() {
        Validate();
        for(int i=0;i<totalSlots;i++) {
            slots[i].LightOff();
        }
        panelColor.a = 0;
        panel.GetComponent<Image>().color = panelColor;
    }
}
