using System;
using System.Collections.Generic;

/// <summary>
/// The trade codex's record of market prices seen at stations, by item. GetAvgPrice also leaves
/// the lowest and highest price of that item, and where they were seen, in the last* fields.
/// </summary>
[Serializable]
public class TradeCodex
{
    [Serializable]
    private class PriceEntry
    {
        public int itemID;
        public int stationID;
        public float price;
    }

    private List<PriceEntry> prices = new List<PriceEntry>();

    public float lastMinPrice;
    public float lastMaxPrice;
    public int minPriceStationID = -1;
    public int maxPriceStationID = -1;

    /// <summary>
    /// Records the price of an item at a station; a newer price of the same station replaces the
    /// older one.
    /// </summary>
    public void RegisterPrice(int itemID, float price, int stationID)
    {
        for (int i = 0; i < prices.Count; i++)
        {
            if (prices[i].itemID == itemID && prices[i].stationID == stationID)
            {
                prices[i].price = price;
                return;
            }
        }
        PriceEntry entry = new PriceEntry();
        entry.itemID = itemID;
        entry.stationID = stationID;
        entry.price = price;
        prices.Add(entry);
    }

    /// <summary>
    /// Average of the recorded prices of the item and how many stations they come from; -1 when
    /// none is recorded.
    /// </summary>
    public float GetAvgPrice(int itemID, out int qnt)
    {
        qnt = 0;
        float sum = 0f;
        lastMinPrice = float.MaxValue;
        lastMaxPrice = float.MinValue;
        minPriceStationID = -1;
        maxPriceStationID = -1;
        for (int i = 0; i < prices.Count; i++)
        {
            PriceEntry entry = prices[i];
            if (entry.itemID != itemID)
            {
                continue;
            }
            qnt++;
            sum += entry.price;
            if (entry.price < lastMinPrice)
            {
                lastMinPrice = entry.price;
                minPriceStationID = entry.stationID;
            }
            if (entry.price > lastMaxPrice)
            {
                lastMaxPrice = entry.price;
                maxPriceStationID = entry.stationID;
            }
        }
        if (qnt == 0)
        {
            lastMinPrice = 0f;
            lastMaxPrice = 0f;
            return -1f;
        }
        return sum / qnt;
    }
}
