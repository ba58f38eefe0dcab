using System;

/// <summary>
/// One offer in a station market: what is sold, how many and the unit price. Saved with the
/// station.
/// </summary>
[Serializable]
public class MarketItem
{
    public int itemType;
    public int itemID;
    public int rarity = 1;
    public int qnt = 1;
    public float price;
}
