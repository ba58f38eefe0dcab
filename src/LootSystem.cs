using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Decides and spawns loot. Sits on the GameManager object; collectiblePrefab is the floating
/// loot object (Collectible with Rigidbody, Collider and a MinimapIcon child).
/// </summary>
public class LootSystem : MonoBehaviour {

    public static LootSystem instance;

    public GameObject collectiblePrefab;
    public Item[] scavengeLootTable; // items found by scavenging; every random-drop item when left empty

    void Awake() {
        instance = this;

        if (scavengeLootTable == null || scavengeLootTable.Length == 0) {
            List<Item> list = new List<Item>();
            for (int i = 0; i < ItemDB.count; i++) {
                Item item = ItemDB.GetItemByIndex(i);
                if (item != null && item.randomDrop) list.Add(item);
            }
            scavengeLootTable = list.ToArray();
        }
    }

    /// <summary>
    /// Loot of a destroyed station: a few goods of about its level and one of its turret weapons.
    /// </summary>
    public static List<LootStruct> GenerateStationLoot(Station station) {
        List<LootStruct> loots = new List<LootStruct>();
        System.Random rand = GameData.itemRandom;

        int goods = 2 + station.level / 10;
        for (int i = 0; i < goods; i++) {
            Item item = ItemDB.GetRandomItem(station.level, false, rand, 5, true);
            // A few units of each good.
            int units = rand.Next(1, 4);
            for (int u = 0; u < units; u++) {
                loots.Add(new LootStruct(ItemEntry.ENTRY_ITEM, item.id, item.rarity));
            }
        }

        if (station.weapons != null && station.weapons.Count > 0) {
            EquipedWeapon w = station.weapons[rand.Next(0, station.weapons.Count)];
            int rarity = ItemDB.RandomizeRarity(40 + station.level, false, rand);
            if (rarity < 1) rarity = 1;
            loots.Add(new LootStruct(1, w.weaponIndex, rarity));
        }

        return loots;
    }

    /// <summary>
    /// A wreck broken open by the player (Entity.Die): salvage XP as for a kill at the sector's
    /// level, and with Scavenger's Wit its chance (the buff's base chance plus 0.4% a gear charge,
    /// rolled on GameData's ScavengersWitRand) of one more item of the scavenge loot table.
    /// </summary>
    public void Salvage(Entity wreck) {
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player == null) return;
        SpaceShip ss = player.GetComponent<SpaceShip>();
        int level = GameData.data.GetCurrentSector().level;
        PChar.EarnXP(AIControl.BaseXPValue(level), 6, level);

        PB_ScavengersWit wit = ss.GetPassiveBuff(2) as PB_ScavengersWit;
        if (wit == null) return;
        System.Random rand = GameData.data.ScavengersWitRand;
        if (rand.NextDouble() * 100 >= wit.baseChance + ss.shipData.gearChargeCount * 0.4f) return;
        Item item = ItemDB.GetRandomItemFromList(scavengeLootTable, level, Mathf.Max(1, ItemDB.RandomizeRarity(0, false, rand)));
        if (wreck.loots == null) wreck.loots = new List<LootStruct>();
        wreck.loots.Add(new LootStruct(ItemEntry.ENTRY_ITEM, item.id, item.rarity));
    }

    /// <summary>
    /// Spawns a list of loot around a position; equal entries become one stack.
    /// </summary>
    public void DropLoot(Vector3 position, List<LootStruct> loots) {
        List<LootStruct> kinds = new List<LootStruct>();
        List<int> counts = new List<int>();
        for (int i = 0; i < loots.Count; i++) {
            int k = kinds.IndexOf(loots[i]);
            if (k >= 0 && loots[i].itemType == ItemEntry.ENTRY_ITEM) {
                counts[k]++;
            } else {
                kinds.Add(loots[i]);
                counts.Add(1);
            }
        }
        for (int i = 0; i < kinds.Count; i++) {
            InstantiateDrop(kinds[i].itemType, kinds[i].itemID, kinds[i].rarity, position, counts[i]);
        }
    }

    /// <summary>
    /// Spawns one loot object drifting away from position. pushSpeed 0 gives a random drift of 5 to
    /// 15.
    /// </summary>
    public Collectible InstantiateDrop(int itemType, int itemID, int rarity, Vector3 position, int qnt = 1, float pricePaid = 0, float pushSpeed = 0, int shipLoadoutID = -1, CI_Data extraData = null) {
        if (pushSpeed <= 0) pushSpeed = Random.Range(5f, 15f);
        Vector2 dir = Random.insideUnitCircle.normalized;
        if (dir == Vector2.zero) dir = Vector2.right;
        Vector3 velocity = new Vector3(dir.x, 0, dir.y) * pushSpeed;
        // Starts a little off the centre so several drops do not overlap.
        Vector3 pos = position + new Vector3(dir.x, 0, dir.y) * 2f;
        return Spawn(itemType, itemID, rarity, pos, qnt, pricePaid, velocity, shipLoadoutID, extraData, false);
    }

    /// <summary>
    /// Jettisoned loot keeps the prefab's lifetime and waits before a station nearby can take it in
    /// (Collectible); loot and derelicts stay until taken. A container gets the Entity its HP bar needs.
    /// </summary>
    internal Collectible Spawn(int itemType, int itemID, int rarity, Vector3 position, int qnt, float pricePaid, Vector3 velocity, int shipLoadoutID, CI_Data extraData, bool jettisoned) {
        if (collectiblePrefab == null || qnt <= 0) return null;

        GameObject go = Instantiate(collectiblePrefab, position, Quaternion.identity);
        Collectible c = go.GetComponent<Collectible>();
        c.itemType = itemType;
        c.itemID = itemID;
        c.rarity = rarity;
        c.qnt = qnt;
        c.pricePaid = pricePaid;
        c.shipLoadoutID = shipLoadoutID;
        c.extraData = extraData;
        c.wasJattisoned = jettisoned;
        if (!jettisoned) c.timeToDestroy = -1f;
        if (c.isContainer && go.GetComponent<Entity>() == null) {
            Entity e = go.AddComponent<Entity>();
            e.currHP = e.baseHP;
            e.ffSys = new FriendlyFireSystem(null, null, null);
        }

        Rigidbody rb = go.GetComponent<Rigidbody>();
        if (rb != null) rb.velocity = velocity;

        if (Inventory.instance != null) c.CheckEnableStationCollect();
        return c;
    }
}
