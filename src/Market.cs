using UnityEngine;

/// <summary>
/// The market panel of the docked station (on StationDocking/MarketPanel). Buying is confirmed
/// through the input dialog, which holds the chosen offer index in var1.
/// </summary>
public class Market : MonoBehaviour {

    private CargoSystem cs;

    private CargoSystem PlayerCargo {
        get {
            if (cs == null) cs = GameObject.FindGameObjectWithTag("Player").GetComponent<CargoSystem>();
            return cs;
        }
    }

    /// <summary>
    /// Buys up to qnt units of the chosen offer, as many as the credits pay for. They go into the
    /// ship, or into the station stock when the ship has no room for them all.
    /// </summary>
    public void BuyMarketItem(int qnt) {
        DockingUI dockingUI = GetComponentInParent<DockingUI>();
        Station station = dockingUI != null ? dockingUI.station : null;
        int index = InputDialog.inst.var1;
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

        SoundSys.PlaySound(21, true); // cash
        if (Inventory.instance != null) Inventory.instance.RefreshIfOpen(null, true, true);
    }
}
