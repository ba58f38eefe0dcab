using UnityEngine;

/// <summary>
/// Dialog that seats a crew member from the cargo on the player's ship: each CrewPositionSlot
/// (three levels below) calls Assign with its position.
/// </summary>
public class CrewAssignDialog : MonoBehaviour
{
    private CrewMember crewMember;
    private Tooltip tooltip;

    private void Awake()
    {
        tooltip = GameObject.FindGameObjectWithTag("MainCanvas").transform.Find("Tooltip").GetComponent<Tooltip>();
    }

    /// <summary>
    /// Shows the dialog for a crew member to seat.
    /// </summary>
    public void Open(CrewMember crewMember)
    {
        this.crewMember = crewMember;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Seats the crew member in the position if the ship has a free place there: the member
    /// leaves the cargo (or its old seat) and the ship is recalculated.
    /// </summary>
    public void Assign(CrewPosition position)
    {
        if (crewMember == null)
        {
            return;
        }
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        SpaceShip ss = player.GetComponent<SpaceShip>();
        int taken = 0;
        AssignedCrewMember current = null;
        for (int i = 0; i < ss.shipData.members.Count; i++)
        {
            AssignedCrewMember acm = ss.shipData.members[i];
            if (acm.crewMemberID == crewMember.id)
            {
                current = acm;
            }
            else if (acm.position == position)
            {
                taken++;
            }
        }
        if (taken >= ss.crew.GetCapacity(position))
        {
            InfoPanelControl.inst.ShowWarning(Lang.Get(SkillDB.LangSection, 230, CrewDB.GetPositionName(position)), 1, true);
            return;
        }
        if (current != null)
        {
            ss.shipData.members.Remove(current);
        }
        else if (!CrewDB.TakeFromCargo(player.GetComponent<CargoSystem>(), crewMember.id))
        {
            return;
        }
        AssignedCrewMember seat = new AssignedCrewMember();
        seat.crewMemberID = crewMember.id;
        seat.position = position;
        ss.shipData.members.Add(seat);

        player.GetComponent<PlayerControl>().CalculateShip(true);
        if (Inventory.instance != null)
        {
            Inventory.instance.RefreshIfOpen(null, true, true);
        }
        SoundSys.PlaySound(8, false);
        DeactivateTooltip();
        crewMember = null;
        gameObject.SetActive(false);
    }

    public void DeactivateTooltip()
    {
        if (tooltip != null)
        {
            tooltip.gameObject.SetActive(false);
        }
    }
}
