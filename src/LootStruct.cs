using System;

/// <summary>
/// One unit of loot an entity drops when it dies or is defeated.
/// </summary>
[Serializable]
public struct LootStruct
{
    public int itemType;
    public int itemID;
    public int rarity;

    public LootStruct(int itemType, int itemID, int rarity)
    {
        this.itemType = itemType;
        this.itemID = itemID;
        this.rarity = rarity;
    }
}
