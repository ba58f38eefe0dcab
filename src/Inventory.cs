using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The inventory panel: the ship's cargo and, while docked, the stock kept at that station.
/// Selling, loading, unloading and jettisoning are confirmed through the input dialog, which
/// holds the chosen cargo index in refIndex. The panel shows while its "Panel" child is active; its
/// rows' buttons open that dialog. While docked a carried weapon or device is installed on the ship
/// and an installed one (listed under installedContent) removed into the hold.
/// </summary>
public class Inventory : MonoBehaviour {

    public static Inventory instance;

    /// <summary>
    /// The station the player is docked at, set by the docking screen; null in space. The open
    /// panel's rows follow it.
    /// </summary>
    public Station currStation {
        get { return dockedStation; }
        set { dockedStation = value; RefreshIfOpen(null, true, true); }
    }
    private Station dockedStation;

    public bool inStation {
        get { return currStation != null; }
    }

    public Transform cargoContent;
    public Transform stationContent;
    public Transform installedContent;
    public GameObject slotPrefab;

    private GameObject panel;
    private Text cargoText;
    private Text stationText;
    private Text creditsText;
    private CargoSystem cs;
    private CargoItem selectedItem;

    void Awake() {
        if (instance == null) {
            instance = this;
        }
        panel = transform.Find("Panel").gameObject;
        cargoText = panel.transform.Find("CargoText").GetComponent<Text>();
        stationText = panel.transform.Find("StationText").GetComponent<Text>();
        creditsText = panel.transform.Find("CreditsText").GetComponent<Text>();
    }

    private CargoSystem PlayerCargo {
        get {
            if (cs == null) cs = GameObject.FindGameObjectWithTag("Player").GetComponent<CargoSystem>();
            return cs;
        }
    }

    private CargoItem ChosenItem() {
        int index = InputDialog.inst.refIndex;
        List<CargoItem> cargo = PlayerCargo.cargo;
        if (index < 0 || index >= cargo.Count) return null;
        return cargo[index];
    }

    /// <summary>
    /// Sells up to qnt units of the chosen stack (carried or stored here) to the docked station;
    /// they join its market. Ships, crew and quest packages cannot be sold.
    /// </summary>
    public void SellCargoItem(int qnt) {
        CargoItem ci = ChosenItem();
        if (ci == null || !inStation || !currStation.hasMarket || currStation.market == null) return;
        if (ci.stockStationID != -1 && ci.stockStationID != currStation.id) return;
        if (ci.itemType > ItemEntry.ENTRY_ITEM) return;
        if (ci.itemType == ItemEntry.ENTRY_ITEM && ItemDB.GetItem(ci.itemID).type == ItemType.Package) return;

        if (qnt > ci.qnt) qnt = ci.qnt;
        SpaceShip ss = PlayerCargo.GetComponent<SpaceShip>();
        float unitPrice = MarketSystem.GetSellPrice(currStation, ci.itemType, ci.itemID, ci.rarity, ss);

        PlayerCargo.credits += unitPrice * qnt;
        // Trade XP: one a credit of profit over the price paid.
        if (ci.pricePaid > 0 && unitPrice > ci.pricePaid) PChar.EarnXP((unitPrice - ci.pricePaid) * qnt, 5, -1);
        RemoveFromStack(ci, qnt);

        // Offered again at the station's price, or at the plain value when it had no offer.
        MarketSystem.AddOffer(currStation.market, ci.itemType, ci.itemID, ci.rarity, qnt, MarketSystem.GetBaseValue(ci.itemType, ci.itemID, ci.rarity));
        MarketSystem.SortMarket(currStation.market);
        Market market = FindObjectOfType<Market>();
        if (market != null) market.Refresh();

        SoundSys.PlaySound(21, true); // cash
        RefreshIfOpen(null, true, true);
    }

    /// <summary>
    /// A stack in the ship is unloaded into the docked station's stock; a stack stored here is
    /// loaded into the ship, as much as fits.
    /// </summary>
    public void LoadUnloadX(int qnt) {
        CargoItem ci = ChosenItem();
        if (ci == null || !inStation || ci.itemType == ItemEntry.ENTRY_SHIP) return;
        if (qnt > ci.qnt) qnt = ci.qnt;

        int destination;
        if (ci.stockStationID == -1) {
            destination = currStation.id;
        } else if (ci.stockStationID == currStation.id) {
            destination = -1;
            qnt = Mathf.Min(qnt, PlayerCargo.UnitsThatFit(ci.itemType, ci.itemID));
            if (qnt <= 0) {
                SoundSys.PlaySound(3, true); // error: no room
                return;
            }
        } else {
            return;
        }

        RemoveFromStack(ci, qnt);
        PlayerCargo.StoreItem(ci.itemType, ci.itemID, ci.rarity, qnt, ci.pricePaid, destination, ci.shipLoadoutID, ci.extraData);
        RefreshIfOpen(null, true, true);
    }

    /// <summary>
    /// Throws up to qnt units of a carried stack out of the airlock.
    /// </summary>
    public void JettisonItem(int qnt) {
        CargoItem ci = ChosenItem();
        if (ci == null || ci.stockStationID != -1 || ci.itemType == ItemEntry.ENTRY_SHIP) return;
        if (qnt > ci.qnt) qnt = ci.qnt;

        PlayerCargo.AirlockItem(ci.itemType, ci.itemID, ci.rarity, qnt, ci.pricePaid, 20f, ci.shipLoadoutID, ci.extraData);
        RemoveFromStack(ci, qnt);
        RefreshIfOpen(null, true, true);
    }

    /// <summary>
    /// Installs one weapon or device of a carried stack on the ship when the ship's rules allow it:
    /// room on the least used weapon slot or in the equipment space (a drone bay counts the hangar),
    /// the ship class, the item and tech level (as the tooltip marks them), the reputation, and no
    /// unique effect installed unless the device replaces it (the replaced one goes to the hold).
    /// A refusal shows why.
    /// </summary>
    public void Install(CargoItem ci) {
        SpaceShip ss = PlayerCargo.GetComponent<SpaceShip>();
        GameDataInfo data = GameData.data;
        string refusal = null;
        if (ci.itemType == 1) {
            float space = data.weaponList[ci.itemID].space;
            sbyte slot = ss.GetLeastUsedWeaponSlot(space, ss.shipData.GetShipModelData(), -1);
            // A new weapon takes the primary fire key, or the secondary when a weapon already has it.
            KeyCode key = ss.shipData.weapons.Exists(w => w.key == KeyCode.Mouse0) ? KeyCode.Mouse1 : KeyCode.Mouse0;
            if (data.CheckWeaponSpace() < space || ss.shipData.GetFreeSpaceOnWeaponsOnSlot(slot) < space) refusal = Lang.Get(6, 98, Lang.Get(5, 151)); // Weapon space is full.
            else data.EquipWeapon(ci.itemID, slot, key, ci.rarity);
        } else {
            Equipment e = EquipmentDB.GetEquipment(ci.itemID);
            InstalledEquipment unique = e.effects.Exists(f => f.uniqueLevel > 0) ? ss.shipData.GetUniqueEquipmentInstalled(e) : null;
            if (ss.shipClass < (int)e.minShipClass) refusal = Lang.Get(5, 178, e.minShipClass.ToString());
            else if (!PChar.CanEquipItem(e.itemLevel, e.TechLevel(ci.rarity))) refusal = Lang.Get(0, 87) + ": " + e.TechLevel(ci.rarity);
            else if (!e.CheckReputationRequisite()) refusal = Lang.Get(5, 117) + " " + FactionDB.GetFaction(e.repReq.factionIndex).factionName + ": " + (TFactionRelation)e.repReq.repNeeded;
            else if (unique != null && !e.uniqueReplacement) refusal = Lang.Get(5, 176);
            else if (data.CheckEquipmentSpace(unique, ss.stats.modelData, e.IsDrone) < e.space) refusal = Lang.Get(6, 98, Lang.Get(5, 333)); // Equipment space is full.
            else {
                if (unique != null) TakeOff(2, ss.shipData.equipments.IndexOf(unique));
                data.InstallEquipment(e, ci.rarity, GameOptions.defaultKeys.GetKey(e.id));
            }
        }
        if (refusal != null) {
            InfoPanelControl.inst.ShowWarning(refusal, 1, true);
            return;
        }
        RemoveFromStack(ci, 1);
        RebuildShip(ss);
    }

    /// <summary>
    /// Takes one installed weapon (itemType 1) or device (2), at index in the ship's list, back into the hold.
    /// </summary>
    public void Uninstall(int itemType, int index) {
        TakeOff(itemType, index);
        RebuildShip(PlayerCargo.GetComponent<SpaceShip>());
    }

    private void TakeOff(int itemType, int index) {
        SpaceShipData sd = GameData.data.spaceShipData;
        if (itemType == 1) {
            PlayerCargo.StoreItem(1, sd.weapons[index].weaponIndex, sd.weapons[index].rarity);
            sd.weapons.RemoveAt(index);
            return;
        }
        InstalledEquipment ie = sd.equipments[index];
        PlayerCargo.StoreItem(2, ie.equipmentID, ie.rarity);
        if (--ie.qnt <= 0) sd.equipments.Remove(ie);
    }

    // The ship rebuilt from its data at once (stats, weapons, active devices); what no longer fits goes to the hold.
    private void RebuildShip(SpaceShip ss) {
        ss.changeActiveEquipment = true;
        ss.GetComponent<PlayerControl>().CalculateShip(true);
        ss.VerifyShipCargoAndEquipment();
        RefreshIfOpen(null, true, true);
    }

    private void RemoveFromStack(CargoItem ci, int qnt) {
        ci.qnt -= qnt;
        if (ci.qnt <= 0) PlayerCargo.cargo.Remove(ci);
    }

    /// <summary>
    /// Shows the panel with the current lists.
    /// </summary>
    public void Open() {
        panel.SetActive(true);
        RefreshIfOpen(null, true, true);
    }

    public void Close() {
        HideItemTooltip();
        panel.SetActive(false);
    }

    /// <summary>
    /// Rewrites the shown lists when the panel is open: one row (CargoSlot) per stack carried, per
    /// weapon and device installed and, while docked, per stack stored at this station. selectItem,
    /// when given, is marked as the chosen entry.
    /// </summary>
    public void RefreshIfOpen(CargoItem selectItem, bool refreshShip, bool refreshStation) {
        if (selectItem != null) selectedItem = selectItem;
        if (panel == null || !panel.activeSelf) return;

        CargoSystem cargoSys = PlayerCargo;
        SpaceShip ss = cargoSys.GetComponent<SpaceShip>();

        if (refreshShip) {
            cargoText.text = cargoSys.GetUsedCargoSpace().ToString("0.##") + " / " + cargoSys.cargoSpace;
            ListStacks(cargoSys.cargo, -1, ss, cargoContent);
            ListInstalled(ss.shipData);
        }
        if (refreshStation) {
            stationText.text = inStation ? currStation.stationName : string.Empty;
            ListStacks(cargoSys.cargo, inStation ? currStation.id : -2, ss, stationContent);
        }
        creditsText.text = MarketSystem.GetSimplePriceString(cargoSys.credits, false);
    }

    private void ListStacks(List<CargoItem> cargo, int stockStationID, SpaceShip ss, Transform content) {
        ClearRows(content);
        for (int i = 0; i < cargo.Count; i++) {
            CargoItem c = cargo[i];
            if (c.stockStationID != stockStationID) continue;
            GenericCargoItem gci = new GenericCargoItem(c.itemType, c.itemID, c.rarity, ss, c, currStation, c.extraData);
            string text = (c == selectedItem ? "> " : "") + (c.qnt > 1 ? "(" + c.qnt + ") " : "") + gci.name;
            Instantiate(slotPrefab, content).GetComponent<CargoSlot>().Setup(i, c, gci, text, inStation);
        }
    }

    // Installed rows name the key of a weapon or a switched device; Remove shows while docked, not for a permanent device.
    private void ListInstalled(SpaceShipData sd) {
        ClearRows(installedContent);
        for (int i = 0; i < sd.weapons.Count; i++) {
            AddInstalledRow(1, i, sd.weapons[i].weaponIndex, sd.weapons[i].rarity, 1, sd.weapons[i].key, inStation);
        }
        for (int i = 0; i < sd.equipments.Count; i++) {
            InstalledEquipment ie = sd.equipments[i];
            Equipment e = EquipmentDB.GetEquipment(ie.equipmentID);
            AddInstalledRow(2, i, ie.equipmentID, ie.rarity, ie.qnt, e.activated ? ie.buttonCode : KeyCode.None, inStation && !e.permanent);
        }
    }

    private void AddInstalledRow(int itemType, int index, int itemID, int rarity, int qnt, KeyCode key, bool removable) {
        GenericCargoItem gci = new GenericCargoItem(itemType, itemID, rarity);
        string text = (qnt > 1 ? "(" + qnt + ") " : "") + gci.name + (key != KeyCode.None ? " [" + PChar.ModifyKey(key) + "]" : "");
        Instantiate(slotPrefab, installedContent).GetComponent<CargoSlot>().SetupInstalled(index, gci, text, removable);
    }

    /// <summary>
    /// Takes a list's rows away at once (Destroy only ends them with the frame), so it can be filled anew.
    /// </summary>
    public static void ClearRows(Transform content) {
        for (int i = content.childCount - 1; i >= 0; i--) {
            GameObject row = content.GetChild(i).gameObject;
            row.transform.SetParent(null);
            Destroy(row);
        }
    }

    /// <summary>
    /// The item's tooltip, beside the installed equipment of its kind (none when there is none) or the current ship.
    /// </summary>
    public static void ShowItemTooltip(GenericCargoItem gci) {
        Transform canvas = GameObject.FindGameObjectWithTag("MainCanvas").transform;
        SpaceShip ss = GameObject.FindGameObjectWithTag("Player").GetComponent<SpaceShip>();
        GenericCargoItem installed = null;
        if (gci.itemType == 2) {
            // Of the same kind: the same main effect (the type is Equipment for nearly every device).
            int kind = EquipmentDB.GetEquipment(gci.itemID).effects[0].type;
            InstalledEquipment ie = ss.shipData.equipments.Find(e => EquipmentDB.GetEquipment(e.equipmentID).effects[0].type == kind);
            if (ie != null) installed = new GenericCargoItem(2, ie.equipmentID, ie.rarity);
        }
        if (gci.itemType == ItemEntry.ENTRY_SHIP) installed = new GenericCargoItem(ItemEntry.ENTRY_SHIP, ss.shipData.shipModelID, 0);
        Tooltip.ShowTooltipGlobal(gci, installed, canvas.Find("Tooltip").GetComponent<Tooltip>(), canvas.Find("Tooltip2").GetComponent<Tooltip>());
    }

    public static void HideItemTooltip() {
        Transform canvas = GameObject.FindGameObjectWithTag("MainCanvas").transform;
        canvas.Find("Tooltip").gameObject.SetActive(false);
        canvas.Find("Tooltip2").gameObject.SetActive(false);
    }
}
