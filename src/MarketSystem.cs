using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Station markets: generation, ordering, prices and price texts.
/// </summary>
public static class MarketSystem
{
    /// <summary>
    /// Builds a market of count offers, count also standing for the station level: about half
    /// goods, a quarter weapons and the rest equipment. Prices vary from 80% to 125% of the value,
    /// so trading between stations pays.
    /// </summary>
    public static List<MarketItem> GenerateMarket(int count, List<TWeapon> weaponList, int factionIndex, System.Random rand)
    {
        List<MarketItem> market = new List<MarketItem>();
        int level = count;

        int goods = Mathf.CeilToInt(count * 0.5f);
        int weapons = Mathf.Max(1, count / 4);
        int equipment = count - goods - weapons;

        for (int i = 0; i < goods; i++)
        {
            Item item = ItemDB.GetRandomItem(level, false, rand, 3, true);
            // Packages are only handed out by delivery quests.
            if (item.type == ItemType.Package) continue;
            AddOffer(market, ItemEntry.ENTRY_ITEM, item.id, item.rarity, rand.Next(3, 21), item.basePrice * PriceFactor(rand));
        }

        if (weaponList != null)
        {
            List<TWeapon> candidates = new List<TWeapon>();
            for (int i = 0; i < weaponList.Count; i++)
            {
                TWeapon w = weaponList[i];
                if (w.dropLevel == DropLevel.Normal && w.itemLevel <= level + 2
                    && (w.repReq.factionIndex <= 0 || w.repReq.factionIndex == factionIndex))
                {
                    candidates.Add(w);
                }
            }
            for (int i = 0; i < weapons && candidates.Count > 0; i++)
            {
                TWeapon w = candidates[rand.Next(0, candidates.Count)];
                int rarity = Mathf.Max(1, ItemDB.RandomizeRarity(0, false, rand));
                AddOffer(market, 1, w.index, rarity, 1, w.price(rarity) * PriceFactor(rand));
            }
        }

        for (int i = 0; i < equipment; i++)
        {
            Equipment e = EquipmentDB.GetRandomEquipment(0, 99, 1, level, -1, ShipClassLevel.Kraken, factionIndex, false, DropLevel.Normal, 0, rand);
            // Some equipment is rarely or never sold.
            if (e == null || rand.Next(1, 101) > e.sellChance) continue;
            int rarity = Mathf.Max(1, ItemDB.RandomizeRarity(0, false, rand));
            AddOffer(market, 2, e.id, rarity, 1, e.Price(rarity) * PriceFactor(rand));
        }

        SortMarket(market);
        return market;
    }

    private static float PriceFactor(System.Random rand)
    {
        return 0.8f + (float)rand.NextDouble() * 0.45f;
    }

    /// <summary>
    /// Adds units to an existing offer of the same item and rarity, or opens a new offer.
    /// </summary>
    internal static MarketItem AddOffer(List<MarketItem> market, int itemType, int itemID, int rarity, int qnt, float price)
    {
        for (int i = 0; i < market.Count; i++)
        {
            MarketItem m = market[i];
            if (m.itemType == itemType && m.itemID == itemID && m.rarity == rarity)
            {
                m.qnt += qnt;
                return m;
            }
        }
        MarketItem mi = new MarketItem();
        mi.itemType = itemType;
        mi.itemID = itemID;
        mi.rarity = rarity;
        mi.qnt = qnt;
        mi.price = price;
        market.Add(mi);
        return mi;
    }

    /// <summary>
    /// Orders by type (weapons, equipment, goods), then id, then rarity.
    /// </summary>
    public static void SortMarket(List<MarketItem> market)
    {
        if (market == null) return;
        market.Sort(delegate (MarketItem a, MarketItem b)
        {
            if (a.itemType != b.itemType) return a.itemType.CompareTo(b.itemType);
            if (a.itemID != b.itemID) return a.itemID.CompareTo(b.itemID);
            return a.rarity.CompareTo(b.rarity);
        });
    }

    /// <summary>
    /// A good from this market worth at most maxValue per unit for a hauling quest. Tier 1 (easy)
    /// takes only common goods, tier 2 also uncommon ones. Null when none qualifies.
    /// </summary>
    public static Item GetItemForQuest(int tier, float maxValue, List<MarketItem> market, System.Random rand)
    {
        if (market == null) return null;

        List<Item> candidates = new List<Item>();
        for (int i = 0; i < market.Count; i++)
        {
            if (market[i].itemType != ItemEntry.ENTRY_ITEM) continue;
            Item item = ItemDB.GetItem(market[i].itemID);
            if (item.type == ItemType.Package || item.basePrice <= 0 || item.basePrice > maxValue) continue;
            if (item.rarity > tier) continue;
            candidates.Add(item);
        }

        if (candidates.Count == 0) return null;
        return candidates[rand.Next(0, candidates.Count)];
    }

    /// <summary>
    /// Value of one unit before any market variation.
    /// </summary>
    internal static float GetBaseValue(int itemType, int itemID, int rarity)
    {
        switch (itemType)
        {
            case 1: return GameData.data.weaponList[itemID].price(rarity);
            case 2: return EquipmentDB.GetEquipment(itemID).Price(rarity);
            case ItemEntry.ENTRY_ITEM: return ItemDB.GetItem(itemID).basePrice;
        }
        return 0f;
    }

    /// <summary>
    /// What a station pays for one unit: 80% of its own offer price when it sells the same item,
    /// else half the value. The ship's trade bonus raises it.
    /// </summary>
    internal static float GetSellPrice(Station station, int itemType, int itemID, int rarity, SpaceShip ss)
    {
        float price = GetBaseValue(itemType, itemID, rarity) * 0.5f;
        if (station != null && station.market != null)
        {
            for (int i = 0; i < station.market.Count; i++)
            {
                MarketItem m = station.market[i];
                if (m.itemType == itemType && m.itemID == itemID && m.rarity == rarity)
                {
                    price = m.price * 0.8f;
                    break;
                }
            }
        }
        if (ss != null && ss.stats.tradeMod > 0) price *= ss.stats.tradeMod;
        return price;
    }

    /// <summary>
    /// Price of one unit of an offer for this ship; the trade bonus lowers it.
    /// </summary>
    internal static float GetBuyPrice(MarketItem mi, SpaceShip ss)
    {
        if (ss != null && ss.stats.tradeMod > 0) return mi.price / ss.stats.tradeMod;
        return mi.price;
    }

    /// <summary>
    /// Whole credits. With checkCredits the price shows in the warning colour when the player
    /// cannot pay it.
    /// </summary>
    public static string GetSimplePriceString(float price, bool checkCredits)
    {
        string color = ColorSys.money2;
        if (checkCredits && PlayerCredits() < price)
        {
            color = ColorSys.infoNeg;
        }
        return color + "ͼ " + price.ToString("N0") + "</color>";
    }

    public static string GetSimplePriceString2(float price)
    {
        return GetSimplePriceString2(price, -1);
    }

    /// <summary>
    /// One decimal. With an item id (market insight) the difference to the codex average price of
    /// that item follows, e.g. "(+12%)", green when below the average.
    /// </summary>
    public static string GetSimplePriceString2(float price, int itemID)
    {
        string str = ColorSys.money2 + "ͼ " + price.ToString("N1") + "</color>";
        if (itemID >= 0)
        {
            int samples;
            float avg = PChar.Char.codex.GetAvgPrice(itemID, out samples);
            if (avg > 0)
            {
                float diff = (price / avg - 1f) * 100f;
                string color = diff <= 0 ? ColorSys.infoPos : ColorSys.infoNeg;
                str += " " + color + "(" + (diff > 0 ? "+" : "") + diff.ToString("0") + "%)</color>";
            }
        }
        return str;
    }

    private static float PlayerCredits()
    {
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            CargoSystem cs = player.GetComponent<CargoSystem>();
            if (cs != null) return cs.credits;
        }
        return GameData.data.credits;
    }
}
