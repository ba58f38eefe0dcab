using UnityEngine;

/// <summary>
/// The market panel of the docked station (on StationDocking/MarketPanel). Buying is confirmed
/// through the input dialog, which holds the chosen offer index in refIndex. While the player is
/// docked it lists one row (MarketSlot) per offer under content; a row's button opens the dialog.
/// </summary>
public class Market : MonoBehaviour {

    public Transform content;
    public GameObject slotPrefab;

    private CargoSystem cs;
    private Station shownStation;

    private CargoSystem PlayerCargo {
        get {
            if (cs == null) cs = GameObject.FindGameObjectWithTag("Player").GetComponent<CargoSystem>();
            return cs;
        }
    }

    /// <summary>
    /// Lists the offers of the station the player docked at (DockingUI.Dock); none after the launch.
    /// </summary>
    public void Show(Station station) {
        shownStation = station;
        Refresh();
    }

    public void Refresh() {
        Inventory.ClearRows(content);
        if (shownStation == null || shownStation.market == null) return;
        SpaceShip ss = PlayerCargo.GetComponent<SpaceShip>();
        for (int i = 0; i < shownStation.market.Count; i++) {
            MarketItem mi = shownStation.market[i];
            GenericCargoItem gci = new GenericCargoItem(mi.itemType, mi.itemID, mi.rarity, ss, null, shownStation, null);
            string text = "(" + mi.qnt + ") " + gci.name + "  " + MarketSystem.GetSimplePriceString(MarketSystem.GetBuyPrice(mi, ss), true);
            Instantiate(slotPrefab, content).GetComponent<MarketSlot>().Setup(i, gci, text);
        }
    }

    /// <summary>
    /// Buys up to qnt units of the chosen offer, as many as the credits pay for. They go into the
    /// ship, or into the station stock when the ship has no room for them all.
    /// </summary>
    public void BuyMarketItem(int qnt) {
        DockingUI dockingUI = GetComponentInParent<DockingUI>();
        Station station = dockingUI != null ? dockingUI.station : null;
        int index = InputDialog.inst.refIndex;
        if (station == null || station.market == null || index < 0 || index >= station.market.Count) return;

        MarketItem mi = station.market[index];
        CargoSystem cargo = PlayerCargo;
        SpaceShip ss = cargo.GetComponent<SpaceShip>();

        float unitPrice = MarketSystem.GetBuyPrice(mi, ss);
        if (qnt > mi.qnt) qnt = mi.qnt;
        if (unitPrice > 0 && cargo.credits < unitPrice * qnt) qnt = Mathf.FloorToInt(cargo.credits / unitPrice);
        if (qnt <= 0) {
            SoundSys.PlaySound(3, true); // error
            return;
        }

        int stockStationID = cargo.UnitsThatFit(mi.itemType, mi.itemID) >= qnt ? -1 : station.id;

        cargo.credits -= unitPrice * qnt;
        cargo.StoreItem(mi.itemType, mi.itemID, mi.rarity, qnt, unitPrice, stockStationID);
        mi.qnt -= qnt;
        if (mi.qnt <= 0) station.market.RemoveAt(index);
        if (mi.itemType == 1 || mi.itemType == 2) GameData.data.AddDeed("BoughtEquipmentOrShip");

        SoundSys.PlaySound(21, true); // cash
        Refresh();
        if (Inventory.instance != null) Inventory.instance.RefreshIfOpen(null, true, true);
    }
}
