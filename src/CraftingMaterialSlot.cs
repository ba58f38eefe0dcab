/*
 * UI slot for one crafting material and its required quantity. Setup fills it from a
 * BlueprintCrafting owner, whose cargo system sets the quantity color, and clicks and hovers route
 * back to that owner to select a blueprint or show a tooltip.
 */
using UnityEngine;
using UnityEngine.UI;

public class CraftingMaterialSlot : MonoBehaviour
{
	public Item item;
	public int qnt;

	private BlueprintCrafting blueprintCrafting;

	private Text itemName;
	private Text qntText;
	private Image itemImage;
	private GameObject selectionImage;

	/// <summary>
	/// Setup relies on these child references, so Awake must run before it.
	/// </summary>
	private void Awake()
	{
		itemName = transform.Find("Button").Find("ItemName").GetComponent<Text>();
		qntText = transform.Find("Button").Find("Quantity").GetComponent<Text>();
		itemImage = transform.Find("Button").Find("Image").GetComponent<Image>();
		selectionImage = transform.Find("Button").Find("SelectImage").gameObject;
	}

	public void Setup(Item newItem, int newQnt, BlueprintCrafting newBCrafting)
	{
		item = newItem;
		qnt = newQnt;
		blueprintCrafting = newBCrafting;

		itemName.text = ItemDB.GetItemNameModified(item);

		//Check quantity.
		CargoSystem cs = blueprintCrafting.cs;
		int facilityID = -1;
		// With no current station, facilityID stays -1 and the cargo check is made with the
		// facility flag false.
		if (blueprintCrafting.inventory != null && blueprintCrafting.inventory.currStation != null)   //Just in case of old vehicle.
		{
			facilityID = blueprintCrafting.inventory.currStation.id;
		}

		string qntColor = ColorSys.infoNeg;
		// The quantity shows silver when enough is held, for example needing 3 with 4 in cargo;
		// otherwise it uses the negative info color.
		if (cs.CheckCargoItemQuantity(ItemEntry.ENTRY_ITEM, item.id, facilityID, facilityID >= 0) >= qnt)
		{
			qntColor = ColorSys.silver;
		}
		qntText.text = qntColor + "<b>" + qnt.ToString("0") + "</b></color>";

		itemImage.sprite = item.sprite;

		selectionImage.SetActive(false);
	}

	public void SlotClick()
	{
		// Only a craftable item with a player blueprint opens the crafting window and selects that
		// blueprint.
		if (item.craftable && PChar.Char.GetBlueprint(ItemEntry.ENTRY_ITEM, item.id, true) != null)
		{
			if (!blueprintCrafting.isActive)
			{
				blueprintCrafting.Open();
			}

			blueprintCrafting.SelectBlueprint(new GenericCargoItem(ItemEntry.ENTRY_ITEM, item.id, item.rarity), true);
		}
	}

	public void SlotMouseEnter()
	{
		blueprintCrafting.ActivateTooltip(new GenericCargoItem(ItemEntry.ENTRY_ITEM, item.id, item.rarity));
	}

	public void SlotMouseExit()
	{
		blueprintCrafting.DeactivateTooltip();
	}
}
