/*
 * One line of the SideInfo log that fades over time. SetMsg sets a 5-second timer. Update counts
 * it down by frame time and, in the final second, sets the text alpha to the remaining time, never
 * below minAlpha. LightOn and LightOff set a fixed alpha and stop the timer.
 */
using UnityEngine;
using UnityEngine.UI;

public class SideInfoSlot : MonoBehaviour {
    
    public Color color;
    public float count;
    public float minAlpha = 0.2f;

    Text label;

    void Awake() {
        Validate();
    }

    void Validate() {
        if(label != null) {
            return;
        }
        
        label = transform.GetChild(0).GetComponent<Text>();
        // The base color is taken from the label once; later code only changes its alpha.
        color = label.color;
        label.text = "";
    }

    void Update() {
        if(count > 0) {
            count -= Time.deltaTime;
            
            // For example, a count of 0.5 gives alpha 0.5, while 0.1 is held at minAlpha of 0.2.
            if(count <= 1) {
                if(count < minAlpha) {
                    color.a = minAlpha;
                }
                else {
                    color.a = count;
                }
                label.color = color;
            }
        }
    }

    public void SetMsg(string msg) {
        Validate();
        label.text = msg;
        count = 5f;
    }

    /// <summary>
    /// The given alpha applies at once and stays until the timer falls to 1 or below, when Update
    /// takes over.
    /// </summary>
    public void SetMsg(string msg, float alpha) {
        Validate();
        SetMsg(msg);
        color.a = alpha;
        label.color = color;
    }

    public void LightOn() {
        color.a = 1f;
        count = 0;
        label.color = color;
    }
    
    public void LightOff() {
        color.a = minAlpha;
        count = 0;
        label.color = color;
    }

    /// <summary>
    /// Does nothing until at least one message has been added, then lights or dims all slots
    /// together.
    /// </summary>
    public void LightPanels(bool light) {

        if(SideInfo.nextIndex > 0) {
            if(light) {
                SideInfo.LightPanel();
            }
            else {
                SideInfo.DarkenPanel();
            }
        }
    }
}
