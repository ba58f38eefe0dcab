using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Item type. The type name shown in tooltips is language line (0, 190 + type).
/// </summary>
public enum ItemType
{
    Goods,
    Ore,
    Metal,
    Ammunition,
    Package
}

/// <summary>
/// A basic item (goods, ore, metal, ammunition, packages...). Assets in Resources/Items, loaded
/// and translated by ItemDB.
/// </summary>
public class Item : ScriptableObject
{
    public int id;
    public string itemName = string.Empty;
    public string description = string.Empty;
    public ItemType type;
    public int rarity = 1;
    public int itemLevel = 1;
    public float basePrice = 10;
    public float weight = 1; // cargo space taken by one unit
    public Sprite sprite;

    // Loot and crafting
    public bool randomDrop = true;
    public bool canBeStashed;
    public bool craftable;
    public bool craftingLevelAffectsYield; // higher blueprint levels make more units per craft
    public List<CraftMaterial> craftingMaterials;
}
