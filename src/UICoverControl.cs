/*
 * Dims the screen with a semi-transparent cover. Every updateTime seconds its alpha steps toward
 * 0.9 while the quest panel is open with docking or character, or while block mode is on. It steps
 * back toward zero when only some panels stay open, and switches off at once when all three are
 * closed. AdjustCoverSize picks the cover's scale and top offset for the quest, docking or
 * block-everything layout, and StopBlockEverything ends block mode.
 */
using Rewired;
using UnityEngine;
using UnityEngine.UI;

public class UICoverControl : MonoBehaviour
{
    public static UICoverControl inst;
    public bool blockEverything;

    public float updateTime = 0.05f;
    public int fadeSpeed = 5;
    private float count = 0.1f, currAlpha;
    private GameObject questPanel, dockingPanel, imagePanel, charPanel;
    private Image image;
    private Color color;
    private int inc = 1;

    private void Awake()
    {
        if(inst != null) { Debug.Log("ERROR: Another UICoverControl instance."); }
        // The last instance to wake becomes inst; a duplicate is only logged.
        inst = this;
        questPanel = transform.parent.Find("QuestControl").Find("MainPanel").gameObject;
        dockingPanel = transform.parent.Find("StationDocking").Find("DockingPanel").gameObject;
        charPanel = transform.parent.Find("Character").Find("MainPanel").gameObject;
        imagePanel = transform.Find("Panel").gameObject;
        image = imagePanel.GetComponent<Image>();
        color = image.color;
    }

    void Update()
    {
        count -= Time.deltaTime;
        if (count <= 0)
        {
            AdjustImageAlpha();
            count = updateTime;
        }
    }


    public void AdjustCoverSize(int mode)
    {
        blockEverything = false;
        if (mode == 0) { imagePanel.transform.localScale = new Vector3(1.01f, 1.06f, 1); } // QUEST MODE
        if (mode == 1) { imagePanel.transform.localScale = new Vector3(1.1f, 0.88f, 1); } // DOCKING MODE
        if (mode == 2) // BLOCK EVERYTHING
        {
            // Block mode lets the cover reach 20 above the top edge and scales it wide enough to
            // cover the whole canvas.
            imagePanel.GetComponent<RectTransform>().offsetMax= new Vector2(0, 20);
            imagePanel.transform.localScale = new Vector3(3.5f, 1.5f, 1);
            blockEverything = true;
            imagePanel.SetActive(true);
        }                
        else
        {            
            imagePanel.GetComponent<RectTransform>().offsetMax = new Vector2(0, -64); // Doesn't block the top gameMenu
        }
    }

    public void StopBlockEverything()
    {
        blockEverything = false;
        imagePanel.SetActive(false);
    }

    void AdjustImageAlpha()
    {
        // Fades in while the quest panel is open together with docking or character, or in block
        // mode.
        if ((questPanel.activeSelf && (dockingPanel.activeSelf || charPanel.activeSelf)) || blockEverything)
        {
            inc = fadeSpeed;
            imagePanel.SetActive(true);
            // Already at full dimming, so no further step is applied.
            if (currAlpha >= 0.9f) { return; }
        }
        else if (!questPanel.activeSelf && !dockingPanel.activeSelf && !charPanel.activeSelf)
        {
            imagePanel.SetActive(false);
            currAlpha = 0; return;
        }

        else { inc = -fadeSpeed; if (currAlpha <= 0) { imagePanel.SetActive(false); return; } }

        // Each step is updateTime times inc: with 0.05 and 5, that is 0.25 per tick, so alpha goes
        // 0.25, 0.5, 0.75, then clamps at 0.9 on the fourth tick.
        currAlpha += updateTime * inc;
        currAlpha = Mathf.Clamp(currAlpha, 0, 0.9f);
        color.a = currAlpha;
        image.color = color;
    }

}
