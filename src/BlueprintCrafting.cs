using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Blueprint crafting panel, beside WeaponCrafting and ShipEnhancement on the workshop object.
/// Shows the chosen blueprint and the materials it needs, one CraftingMaterialSlot row each.
/// </summary>
public class BlueprintCrafting : MonoBehaviour {

    public GameObject materialSlot;

    [HideInInspector] public CargoSystem cs;
    [HideInInspector] public Inventory inventory;

    public bool isActive {
        get {
            Setup();
            return mainPanel.activeSelf;
        }
    }

    private GameObject mainPanel;
    private Transform materialsPanel;
    private Transform knownPanel;
    private Text infoText;
    private Tooltip tooltip, tooltip2;
    private GenericCargoItem selected;
    private int tier = 1;
    private bool isSetup;

    // Done on first use: WeaponCrafting switches this object off in its Start, so Start here may
    // not have run before the panel is used.
    private void Setup() {
        if (isSetup) return;
        isSetup = true;

        mainPanel = transform.Find("Blueprints").gameObject;
        materialsPanel = mainPanel.transform.Find("Materials");
        knownPanel = mainPanel.transform.Find("Known");
        infoText = mainPanel.transform.Find("Info").GetComponent<Text>();

        Transform ui = transform.parent.parent;
        tooltip = ui.Find("Tooltip").GetComponent<Tooltip>();
        Transform t2 = ui.Find("Tooltip2");
        tooltip2 = t2 != null ? t2.GetComponent<Tooltip>() : tooltip;

        cs = GameObject.FindGameObjectWithTag("Player").GetComponent<CargoSystem>();
        inventory = Inventory.instance;
    }

    public void Open() {
        Setup();
        mainPanel.SetActive(true);
        transform.Find("Weapons").gameObject.SetActive(false);
        ShipEnhancement shipEnhancement = GetComponent<ShipEnhancement>();
        if (shipEnhancement != null) shipEnhancement.Close();

        // One row per item blueprint the pilot has learned; a row's click (CraftingMaterialSlot.SlotClick) chooses it.
        List<Blueprint> known = PChar.Char.blueprints.FindAll(b => b.itemType == ItemEntry.ENTRY_ITEM && b.level >= 1);
        ShowRows(knownPanel, known.ConvertAll(b => new CraftMaterial(b.itemID, 1)));
        if (selected != null) SelectBlueprint(selected, false);
    }

    public void Close() {
        Setup();
        mainPanel.SetActive(false);
        DeactivateTooltip();
    }

    /// <summary>
    /// Shows a blueprint and its materials. Multi-level blueprints craft at a tier up to their
    /// level; higher tiers need extra components. resetTier starts at the highest tier, otherwise
    /// the current tier is kept where the blueprint allows it.
    /// </summary>
    public void SelectBlueprint(GenericCargoItem genItem, bool resetTier) {
        Setup();
        selected = genItem;

        Blueprint bp = PChar.Char.GetBlueprint(genItem.itemType, genItem.itemID, true);
        int maxTier = 1;
        if (bp != null && bp.hasMultiLevel) maxTier = Mathf.Clamp(bp.level, 1, 4);
        if (resetTier || tier > maxTier || tier < 1) tier = maxTier;

        string text = genItem.str;
        if (bp != null && genItem.itemType == 1) text += "\n\n" + bp.GetProgress(); // items and devices show it in their info already
        infoText.text = text;

        ShowRows(materialsPanel, GetMaterials(genItem, tier));
    }

    /// <summary>
    /// Crafts the chosen blueprint at the shown tier: the materials are taken from the ship and the
    /// stock kept at this station, the item is stored (multi-level blueprints make the tier's
    /// rarity; ones whose level affects yield make a unit per level) and the blueprint progresses.
    /// </summary>
    public void Craft() {
        Setup();
        Blueprint bp = selected != null ? PChar.Char.GetBlueprint(selected.itemType, selected.itemID, true) : null;
        if (bp == null) return;
        int stationID = inventory != null && inventory.currStation != null ? inventory.currStation.id : -1;
        List<CraftMaterial> mats = GetMaterials(selected, tier);
        for (int i = 0; i < mats.Count; i++) {
            if (cs.CheckCargoItemQuantity(ItemEntry.ENTRY_ITEM, mats[i].itemID, stationID, stationID >= 0) < mats[i].quantity) {
                SoundSys.PlaySound(SoundID.Error, true);
                return;
            }
        }
        for (int i = 0; i < mats.Count; i++) {
            cs.ConsumeItem(ItemEntry.ENTRY_ITEM, mats[i].itemID, mats[i].quantity, stationID);
        }

        int rarity = bp.hasMultiLevel ? tier : selected.rarity;
        int units = bp.levelAffectsYield ? bp.level : 1;
        int stock = cs.UnitsThatFit(selected.itemType, selected.itemID) >= units ? -1 : stationID;
        cs.StoreItem(selected.itemType, selected.itemID, rarity, units, 0, stock);
        PChar.Char.AddBlueprint(selected.itemType, selected.itemID, 0.1f);
        SoundSys.PlaySound(SoundID.Loot, true);
        SelectBlueprint(new GenericCargoItem(selected.itemType, selected.itemID, selected.rarity), false); // its text with the new progress
        if (inventory != null) inventory.RefreshIfOpen(null, true, true);
    }

    private List<CraftMaterial> GetMaterials(GenericCargoItem genItem, int craftTier) {
        List<CraftMaterial> mats = new List<CraftMaterial>();
        List<CraftMaterial> recipe = null;
        switch (genItem.itemType) {
            case 1: recipe = GameData.data.weaponList[genItem.itemID].materials; break;
            case 2: recipe = EquipmentDB.GetEquipment(genItem.itemID).GetCraftingMaterials(); break;
            case ItemEntry.ENTRY_ITEM: recipe = ItemDB.GetItem(genItem.itemID).craftingMaterials; break;
        }
        if (recipe != null) {
            for (int i = 0; i < recipe.Count; i++) {
                Crafting.AddMaterialToList(recipe[i].itemID, recipe[i].quantity, mats);
            }
        }
        Crafting.AddComponentsForExtraTier(craftTier, genItem, mats);
        return mats;
    }

    private void ShowRows(Transform panel, List<CraftMaterial> mats) {
        int i = 0;
        for (; i < mats.Count; i++) {
            GameObject row;
            if (i < panel.childCount) {
                row = panel.GetChild(i).gameObject;
            } else {
                row = Instantiate(materialSlot, panel);
            }
            row.SetActive(true);
            row.GetComponent<CraftingMaterialSlot>().Setup(ItemDB.GetItem(mats[i].itemID), mats[i].quantity, this);
        }
        for (; i < panel.childCount; i++) {
            panel.GetChild(i).gameObject.SetActive(false);
        }
    }

    public void ActivateTooltip(GenericCargoItem genItem) {
        Setup();
        Tooltip.ShowTooltipGlobal(genItem, null, tooltip, tooltip2, null, null);
    }

    public void DeactivateTooltip() {
        if (tooltip != null) tooltip.gameObject.SetActive(false);
        if (tooltip2 != null) tooltip2.gameObject.SetActive(false);
    }
}
