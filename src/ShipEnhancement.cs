using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ship enhancement panel, beside WeaponCrafting and BlueprintCrafting on the workshop object.
/// Lists the enhancements on the player's ship (with free slots) and the ones that can be made;
/// making one costs the materials Crafting asks for its rank plus gear charges.
/// </summary>
public class ShipEnhancement : MonoBehaviour {

    public GameObject enhancementSlot; // prefab with a ShipEnhancementSlot
    public GameObject installedSlot; // the same for the installed rows, whose button asks before removing
    public int maxEnhancements = 3;

    private GameObject mainPanel;
    private Transform installedPanel;
    private Transform availablePanel;
    private CargoSystem cs;
    private bool isSetup;

    // Done on first use, like BlueprintCrafting: the workshop object may be off before Start.
    private void Setup() {
        if (isSetup) return;
        isSetup = true;

        mainPanel = transform.Find("ShipEnhancement").gameObject;
        installedPanel = mainPanel.transform.Find("Installed");
        availablePanel = mainPanel.transform.Find("Available");
        cs = GameObject.FindGameObjectWithTag("Player").GetComponent<CargoSystem>();
    }

    private SpaceShip PlayerShip {
        get { return cs.GetComponent<SpaceShip>(); }
    }

    public void Open() {
        Setup();
        mainPanel.SetActive(true);
        transform.Find("Weapons").gameObject.SetActive(false);
        BlueprintCrafting blueprintCrafting = GetComponent<BlueprintCrafting>();
        if (blueprintCrafting != null) blueprintCrafting.Close();
        Refresh();
    }

    public void Close() {
        Setup();
        mainPanel.SetActive(false);
    }

    /// <summary>
    /// Makes and installs an enhancement on the player's ship when a slot is free, it is not on
    /// the ship yet, and the materials (ship cargo or this station's storage) and gear charges are
    /// there.
    /// </summary>
    public void SelectShipBonus(int shipBonusID) {
        Setup();
        ShipBonus bonus = ShipBonusDB.Get(shipBonusID);
        SpaceShipData shipData = PlayerShip.shipData;
        if (bonus == null) return;
        if (shipData.enhancements == null) shipData.enhancements = new List<int>();
        if (shipData.enhancements.Contains(shipBonusID) || shipData.enhancements.Count >= maxEnhancements) return;

        int inventoryID = StationID();
        List<CraftMaterial> mats = Crafting.GetShipBonusCraftingMaterials(bonus);
        int gearCharges = Crafting.GetShipBonusCraftingCostWithGearCharges(bonus);
        bool enough = shipData.gearChargeCount >= gearCharges;
        foreach (CraftMaterial mat in mats) {
            if (cs.CheckCargoItemQuantity(3, mat.itemID, inventoryID, true) < mat.quantity) enough = false;
        }
        if (!enough) {
            InfoPanelControl.inst.ShowWarning(Lang.Get(5, 379), 1, true); // You don't have the resources for this task.
            return;
        }

        foreach (CraftMaterial mat in mats) cs.ConsumeItem(3, mat.itemID, mat.quantity, inventoryID);
        shipData.gearChargeCount -= gearCharges;
        shipData.enhancements.Add(shipBonusID);

        PlayerShip.GetShipModel();
        Refresh();
    }

    /// <summary>
    /// Takes an enhancement off the player's ship; it is lost.
    /// </summary>
    public void RemoveEnhancementFromShipModel(int shipBonusID) {
        Setup();
        SpaceShipData shipData = PlayerShip.shipData;
        if (shipData.enhancements == null || !shipData.enhancements.Remove(shipBonusID)) return;

        PlayerShip.GetShipModel();
        Refresh();
    }

    private int StationID() {
        DockingUI dockingUI = transform.parent.GetComponent<DockingUI>();
        return dockingUI != null && dockingUI.station != null ? dockingUI.station.id : -1;
    }

    // Installed rows (mode 0, with free slots as -1) and the enhancements that can be made (mode 1).
    private void Refresh() {
        List<int> installed = PlayerShip.shipData.enhancements ?? new List<int>();
        List<int> rows = new List<int>(installed);
        while (rows.Count < maxEnhancements) rows.Add(-1);
        FillPanel(installedPanel, rows, 0, installedSlot);

        List<int> available = new List<int>();
        for (int id = 0; ShipBonusDB.Get(id) != null; id++) {
            ShipBonus b = ShipBonusDB.Get(id);
            if (b.isEnhancement && !installed.Contains(id)) available.Add(id);
        }
        FillPanel(availablePanel, available, 1, enhancementSlot);
    }

    private void FillPanel(Transform panel, List<int> ids, int mode, GameObject slotPrefab) {
        if (panel == null) return;
        for (int i = 0; i < ids.Count; i++) {
            if (i >= panel.childCount) Instantiate(slotPrefab, panel);
            Transform row = panel.GetChild(i);
            row.gameObject.SetActive(true);
            row.GetComponent<ShipEnhancementSlot>().Setup(ids[i], mode, this);
        }
        for (int i = ids.Count; i < panel.childCount; i++) panel.GetChild(i).gameObject.SetActive(false);
    }
}
