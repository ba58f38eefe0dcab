using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The cargo hold of a ship: credits, carried items, items stored at stations, cargo and
/// passenger space. Picking up, jettisoning and dropping loot go through here.
/// </summary>
public class CargoSystem : MonoBehaviour {

    public float credits;
    public int cargoSpace;
    public int passengerSpace;
    /// <summary>
    /// Shared with SpaceShipData.cargo. Holds the ship's own cargo (stockStationID -1) and the
    /// items stored at stations (stockStationID = station id).
    /// </summary>
    public List<CargoItem> cargo = new List<CargoItem>();
    public List<ExtraItemCargoSpace> extraItemSpace = new List<ExtraItemCargoSpace>();

    private SpaceShip ss;

    private SpaceShip Ship {
        get {
            if (ss == null) ss = GetComponent<SpaceShip>();
            return ss;
        }
    }

    /// <summary>
    /// Adds to a matching stack (same item, rarity and place, no extra data), averaging the price
    /// paid; otherwise starts a new stack. Space is not checked here.
    /// </summary>
    public void StoreItem(int itemType, int itemID, int rarity, int qnt = 1, float pricePaid = 0, int stockStationID = -1, int shipLoadoutID = -1, CI_Data extraData = null) {
        if (qnt <= 0) return;
        // A blueprint (item 54) entering the player's hold teaches the player its blueprint.
        CI_Data_Blueprint bpData = extraData as CI_Data_Blueprint;
        if (itemType == ItemEntry.ENTRY_ITEM && itemID == 54 && bpData != null && stockStationID == -1 && CompareTag("Player")) {
            PChar.Char.AddBlueprint(bpData.itemType, bpData.itemID, qnt);
            SideInfo.AddMsg(Lang.Get(3, 108) + ": " + bpData.genItem.name);
            return;
        }

        bool stackable = itemType <= ItemEntry.ENTRY_ITEM && extraData == null && shipLoadoutID == -1;
        if (stackable) {
            for (int i = 0; i < cargo.Count; i++) {
                CargoItem c = cargo[i];
                if (c.itemType == itemType && c.itemID == itemID && c.rarity == rarity && c.stockStationID == stockStationID
                    && c.extraData == null && c.shipLoadoutID == -1) {
                    c.pricePaid = (c.pricePaid * c.qnt + pricePaid * qnt) / (c.qnt + qnt);
                    c.qnt += qnt;
                    return;
                }
            }
        }

        CargoItem ci = new CargoItem();
        ci.itemType = itemType;
        ci.itemID = itemID;
        ci.rarity = rarity;
        ci.qnt = qnt;
        ci.pricePaid = pricePaid;
        ci.stockStationID = stockStationID;
        ci.shipLoadoutID = shipLoadoutID;
        ci.extraData = extraData;
        cargo.Add(ci);
    }

    /// <summary>
    /// Space used by the ship's own cargo. Space set aside for an item by equipment is filled by
    /// that item first and is not counted.
    /// </summary>
    public float GetUsedCargoSpace() {
        float used = 0;
        for (int i = 0; i < cargo.Count; i++) {
            if (cargo[i].stockStationID != -1) continue;
            used += GenericCargoItem.GetSpace(cargo[i].itemType, cargo[i].itemID, Ship) * cargo[i].qnt;
        }
        for (int i = 0; i < extraItemSpace.Count; i++) {
            used -= Mathf.Min(ItemSpaceUsed(extraItemSpace[i].itemID), extraItemSpace[i].space);
        }
        return used;
    }

    /// <summary>
    /// Free cargo space, or free passenger seats when passengers is true (crew members in cargo
    /// are passengers).
    /// </summary>
    public float FreeSpace(bool passengers) {
        if (passengers) {
            int aboard = 0;
            for (int i = 0; i < cargo.Count; i++) {
                if (cargo[i].itemType == ItemEntry.ENTRY_CREW && cargo[i].stockStationID == -1) aboard += cargo[i].qnt;
            }
            return passengerSpace - aboard;
        }
        return cargoSpace - GetUsedCargoSpace();
    }

    /// <summary>
    /// How many units of one item fit in the ship: free space plus what is left of the space set
    /// aside for that item. Items without space always fit.
    /// </summary>
    internal int UnitsThatFit(int itemType, int itemID) {
        if (itemType == ItemEntry.ENTRY_CREW) {
            return Mathf.Max(0, Mathf.FloorToInt(FreeSpace(true)));
        }
        float unit = GenericCargoItem.GetSpace(itemType, itemID, Ship);
        if (unit <= 0) return int.MaxValue;

        float free = FreeSpace(false);
        if (itemType == ItemEntry.ENTRY_ITEM) {
            ExtraItemCargoSpace extra = extraItemSpace.Find(x => x.itemID == itemID);
            if (extra != null) {
                free += Mathf.Max(0, extra.space - ItemSpaceUsed(itemID));
            }
        }
        // Small allowance so float sums like 0.1 * 10 still fit in 1.
        return Mathf.Max(0, Mathf.FloorToInt(free / unit + 0.0001f));
    }

    private float ItemSpaceUsed(int itemID) {
        float used = 0;
        for (int i = 0; i < cargo.Count; i++) {
            if (cargo[i].stockStationID == -1 && cargo[i].itemType == ItemEntry.ENTRY_ITEM && cargo[i].itemID == itemID) {
                used += GenericCargoItem.GetSpace(ItemEntry.ENTRY_ITEM, itemID, Ship) * cargo[i].qnt;
            }
        }
        return used;
    }

    /// <summary>
    /// Equipment that holds its required item adds space reserved for that item.
    /// </summary>
    public void AddExtraCargoSpace(int itemID, float space) {
        ExtraItemCargoSpace extra = extraItemSpace.Find(x => x.itemID == itemID);
        if (extra != null) {
            extra.space += space;
        } else {
            extraItemSpace.Add(new ExtraItemCargoSpace(itemID, space));
        }
    }

    /// <summary>
    /// Units carried by the ship, plus those stored at stockStationID when includeStation is set.
    /// </summary>
    public int CheckCargoItemQuantity(int itemType, int itemID, int stockStationID, bool includeStation) {
        int total = 0;
        for (int i = 0; i < cargo.Count; i++) {
            CargoItem c = cargo[i];
            if (c.itemType != itemType || c.itemID != itemID) continue;
            if (c.stockStationID == -1 || (includeStation && c.stockStationID == stockStationID)) {
                total += c.qnt;
            }
        }
        return total;
    }

    /// <summary>
    /// Removes up to qnt units, first from the stock at stockStationID, then from the ship.
    /// Returns how many were removed.
    /// </summary>
    public int ConsumeItem(int itemType, int itemID, int qnt, int stockStationID) {
        int consumed = 0;
        if (stockStationID >= 0) {
            consumed += RemoveUnits(itemType, itemID, qnt, stockStationID);
        }
        if (consumed < qnt) {
            consumed += RemoveUnits(itemType, itemID, qnt - consumed, -1);
        }
        return consumed;
    }

    /// <summary>
    /// Takes qnt units from the ship's own cargo only if all of them are there.
    /// </summary>
    public bool ConsumeItemVerified(int itemType, int itemID, int qnt) {
        if (CheckCargoItemQuantity(itemType, itemID, -1, false) < qnt) return false;
        RemoveUnits(itemType, itemID, qnt, -1);
        return true;
    }

    private int RemoveUnits(int itemType, int itemID, int qnt, int stockStationID) {
        int removed = 0;
        for (int i = cargo.Count - 1; i >= 0 && removed < qnt; i--) {
            CargoItem c = cargo[i];
            if (c.itemType != itemType || c.itemID != itemID || c.stockStationID != stockStationID) continue;
            int take = Mathf.Min(c.qnt, qnt - removed);
            c.qnt -= take;
            removed += take;
            if (c.qnt <= 0) cargo.RemoveAt(i);
        }
        // The open inventory's rows hold indices into the cargo: they follow a stack that went.
        if (removed > 0 && Inventory.instance != null && CompareTag("Player")) Inventory.instance.RefreshIfOpen(null, true, true);
        return removed;
    }

    public bool HasAnyOreInShipCargo() {
        for (int i = 0; i < cargo.Count; i++) {
            if (cargo[i].itemType == ItemEntry.ENTRY_ITEM && cargo[i].stockStationID == -1 && cargo[i].qnt > 0
                && ItemDB.GetItem(cargo[i].itemID).type == ItemType.Ore) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Pushes items out of the airlock behind the ship at pushSpeed. The caller removes them from
    /// the cargo list.
    /// </summary>
    public void AirlockItem(int itemType, int itemID, int rarity, int qnt, float pricePaid, float pushSpeed, int shipLoadoutID, CI_Data extraData) {
        if (LootSystem.instance == null || qnt <= 0) return;
        Vector3 back = -transform.forward;
        // Bigger ships push it out from further back.
        Vector3 pos = transform.position + back * (3f + (Ship != null ? Ship.shipClass : 1));
        LootSystem.instance.Spawn(itemType, itemID, rarity, pos, qnt, pricePaid, back * pushSpeed, shipLoadoutID, extraData, true);
    }

    /// <summary>
    /// Drops every stack the ship carries as loot around it (crew leave in escape pods). Stock kept
    /// at stations stays. With clearCargo the dropped stacks leave the list.
    /// </summary>
    public void DropCargo(bool clearCargo) {
        if (LootSystem.instance == null) return;
        for (int i = cargo.Count - 1; i >= 0; i--) {
            CargoItem c = cargo[i];
            if (c.stockStationID != -1 || c.itemType == ItemEntry.ENTRY_SHIP || c.qnt <= 0) continue;
            LootSystem.instance.InstantiateDrop(c.itemType, c.itemID, c.rarity, transform.position, c.qnt, c.pricePaid, 0, c.shipLoadoutID, c.extraData);
            if (clearCargo) cargo.RemoveAt(i);
        }
    }

    /// <summary>
    /// The player's ship picks up loot it touches. With the loot filter on, weapons and equipment
    /// of the lowest rarity (0) are left behind.
    /// </summary>
    void OnTriggerEnter(Collider other) {
        if (!CompareTag("Player")) return;
        Collectible c = other.GetComponent<Collectible>();
        if (c == null) return;
        if (Ship != null && Ship.lootfilter && c.itemType <= 2 && c.rarity == 0) return;
        CollectItem(other.gameObject);
    }

    /// <summary>
    /// Takes a loot object into the cargo, as much of it as fits. Returns false when nothing was
    /// taken. Ship wrecks are towed, never stored.
    /// </summary>
    public bool CollectItem(GameObject obj) {
        Collectible c = obj.GetComponent<Collectible>();
        if (c == null || !c.collectEnabled || c.itemType == ItemEntry.ENTRY_SHIP) return false;

        int fit = Mathf.Min(c.qnt, UnitsThatFit(c.itemType, c.itemID));
        if (fit <= 0) return false;

        StoreItem(c.itemType, c.itemID, c.rarity, fit, c.pricePaid, -1, c.shipLoadoutID, c.extraData);

        bool isPlayer = CompareTag("Player");
        if (isPlayer) {
            SoundSys.PlaySound(11, true);
            string itemName = c.itemType == ItemEntry.ENTRY_CREW ? Lang.Get(23, 80) : new GenericCargoItem(c.itemType, c.itemID, c.rarity, Ship, null, null, c.extraData).name;
            SideInfo.AddMsg(Lang.Get(6, 9, itemName)); // {0} has been moved into the cargo hold.
            // A crew member rescued from an escape pod is now available: his card shows.
            if (c.itemType == ItemEntry.ENTRY_CREW) SidePanel.ShowCrewmanUnlock(c.itemID);
        }

        if (fit < c.qnt) {
            // Only part fitted: the rest keeps floating.
            c.qnt -= fit;
            c.AdjustName();
        } else {
            c.Collect();
            c.collectEnabled = false;
            Destroy(obj);
        }
        return true;
    }
}
