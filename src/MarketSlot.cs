using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One offer row of the station market: its button opens the input dialog to buy; hovering shows
/// the item's tooltip.
/// </summary>
public class MarketSlot : MonoBehaviour {

    private int index;
    private GenericCargoItem gci;

    public void Setup(int index, GenericCargoItem gci, string text) {
        this.index = index;
        this.gci = gci;
        transform.Find("Name").GetComponent<Text>().text = text;
    }

    public void Buy() {
        InputDialog.inst.Open(0, index);
    }

    public void SlotMouseEnter() {
        Inventory.ShowItemTooltip(gci);
    }

    public void SlotMouseExit() {
        Inventory.HideItemTooltip();
    }
}
