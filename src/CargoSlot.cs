using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the inventory: a cargo stack carried or stored at the docked station, or a weapon or
/// device installed on the ship. Its buttons open the input dialog (sell, load or unload, jettison,
/// rename) or, for a crew member, the crew assign dialog; while docked they install a carried weapon
/// or device, or remove an installed one; hovering shows the item's tooltip.
/// </summary>
public class CargoSlot : MonoBehaviour {

    private int index;
    private CargoItem item;
    private GenericCargoItem gci;

    public void Setup(int index, CargoItem item, GenericCargoItem gci, string text, bool docked) {
        this.index = index;
        this.item = item;
        this.gci = gci;
        bool carried = item.stockStationID == -1;
        transform.Find("Name").GetComponent<Text>().text = text;
        transform.Find("BtnSell").gameObject.SetActive(docked);
        transform.Find("BtnLoad").gameObject.SetActive(docked);
        transform.Find("BtnJettison").gameObject.SetActive(carried);
        transform.Find("BtnRename").gameObject.SetActive(item.itemType == 1 || item.itemType == ItemEntry.ENTRY_CREW);
        transform.Find("BtnAssign").gameObject.SetActive(carried && item.itemType == ItemEntry.ENTRY_CREW);
        transform.Find("BtnInstall").gameObject.SetActive(docked && carried && (item.itemType == 1 || item.itemType == 2));
        transform.Find("BtnRemove").gameObject.SetActive(false);
    }

    /// <summary>
    /// An installed weapon or device, at index in the ship's list: only Remove, when removable.
    /// </summary>
    public void SetupInstalled(int index, GenericCargoItem gci, string text, bool removable) {
        this.index = index;
        this.gci = gci;
        transform.Find("Name").GetComponent<Text>().text = text;
        foreach (Transform child in transform) {
            if (child.name.StartsWith("Btn")) child.gameObject.SetActive(child.name == "BtnRemove" && removable);
        }
    }

    public void Install() {
        Inventory.instance.Install(item);
    }

    public void Remove() {
        Inventory.instance.Uninstall(gci.itemType, index);
    }

    public void Sell() {
        InputDialog.inst.Open(1, index);
    }

    /// <summary>
    /// A carried stack is unloaded into the station (mode 3), a stored one loaded (mode 2).
    /// </summary>
    public void LoadUnload() {
        InputDialog.inst.Open(item.stockStationID == -1 ? 3 : 2, index);
    }

    public void Jettison() {
        InputDialog.inst.Open(4, index);
    }

    /// <summary>
    /// Weapons are renamed by their index in the weapon list, crew members by their id.
    /// </summary>
    public void Rename() {
        InputDialog.inst.Open(item.itemType == ItemEntry.ENTRY_CREW ? 12 : 10, item.itemID);
    }

    public void AssignCrew() {
        Transform canvas = GameObject.FindGameObjectWithTag("MainCanvas").transform;
        canvas.Find("CrewAssignDialog").GetComponent<CrewAssignDialog>().Open(CrewDB.GetCrewMember(item.itemID));
    }

    public void SlotMouseEnter() {
        Inventory.ShowItemTooltip(gci);
    }

    public void SlotMouseExit() {
        Inventory.HideItemTooltip();
    }
}
