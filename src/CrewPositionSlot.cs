/*
 * A crew position button: Start finds the CrewAssignDialog three parents up, a click assigns this
 * position through it, and leaving the button hides the tooltip.
 */
using UnityEngine;
using UnityEngine.UI;

public class CrewPositionSlot : MonoBehaviour
{
    public CrewPosition crewPosition;
    CrewAssignDialog crewAssignDialog;

    // Use this for initialization
    void Start()
    {
        this.crewAssignDialog = transform.parent.parent.parent.GetComponent<CrewAssignDialog>();
    }

    public void SlotClick()
    {
        this.crewAssignDialog.Assign(this.crewPosition);
    }

    public void SlotMouseEnter()
    {
        
    }

    public void SlotMouseExit()
    {
        this.crewAssignDialog.DeactivateTooltip();
    }
}
