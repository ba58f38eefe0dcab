/*
 * Drives one skill-tree button. On Start it resolves its Skill from SkillDB, adds itself to a
 * static list shared by all slots, and tints itself enabled or greyed from its prerequisites and
 * the points already spent. A left-button release on an enabled slot spends a point through PChar
 * and refreshes every listed slot, so dependent slots can unlock, then reopens the tooltip. Hover
 * and exit handlers switch between the hover tint and the current tint and show or hide the shared
 * Tooltip found under MainCanvas. Levels are read from PChar.Char.SK, indexed by the skill id.
 */
using Rewired;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SkillSlot : MonoBehaviour
{
    public Skill skillReference;
    /// <summary>
    /// Shared by every slot so that a purchase in one slot can refresh all of them. The first Start
    /// creates it and each Start appends its own slot.
    /// </summary>
    public static List<SkillSlot> listSlots;
    public Image preReqBar;

    private bool started;
    private GameObject pointsObj;
    private Image baseImg, spriteImg;
    /// <summary>
    /// Dark, partly transparent tint for locked slots; hoverColor replaces the current tint while
    /// the pointer is over an enabled slot.
    /// </summary>
    private Color disableColor = new Color(0.25f, 0.25f, 0.25f, 0.8f);
    private Color hoverColor = new Color(0.5f, 1, 1, 1);
    /// <summary>
    /// Tint chosen by UpdateScreen, either baseColor or disableColor, and restored by
    /// PaintColors(false) when hover ends.
    /// </summary>
    private Color currColor;
    private Color baseColor;
    private Skill skill;
    private Tooltip tooltip;
    private bool slotEnabled;

    void Awake()
    {
        // Drops entries already held in the shared list; each slot adds itself again in Start.
        if (listSlots != null) { listSlots.Clear(); }
    }

    void Start()
    {
        baseImg = transform.GetComponent<Image>();
        spriteImg = transform.Find("Sprite").GetComponent<Image>();
        pointsObj = transform.Find("Points").gameObject;
        baseColor = transform.GetComponent<Image>().color;
        tooltip = GameObject.FindGameObjectWithTag("MainCanvas").transform.Find("Tooltip").GetComponent<Tooltip>();

        skill = SkillDB.GetSkill(skillReference.id);
        if (skill.sprite != null) { spriteImg.sprite = skill.sprite; }

        UpdateScreen();
        // Lets OnEnable skip its refresh until Start has cached the images, the skill and the
        // tooltip.
        started = true;

        if (listSlots == null) { listSlots = new List<SkillSlot>(); }
        listSlots.Add(this);
    }

    public void UpdateScreen()
    {
        // A slot is enabled when it has no prerequisites, when PChar reports them met, or when it
        // already holds points, so owned skills stay usable.
        if (skill.preReq.Count == 0) { slotEnabled = true; currColor = baseColor; }
        else if (PChar.VerifyPreReq(skillReference.id) || PChar.Char.SK[skillReference.id] > 0)
        {
            slotEnabled = true; currColor = baseColor;
            if (preReqBar) { preReqBar.color = baseColor; }
        }
        else
        {
            slotEnabled = false; currColor = disableColor;
            if (preReqBar) { preReqBar.color = disableColor; }
            PaintColors(false);
        }
        UpdatePoints();
        PaintColors(false);
    }

    void OnEnable()
    {
        if (started)
        {
            UpdateScreen();
        }
    }

    public void SlotMouseClick()
    {
        // Needs an unspent point and an enabled slot. The cap compares the current level with
        // skill.maxPoints, so at 3 of 3 nothing happens.
        if (PChar.Char.skillPoints > 0 && slotEnabled)
        {
            if (Input.GetMouseButtonUp(0) && PChar.Char.SK[skillReference.id] < skill.maxPoints)
            {
                PChar.AddSkillPoint(skillReference.id);
                // Negative exclusiveGroup means none; otherwise the group's entry is set to 1 as
                // taken.
                if (skill.exclusiveGroup >= 0) { PChar.Char.exclusiveGroup[skill.exclusiveGroup] = 1; }

                // Every slot is refreshed because spending here can satisfy another slot's
                // prerequisite.
                for (int i = 0; i < listSlots.Count; i++) { listSlots[i].UpdateScreen(); }
                ActivateTooltip();
                PaintColors(true);
            }
        }
    }

    void UpdatePoints()
    {
        // The level appears as text: green for any points, cyan at maxPoints, and the badge is
        // hidden at zero.
        pointsObj.transform.Find("Text").GetComponent<Text>().text = PChar.Char.SK[skillReference.id].ToString();
        if (PChar.Char.SK[skillReference.id] > 0)
        {
            pointsObj.transform.Find("Text").GetComponent<Text>().color = Color.green;
            if (PChar.Char.SK[skillReference.id] == skill.maxPoints) { pointsObj.transform.Find("Text").GetComponent<Text>().color = Color.cyan; }
            pointsObj.SetActive(true);
        }
        else { pointsObj.SetActive(false); }
    }

    void PaintColors(bool hover)
    {
        if (hover)
        {
            baseImg.color = hoverColor; spriteImg.color = hoverColor; pointsObj.GetComponent<Image>().color = hoverColor;
        }
        else
        {
            baseImg.color = currColor; spriteImg.color = currColor; pointsObj.GetComponent<Image>().color = currColor;
        }
    }

    public void SlotMouseEnter()
    {
        if (slotEnabled) { PaintColors(true); }
        ActivateTooltip();
    }

    public void SlotMouseExit()
    {
        PaintColors(false);
        DeactivateTooltip();
    }
               
    public void ActivateTooltip()
    {
        tooltip.sprite = skill.sprite;

        // Leading blanks leave room for the sprite the tooltip draws at the start of the text;
        // they are dropped when the skill has no sprite.
        string text = "               ";
        if(tooltip.sprite == null) { text = ""; }

        int level = PChar.Char.SK[skillReference.id];
        tooltip.showExtras = false;
        tooltip.showImageText = false;
        tooltip.ShowItem(text + skill.GetString(level), false, false);                
    }

    public void DeactivateTooltip()
    {
        // The null check covers an exit event arriving before Start has found the tooltip.
        if (tooltip != null) { tooltip.gameObject.SetActive(false); }        
    }


}
