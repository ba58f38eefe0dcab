/*
 * A row in the captain assignment dialog showing one crew member. Setup looks up its name text,
 * portrait and owning dialog, then fills them, or shows an error text and no image for a null
 * member. Click and hover pass that member to the dialog, so Setup must run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class CrewAssignSlot : MonoBehaviour
{
    CrewMember crewMember;
    AssignCaptainDialog acd;
    Text crewName;
    Image crewImage;

    private void Validate()
    {
        crewName = transform.GetChild(0).Find("CrewName").GetComponent<Text>();
        crewImage = transform.GetChild(0).Find("Image").GetComponent<Image>();
        // Assumes the dialog sits exactly five parents up; moving the slot in the hierarchy breaks
        // this lookup.
        acd = transform.parent.parent.parent.parent.parent.GetComponent<AssignCaptainDialog>();
    }

    public void Setup(CrewMember crewMember)
    {
        Validate();

        this.crewMember = crewMember;
        if (crewMember != null)
        {
            this.crewName.text = crewMember.GetNameModified(14);
            this.crewImage.sprite = crewMember.aiChar.GetImage();
        } else
        {
            this.crewName.text = "*ERROR: CrewMember not found*";
            this.crewImage.sprite = null;
        }
    }

    public void SlotClick()
    {
        acd.ConfirmCaptain(crewMember);
    }

    public void SlotMouseEnter()
    {
        acd.ActivateTooltip(crewMember);
    }

    public void SlotMouseExit()
    {
        acd.DeactivateTooltip();
    }
}
