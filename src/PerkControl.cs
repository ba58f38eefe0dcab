/*
 * A card is set up by Setup, SetupShip or SetupCrewman, each clearing the other two sources so
 * only one of perk, shipModel and crewMember is non-null. MouseEnter chooses the tooltip by
 * whichever is set. Show fills the Name, Image and New children, skipping any that are missing.
 * Tooltips come from Setup or, when tooltip is null, from Tooltip and Tooltip2 under the object
 * tagged MainCanvas. MouseExit hides both tooltips, and Click passes the card to the stored
 * action.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A card showing a perk, a ship model or a crew member (side panel pop-ups, new-game setup):
/// "Name" text and "Image" under it, and an optional "New" mark for something just unlocked.
/// Click calls the given action; hovering shows the tooltip.
/// </summary>
public class PerkControl : MonoBehaviour
{
    private Perk perk;
    private ShipModelData shipModel;
    private CrewMember crewMember;
    private Action<PerkControl> onClick;
    private Tooltip tooltip;
    private Tooltip tooltip2;

    public void Setup(Perk perk, Tooltip tooltip, Tooltip tooltip2, bool justUnlocked, Action<PerkControl> onClick)
    {
        this.perk = perk;
        this.shipModel = null;
        this.crewMember = null;
        this.tooltip = tooltip;
        this.tooltip2 = tooltip2;
        this.onClick = onClick;
        Show(perk.Name(), perk.sprite, justUnlocked);
    }

    public void SetupShip(ShipModelData shipModel, Action<PerkControl> onClick)
    {
        this.perk = null;
        this.shipModel = shipModel;
        this.crewMember = null;
        // The tooltips are kept from any earlier setup. When none was given, ValidateTooltips
        // looks them up on hover.
        this.onClick = onClick;
        Show(shipModel.GetModelNameModified(), shipModel.image, false);
    }

    public void SetupCrewman(CrewMember crewMember, Action<PerkControl> onClick)
    {
        this.perk = null;
        this.shipModel = null;
        this.crewMember = crewMember;
        this.onClick = onClick;
        Show(crewMember.GetNameModified(12, true), crewMember.aiChar.GetImage(), false);
    }

    private void Show(string text, Sprite sprite, bool justUnlocked)
    {
        Transform nameT = transform.Find("Name");
        if (nameT != null)
        {
            nameT.GetComponent<Text>().text = text;
        }
        Transform imageT = transform.Find("Image");
        if (imageT != null)
        {
            imageT.GetComponent<Image>().sprite = sprite;
        }
        Transform newT = transform.Find("New");
        if (newT != null)
        {
            newT.gameObject.SetActive(justUnlocked);
        }
    }

    public void Click()
    {
        if (onClick != null)
        {
            onClick(this);
        }
    }

    private bool ValidateTooltips()
    {
        // The lookup runs only while tooltip is null, so once found both are cached. tooltip2 may
        // stay null, and then the ship and crew branches show nothing.
        if (tooltip == null)
        {
            GameObject canvas = GameObject.FindGameObjectWithTag("MainCanvas");
            if (canvas == null)
            {
                return false;
            }
            Transform t = canvas.transform.Find("Tooltip");
            Transform t2 = canvas.transform.Find("Tooltip2");
            tooltip = t != null ? t.GetComponent<Tooltip>() : null;
            tooltip2 = t2 != null ? t2.GetComponent<Tooltip>() : null;
        }
        // Only tooltip is required here. The perk branch uses it alone, while the ship and crew
        // branches also check tooltip2.
        return tooltip != null;
    }

    public void MouseEnter()
    {
        if (!ValidateTooltips())
        {
            return;
        }
        if (perk != null)
        {
            tooltip.sprite = perk.sprite;
            tooltip.showExtras = false;
            tooltip.showImageText = false;
            string text = "<size=16><b>" + perk.Name() + "</b></size>\n" + ColorSys.gray + perk.Type() + "</color>\n\n" + perk.Description();
            tooltip.ShowItem(text, false, false);
        }
        else if (shipModel != null && tooltip2 != null)
        {
            GenericCargoItem item = new GenericCargoItem(ItemEntry.ENTRY_SHIP, shipModel.id, shipModel.rarity);
            // Compared with the ship chosen in the setup (the hovered one while none is) or the ship flown.
            NewGameSetupControl setup = GetComponentInParent<NewGameSetupControl>();
            // A positive id means a ship is chosen or flown, and ShipDB.GetModel gives the model
            // to compare against.
            int current = setup != null ? setup.newGameSetup.shipID : GameData.data.spaceShipData.shipModelID;
            ShipModelData now = current > 0 ? ShipDB.GetModel(current) : shipModel;
            Tooltip.ShowTooltipGlobal(item, new GenericCargoItem(ItemEntry.ENTRY_SHIP, now.id, now.rarity), tooltip, tooltip2);
        }
        else if (crewMember != null && tooltip2 != null)
        {
            // A crew member has nothing to compare with, so the second item is null.
            Tooltip.ShowTooltipGlobal(new GenericCargoItem(ItemEntry.ENTRY_CREW, crewMember.id, crewMember.rarity), null, tooltip, tooltip2);
        }
    }

    public void MouseExit()
    {
        // Both tooltips are hidden by deactivating their objects and nothing is cleared, so the
        // next hover overwrites them.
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
