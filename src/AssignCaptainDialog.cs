using UnityEngine;

/// <summary>
/// Dialog that picks the captain of a player fleet ship among the crew in the cargo; one
/// CrewAssignSlot per crew member under content (the slots find this dialog five levels up).
/// </summary>
public class AssignCaptainDialog : MonoBehaviour
{
    public Transform content;
    public GameObject slotPrefab;

    private PlayerFleetMember fleetMember;
    private Tooltip tooltip;
    private Tooltip tooltip2;

    private void Awake()
    {
        Transform canvas = GameObject.FindGameObjectWithTag("MainCanvas").transform;
        tooltip = canvas.Find("Tooltip").GetComponent<Tooltip>();
        tooltip2 = canvas.Find("Tooltip2").GetComponent<Tooltip>();
    }

    /// <summary>
    /// Lists the crew members carried in the player's cargo as candidates.
    /// </summary>
    public void Open(PlayerFleetMember fleetMember)
    {
        this.fleetMember = fleetMember;
        for (int i = content.childCount - 1; i >= 0; i--)
        {
            Destroy(content.GetChild(i).gameObject);
        }
        CargoSystem cs = GameObject.FindGameObjectWithTag("Player").GetComponent<CargoSystem>();
        for (int i = 0; i < cs.cargo.Count; i++)
        {
            CargoItem item = cs.cargo[i];
            if (item.itemType != ItemEntry.ENTRY_CREW || item.stockStationID != -1)
            {
                continue;
            }
            GameObject slot = Instantiate(slotPrefab, content);
            slot.GetComponent<CrewAssignSlot>().Setup(CrewDB.GetCrewMember(item.itemID));
        }
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Makes the crew member the captain if the player's Space Pilot or Fleet Commander is enough
    /// to command it (CrewMember.GetRequirement(true)); the former captain goes back to the cargo.
    /// </summary>
    public void ConfirmCaptain(CrewMember crewMember)
    {
        if (crewMember == null || fleetMember == null)
        {
            return;
        }
        int required = crewMember.GetRequirement(true);
        if (PChar.SpacePilot() < required && PChar.FleetCommander(true) < required)
        {
            InfoPanelControl.inst.ShowWarning(ColorSys.infoNeg + Lang.Get(5, 117) + " " + Lang.Get(0, 90) + " / " + Lang.Get(0, 93) + ": <b>" + required + "</b></color>", 1, true);
            return;
        }
        CargoSystem cs = GameObject.FindGameObjectWithTag("Player").GetComponent<CargoSystem>();
        if (!CrewDB.TakeFromCargo(cs, crewMember.id))
        {
            return;
        }
        if (fleetMember.crewMemberID >= 0 && CrewDB.GetCrewMember(fleetMember.crewMemberID) != null)
        {
            CrewDB.PutInCargo(cs, fleetMember.crewMemberID);
        }
        fleetMember.crewMemberID = crewMember.id;
        // A fleet ship flying in the sector is recalculated, so it carries its new captain's bonuses at once.
        if (PlayerControl.inst != null)
        {
            foreach (GameObject merc in PlayerControl.inst.mercenaries)
            {
                AIControl aic = merc != null ? merc.GetComponent<AIControl>() : null;
                if (aic != null && aic.Char == fleetMember)
                {
                    merc.GetComponent<SpaceShip>().UpdateShipForAI();
                }
            }
        }
        if (Inventory.instance != null)
        {
            Inventory.instance.RefreshIfOpen(null, true, true);
        }
        if (FleetControl.instance != null)
        {
            FleetControl.instance.Refresh();
        }
        SoundSys.PlaySound(8, false);
        DeactivateTooltip();
        gameObject.SetActive(false);
    }

    public void ActivateTooltip(CrewMember crewMember)
    {
        if (crewMember == null)
        {
            return;
        }
        Tooltip.ShowTooltipGlobal(new GenericCargoItem(ItemEntry.ENTRY_CREW, crewMember.id, crewMember.rarity), null, tooltip, tooltip2);
    }

    public void DeactivateTooltip()
    {
        if (tooltip != null)
        {
            tooltip.gameObject.SetActive(false);
        }
        if (tooltip2 != null)
        {
            tooltip2.gameObject.SetActive(false);
        }
    }
}
