/*
 * Pairs an item id with a quantity so that recipes can list the materials they need.
 */
using System; // For serializer
using UnityEngine; // For tooltip

[Serializable]
public class CraftMaterial {
    [Tooltip("(23) Drone Parts, (24) Ancient Relic, (26) Junk, (42) Scrap Metal, (43) Base comp, (54) Blueprint")]
    public int itemID;
    public int quantity;

    public CraftMaterial () { }
    public CraftMaterial (int newItemID, int newQuantity) {
        this.itemID = newItemID;
        this.quantity = newQuantity;
    }
}
