//Controls the slot created when the player docks at a Crew Facility to list available crew members.

using UnityEngine;
using UnityEngine.UI;

public class CrewHireSlot : MonoBehaviour
{
	public CrewMember crewMember;
	private DockingUI dockingUI;

	private Tooltip tooltip;
	private Tooltip tooltip2;

	private void Awake()
	{
		tooltip = GameObject.FindGameObjectWithTag("MainCanvas").transform.Find("Tooltip").GetComponent<Tooltip>();
		tooltip2 = GameObject.FindGameObjectWithTag("MainCanvas").transform.Find("Tooltip2").GetComponent<Tooltip>();
	}

	/// <summary>
	/// Set this crew members information.  Called from Docking Control.
	/// </summary>
	public void Setup(DockingUI dockingUI)
	{
		// A null crew member still fills the slot with an error text and empty price and
		// requirement.
		if (crewMember == null)
		{
			//If player has maximum crew, new crew becomes invalid (Docking Control was reset, retaining current hireable crew).
			transform.Find("Name").GetComponent<Text>().text = "CREW ERROR";
			transform.Find("Image").GetComponent<Image>().sprite = null;
			transform.Find("Price").GetComponent<Text>().text = "";
			transform.Find("Requirement").GetComponent<Text>().text = "";
		}
		else
		{
			transform.Find("Name").GetComponent<Text>().text = "<b>" + crewMember.GetNameModified(14, false) + " </b> [" + crewMember.aiChar.level + "]";
			transform.Find("Image").GetComponent<Image>().sprite = crewMember.aiChar.GetImage();
			transform.Find("Price").GetComponent<Text>().text = MarketSystem.GetSimplePriceString(crewMember.GetHirePrice(), true);
			transform.Find("Requirement").GetComponent<Text>().text = crewMember.GetRequirementString();
		}

		this.dockingUI = dockingUI;
	}

	/// <summary>
	/// A slot showing the error text has no crew member and shows no tooltip.
	/// </summary>
	public void ShowCrewInfo()
	{
		if (crewMember == null)
		{
			return;
		}
		Tooltip.ShowTooltipGlobal(new GenericCargoItem(ItemEntry.ENTRY_CREW, crewMember.id, crewMember.rarity), null, tooltip, tooltip2);
	}

	public void HideCrewInfo()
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

	public void HireCrew()
	{
		if (crewMember != null)
		{
			dockingUI.HireCrew(crewMember.id);
		}

		// Closes the tooltip, since hiring may remove this slot while it is shown.
		HideCrewInfo();
	}
}
