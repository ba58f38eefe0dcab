using UnityEngine;

/// <summary>
/// Ship refinery: while the buff runs, refines ore in the owner's cargo every second into the
/// metal whose recipe (crafting materials) uses that ore. Up to refineRate units of ore per
/// installed refinery each second (twice as many for a turbo refinery); refineSkill is the percent
/// chance of one extra metal unit per unit made. Stops when no ore can be refined.
/// </summary>
public class BuffRefinery : MonoBehaviour {

    [Tooltip("Units of ore per second per refinery")] public int refineRate = 1;
    [Tooltip("Percent chance of an extra metal unit")] public int refineSkill;
    [Tooltip("Installed refineries")] public int qnt = 1;
    public bool turbo;

    const float tick = 1f;

    BuffControl control;
    float count;

    void Update() {
        if (control == null) control = GetComponent<BuffControl>();
        if (control == null || !control.running || control.owner == null || control.owner.cs == null) {
            count = 0;
            return;
        }
        count += Time.deltaTime;
        if (count < tick) return;
        count -= tick;

        int amount = refineRate * Mathf.Max(1, qnt) * (turbo ? 2 : 1);
        if (Refine(control.owner.cs, amount) == 0) {
            control.Expire();
        }
    }

    /// <summary>
    /// Refines up to maxOre units of ore; returns the ore used.
    /// </summary>
    int Refine(CargoSystem cs, int maxOre) {
        int used = 0;
        for (int i = cs.cargo.Count - 1; i >= 0 && used < maxOre; i--) {
            if (i >= cs.cargo.Count) continue; // a consume below may have removed several stacks
            CargoItem c = cs.cargo[i];
            if (c.itemType != ItemEntry.ENTRY_ITEM || c.stockStationID != -1 || c.qnt <= 0) continue;
            Item ore = ItemDB.GetItem(c.itemID);
            if (ore == null || ore.type != ItemType.Ore) continue;
            int orePerMetal;
            Item metal = FindMetalFor(ore.id, out orePerMetal);
            if (metal == null) continue;

            // Only whole metal units are made; the ore for them is taken from this stack.
            int units = Mathf.Min(c.qnt, maxOre - used) / orePerMetal;
            if (units <= 0) continue;
            int rarity = c.rarity;
            int oreID = c.itemID;
            int taken = cs.ConsumeItem(ItemEntry.ENTRY_ITEM, oreID, units * orePerMetal, -1);
            if (taken <= 0) continue;
            units = taken / orePerMetal;
            int made = units;
            for (int u = 0; u < units; u++) {
                if (Random.Range(0, 100) < refineSkill) made++;
            }
            cs.StoreItem(ItemEntry.ENTRY_ITEM, metal.id, rarity, made);
            used += taken;
        }
        return used;
    }

    // The metal item that lists the ore among its crafting materials.
    static Item FindMetalFor(int oreID, out int orePerMetal) {
        orePerMetal = 1;
        for (int i = 0; i < ItemDB.count; i++) {
            Item item = ItemDB.GetItemByIndex(i);
            if (item == null || item.type != ItemType.Metal || item.craftingMaterials == null) continue;
            for (int m = 0; m < item.craftingMaterials.Count; m++) {
                if (item.craftingMaterials[m].itemID == oreID) {
                    orePerMetal = Mathf.Max(1, item.craftingMaterials[m].quantity);
                    return item;
                }
            }
        }
        return null;
    }
}
