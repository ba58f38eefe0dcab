/*
 * Keeps a lazily loaded static list of item copies built from the Item assets under Resources
 * "Items". Names and descriptions come from language section 3, at entries id*2 and id*2+1. Every
 * public lookup first runs ValidateDatabase, which creates the list and loads it on first use, so
 * callers need no setup call. Lookups by id or index, several random pickers and the rarity
 * helpers all read that one list. The pickers filter by drop flag, level window, rarity and
 * blueprint state, and the rarity helpers give colors, stat and price multipliers and random
 * rolls. The tooltip builders combine item data with player, quest, market and codex state into
 * rich-text strings.
 */
using UnityEngine;
using System.Collections.Generic;

using System; 

public class ItemDB
{
    static List<Item> items;     // list of all basic items in the game

    /// <summary>
    /// Set before loading starts, not after, so the ValidateDatabase call inside LoadDatabaseForce
    /// does not start a second load.
    /// </summary>
    static bool databaseLoaded;

    /// <summary>
    /// Reading the count triggers the first load if it has not happened yet.
    /// </summary>
    public static int count
    {
        get
        {
            ValidateDatabase();
            return items.Count;
        }
    }

    /// <summary>
    /// Lazy initializer that every accessor calls: it creates the list if it is null, then loads
    /// once unless databaseLoaded is already set.
    /// </summary>
    static void ValidateDatabase()
    {
        if (items == null)
            items = new List<Item>();
        if (!databaseLoaded)
        {
            LoadDatabase();
        }
    }

    public static void LoadDatabase()
    {
        if ( databaseLoaded)
            return;

        // The flag goes up first because LoadDatabaseForce calls ValidateDatabase, which would
        // otherwise call back into this method while the flag is still false.
        databaseLoaded = true;
        LoadDatabaseForce();
    }

    /// <summary>
    /// Re-reads name and description for each loaded copy after the language changes; item id 7
    /// reads section 3 entries 14 and 15.
    /// </summary>
    public static void ApplyLanguage()
    {
        ValidateDatabase();
        for (int i = 0; i < items.Count; i++)
        {
            items[i].itemName = Lang.Get(3, items[i].id*2);
            items[i].description = Lang.Get(3, items[i].id * 2 + 1);
        }       
    }
    /// <summary>
    /// Loads regardless of the flag. New copies are appended to whatever the list already holds,
    /// and GetItem returns the first match for an id.
    /// </summary>
    public static void LoadDatabaseForce()
    {
        databaseLoaded = true;
        ValidateDatabase();
        Item[] itemArray = Resources.LoadAll<Item>("Items");
        Item newItem;

        foreach (Item item in itemArray)
        {
            // Instantiate clones the asset, so writing itemName and description below changes the
            // copy and not the loaded asset.
            newItem = UnityEngine.Object.Instantiate<Item>(item);
            
            newItem.itemName = Lang.Get(3, item.id*2);
            newItem.description = Lang.Get(3, item.id * 2 + 1);
            items.Add(newItem);
        }
    }

    /// <summary>
    /// Lowers the flag so the next accessor reloads from the assets.
    /// </summary>
    public static void ClearDatabase()
    {
        databaseLoaded = false;
        items.Clear();
    }

    /// <summary>
    /// Linear search by id. An unknown id shows a warning and returns Iron (id 8) instead
    /// of null, so callers never get null back from here.
    /// </summary>
    public static Item GetItem(int id)
    {
        ValidateDatabase();

        for (int i = 0; i < items.Count; ++i)
        {
            if (items[i].id == id) return items[i];
        }

        if (InfoPanelControl.inst)
            InfoPanelControl.inst.ShowWarning("ERROR: No <b>item</b> found for ID <b>" + id + "</b>. Returning Iron instead.", 1, false);

        return items.Find(x => x.id == 8);
    }

    /// <summary>
    /// Index is the position in load order, not the id; an out-of-range index gives null instead of
    /// throwing.
    /// </summary>
    public static Item GetItemByIndex(int index)
    {
        ValidateDatabase();

        if (index >= 0 && index < items.Count)
        {
            return items[index];
        }        

        return null;
        
    }

    /// <summary>
    /// True when every item that is both a random drop and craftable has its category 3 blueprint
    /// maxed; with no such items it returns true.
    /// </summary>
    public static bool HasAllRandomBlueprints()
    {
        ValidateDatabase();
        for (int i = 0; i < items.Count; ++i)
        {
            if (items[i].randomDrop && items[i].craftable)
            {
                if (!PChar.Char.HasBlueprintMaxed(3, items[i].id))
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Builds a candidate pool around level ± levelFlexibility and picks one with the caller's
    /// rand, so a seeded Random repeats the same pick for the same items and player state.
    /// </summary>
    public static Item GetRandomItem(int level, bool craftableOnly, System.Random rand, int levelFlexibility, bool allowMaxedBlueprint)
    {        
        ValidateDatabase();

        List<Item> posItems = new List<Item>();
        int minLevel = level - levelFlexibility;
        int maxLevel = level + levelFlexibility;

        // Each pass rescans all items into the same pool and, while it holds fewer than 10, widens
        // the window by another levelFlexibility, for at most 30 passes. Level 10 with flexibility
        // 2 scans 8..12, then 6..14, then 4..16. Items matched in earlier passes are added again,
        // so items near the target level appear more often in the pool and are likelier to be
        // picked.
        for (int tryAgain = 0; posItems.Count < 10 && tryAgain < 30; tryAgain++)
        {
            for (int i = 0; i < items.Count; ++i)
            {
                if (items[i].randomDrop)
                {
                    if (items[i].itemLevel >= minLevel && items[i].itemLevel <= maxLevel)
                    {
                        if (!craftableOnly || items[i].craftable)
                        {
                            // With allowMaxedBlueprint false, items whose category 3 blueprint is
                            // maxed are left out.
                            if (allowMaxedBlueprint || !PChar.Char.HasBlueprintMaxed(3, items[i].id))
                            {
                                posItems.Add(items[i]);
                            }
                        }

                    }
                }
            }

            if (posItems.Count < 10)
            {
                minLevel -= levelFlexibility;
                maxLevel += levelFlexibility;
            }
        }

        // No candidate after all passes: falls back to item 23 through GetItem.
        if (posItems.Count == 0) return GetItem(23);

        // The upper bound of Next is exclusive, so every pool index from 0 to Count-1 can be
        // picked.
        int rndIndex = rand.Next(0, posItems.Count);        

        return posItems[rndIndex];
    }

   
    /// <summary>
    /// Keeps drawing random indices until one is a random drop at most 5 levels above level; there
    /// is no lower level bound.
    /// </summary>
    public static Item GetRandomDriftingItem(int level)
    {
        ValidateDatabase();

        int rndIndex;
        while (true)
        {
            // Range with ints excludes the upper bound, so indices run 1..count-1 and the item at
            // index 0 is never returned.
            rndIndex = UnityEngine.Random.Range(1, count);
            if (items[rndIndex].randomDrop && items[rndIndex].itemLevel <= level + 5 )
            {
                return items[rndIndex];
            }
        }
    }



    /// <summary>
    /// Looks in list for an item of exactly desiredRarity inside the level window, starting at a
    /// random index and walking forward with wraparound; list must hold at least one item.
    /// </summary>
    public static Item GetRandomItemFromList(Item[] list, int level, int desiredRarity, int levelFlexibility = 5)
    {
        Item result = null;

        int minLevel = level - levelFlexibility;
        // Half the time the lower bound drops to 1, so only the upper bound limits the level.
        if (UnityEngine.Random.Range(0, 2) == 0)
        {
            minLevel = 1;
        }
        
        int maxLevel = level + levelFlexibility;

        int maxIndex = list.Length - 1;        
        int startIndex = UnityEngine.Random.Range(0, maxIndex+1);

        int beginningIndex = startIndex;

        bool found = false;
        // At most 100 checks. Each time the walk comes back to the start index, the window widens
        // by levelFlexibility on both sides. If nothing matches, the last item examined is
        // returned even though it fails the test.
        for (int tryAgain = 0; !found && tryAgain < 100; tryAgain++)
        {
            result = list[startIndex];

            if (result.rarity == desiredRarity && result.itemLevel >= minLevel && result.itemLevel <= maxLevel)
            {
                found = true;
            }
            else
            {
                startIndex++;
                if (startIndex > maxIndex) startIndex = 0;
                if (startIndex == beginningIndex)
                {
                    minLevel -= levelFlexibility;
                    maxLevel += levelFlexibility;
                }
            }
        }


        return result;
    }

    /// <summary>
    /// Tooltip variant for items with a paid price: builds the base text with the codex turned off,
    /// then adds the price and the codex block, so the codex appears once.
    /// </summary>
    public static string GetItemString(int id, float pricePaid, int qnt, CI_Data extraData)
    {
        string baseString = GetItemString(id, qnt, false, extraData);

        if (pricePaid > 0)
        {
            int insightItemID = -1;
            // With market insight level 1 the item id goes to the price formatter; otherwise it
            // gets -1.
            if (PChar.Char.marketInsight == 1)
            {
                insightItemID = id;
            }
            baseString += "\n\n" + Lang.Get(5, 68) + ": " + MarketSystem.GetSimplePriceString2(pricePaid, insightItemID);
        }
        
        

        if (PChar.Char.GetTradeCodex() > 0)
        {
            
            baseString += AddCodexString(id);

        }

        return baseString;
    }

    /// <summary>
    /// Builds the trade codex block, adding more detail at higher codex levels.
    /// </summary>
    static string AddCodexString(int id)
    {
        string baseString = "";
        int codexLevel = PChar.Char.GetTradeCodex();
        // The header entry depends on codex level: level 1 uses entry 122, level 2 uses 124 and
        // level 3 uses 126.
        baseString += ColorSys.infoPos + "\n\n" + Lang.Get(2, 122 + ((codexLevel-1) * 2)) + "</color>";

        int qnt;
        float avgPrice = PChar.Char.codex.GetAvgPrice(id, out qnt);

        // A negative average means no recorded price for this id, so only a gray notice is shown.
        if (avgPrice < 0)
        {
            baseString += ColorSys.gray + "\n" + Lang.Get(6, 1) + "\n</color>";
        }
        else
        {
            baseString += "\n" + Lang.Get(5, 59) + ":";
            baseString += "\n" + Lang.Get(5, 60) + ": " + ColorSys.money2 + "ͼ " + avgPrice.ToString("N1") + "</color>\n";
            

            // Levels 2 and above add the lowest and highest prices; level 3 also names the station
            // where each was recorded.
            if (codexLevel >= 2)
            {
                float min = PChar.Char.codex.lastMinPrice;
                float max = PChar.Char.codex.lastMaxPrice;

                string minString = "";
                string maxString = "";

                if (codexLevel == 3)
                {

                    
                    Station thisStation = Inventory.instance.currStation;
                    Station lookupStation = StationSystem.GetStation(PChar.Char.codex.minPriceStationID, true);
                    TSector sector = GameData.data.sectors[lookupStation.sectorIndex];
                    // When the recorded station is the current one, entry 61 is used instead of
                    // the station name, level and sector coordinates.
                    if (lookupStation == thisStation)
                    {
                        minString = " " + Lang.Get(5, 61, ColorSys.infoPos) + "</color>";
                    }
                    else
                    {
                        minString = " " + Lang.Get(5, 62, ColorSys.cyan + lookupStation.stationName + " [" + lookupStation.level) + "]</color></b> (" + sector.x + ", " + sector.y + ")";
                        
                    }


                    lookupStation = StationSystem.GetStation(PChar.Char.codex.maxPriceStationID, true);
                    sector = GameData.data.sectors[lookupStation.sectorIndex];
                    if (lookupStation == thisStation)
                    {
                        maxString = " " + Lang.Get(5, 61, ColorSys.infoPos) + "</color>";
                    }
                    else
                    {
                        
                        maxString = " " + Lang.Get(5, 62, ColorSys.cyan + lookupStation.stationName + " [" + lookupStation.level) + "]</color></b> (" + sector.x + ", " + sector.y + ")";
                    }

                }

                baseString += (Lang.Get(5, 63) + ": " + ColorSys.money2 + "ͼ " + min.ToString("N1") + "</color>" + minString);
                baseString += "\n" + Lang.Get(5, 64) + ": " + ColorSys.money2 + "ͼ " + max.ToString("N1") + "</color>" + maxString + "\n";
                
            }


            // Entry 65 is used for a quantity of exactly 1; any other count is inserted into entry
            // 66.
            if (qnt == 1)
            {
                baseString += ColorSys.mediumGray + Lang.Get(5, 65) + "</color>\n";
                
            }
            else
            {
                baseString += ColorSys.mediumGray + Lang.Get(5, 66, qnt.ToString()) + "</color>\n";
            }
        }
        return baseString;
    }

    /// <summary>
    /// Main tooltip builder. GetItem falls back to id 8 for unknown ids, so the null branch is
    /// reached only when that fallback lookup also finds nothing.
    /// </summary>
    public static string GetItemString(int id, int qnt, bool showCodex, CI_Data extraData)
    {
        Item item = ItemDB.GetItem(id);



        if (item == null)
        {
            return Lang.Get(5, 55);
        }

        string resultString = string.Empty;

        // Id 54 is shown as a blueprint titled from the CI_Data_Blueprint extra data; any other
        // extra data gives an error label.
        if (id == 54)
        {
            string name = string.Empty;
            CI_Data_Blueprint data = extraData as CI_Data_Blueprint;
            if (data != null)
            {
                name = data.genItem.str;

            }
            else
            {
                name = "Blueprint ERROR";
            }
            resultString = "<size=14><b>" + ColorSys.cyan + Lang.Get(3, 108) + "</color></b>: " + name + "</size>\n";
            resultString += "<size=20>" + ColorSys.tooltipBar + "————————————————</color></size>";
        }
        else
        {
            resultString = "<size=14>" + ItemDB.GetItemNameModified(item, constants.Item_Name_Bold) + "</size>\n";
        }

        // Package items take their package id from extraData cast to CI_Data_Package, then look
        // for an active quest that loads that package so they can show its destination and time
        // left.
        if (item.type == ItemType.Package)
        {
            CI_Data_Package data = extraData as CI_Data_Package;
            resultString += ColorSys.infoText2 + "\n\n" + Lang.Get(0, 387, "#<b>" + data.packageID + "</b>") + "</color>";

            int questIndex = PChar.Char.GetActiveQuestWithObjective( -1, QuestObjectiveType.LoadPackage, data.packageID);

            if (questIndex >= 0)
            {
                Quest q = PChar.Char.activeQuests[questIndex];
                // The destination is the station id held in par1 of the quest's GoToStation
                // objective.
                int index = QuestDB.GetQuestObjectiveIndex(q, QuestObjectiveType.GoToStation);
                Station ownerStation = StationSystem.GetStation(q.objectives[index].par1, true);
                string stationName = "<b>" + ownerStation.stationName + " [" + ownerStation.level + "]</b>";

                // Sector coordinates are appended only when the station is outside the current
                // sector.
                if (ownerStation.sectorIndex != GameData.data.currentSectorIndex)
                {

                    TSector sector = GameData.data.sectors[ownerStation.sectorIndex];
                    stationName += " " + Lang.Get(0, 243, "<b>" + sector.x + ", " + sector.y + "</b>");
                    
                }
                string timeLeft = QuestDB.GetTimeLeftToCompleteStr(q, true);

                resultString += ColorSys.infoText2 + "\n" + Lang.Get(0, 388, stationName, timeLeft) + "</color>";

                // Time left at or below zero adds section 6 entry 111, the same text used when no
                // quest matches.
                if (QuestDB.GetTimeLeftToComplete(q) <= 0)
                {
                    resultString += ColorSys.infoNeg + "\n\n" + Lang.Get(6,111) + "</color>";
                }
            }
            else
            {
                resultString += ColorSys.infoNeg + "\n" + Lang.Get(6,111) +"</color>";
            }

        } 

        if (item.description != "")
        {
            resultString += ColorSys.infoText + "\n\n" + item.description + "</color>";
        }

        // Show item level
        resultString += ColorSys.gray + "\n\n" + Lang.Get(5, 150) + ": </color>" + item.itemLevel;

        // Show type of item
        resultString += ColorSys.gray + "\n" + Lang.Get(5, 58) + ": <b>" + Lang.Get(0, 190 + (int)item.type) + "</b></color>";

        // Show weight
        float weight = item.weight;
        // Metal counts at half weight when the player's ship has skill 22, and the weight is then
        // tinted with the positive info color.
        string weightColor = ColorSys.silver;

        if (item.type == ItemType.Metal && PlayerControl.inst != null && PlayerControl.inst.GetSpaceShip.HasSkill(22, true))
        {
            weight *= 0.5f;
            weightColor = ColorSys.infoPos;
        }

        // Stacks show the total weight, plus the per-unit weight when it is not 1; weight 2.5 with
        // qnt 4 shows 10 followed by 2.5.
        if (qnt > 1)
        {
            resultString += ColorSys.gray + "\n" + Lang.Get(5, 56) + ": </color><b>" + weightColor + (weight * qnt).ToString("0.##") + "</color></b>";

            if (weight != 1f)
            {
                resultString += weightColor + "    (" + weight + " " + Lang.Get(5, 57) + ")</color>";
            }            
        }
        else
        {
            resultString += ColorSys.gray + "\n" + Lang.Get(5, 56) + ": </color><b>" + weightColor + weight + "</color></b>";
        }

        if (item.canBeStashed)
        {
            resultString += ColorSys.infoText3 + "<size=13>\n\n" + Lang.Get(5, 435) + "</size></color>";
        }

        // Adds blueprint progress when the player holds a category 3 blueprint for this id.
        Blueprint bp = PChar.Char.GetBlueprint(3, id, true);

        if (bp != null)
        {
            string progress = bp.GetProgress();
            resultString += ColorSys.infoText2 + "<size=13>\n\n" + Lang.Get(5, 362) + " " + progress + "</size></color>";
        }

        // The codex block is opt-in here; the price variant above passes false and adds the block
        // itself.
        if (showCodex && PChar.Char.GetTradeCodex() > 0)
        {
            resultString += AddCodexString(id);
        }

        return resultString;
    }

    /// <summary>
    /// The id goes through GetItem, so an unknown id gets the fallback item's name rather than the
    /// error text.
    /// </summary>
    public static string GetItemNameModified(int itemID, int mode = 1)
    {
        Item item = GetItem(itemID);
        if (item == null)
            return "*Item name error*";

        return GetItemNameModified(item, mode);
    }

    public static string GetItemNameModified(Item item, int mode = 1)
    {
        return GetItemNameModified(item, mode, true);
    }

    /// <summary>
    /// Wraps the name in its rarity color; mode Item_Name_Bold also makes it bold.
    /// </summary>
    public static string GetItemNameModified(Item item, int mode, bool allowColorblindMode)
    {
        if (mode == constants.Item_Name_Bold)
        {
            return GetRarityColor(item.rarity, allowColorblindMode) + "<b>" + item.itemName + "</b></color>";
        }

        return GetRarityColor(item.rarity, allowColorblindMode) + item.itemName + "</color>";
    }

    /// <summary>
    /// Blueprint id 54 with blueprint data gets a cyan label and the generated item name, without
    /// rarity color. Packages get their number appended in brackets.
    /// </summary>
    public static string GetItemNameModified(Item item, int mode, bool allowColorblindMode, CI_Data extraData)
    {
        if (item.id == 54 && extraData != null && extraData is CI_Data_Blueprint)
        {
            return "<b>" + ColorSys.cyan + Lang.Get(3, 108) + "</color></b>: " + extraData.genItem.name;
        }

        string packString = string.Empty;
        if (item.type == ItemType.Package && extraData != null && extraData is CI_Data_Package)
        {
            packString = " [#" + (extraData as CI_Data_Package).packageID + "]";
        }

        return GetItemNameModified(item, mode, allowColorblindMode) + packString;
        
    }

    public static string GetRarityColor(int rarity)
    {
        return GetRarityColor(rarity, true);
    }
    /// <summary>
    /// Rarity 1 and any value outside 0..5 use the rarity1 color. With colorblind mode allowed, the
    /// tier text from GameOptions is put in front of the color tag.
    /// </summary>
    public static string GetRarityColor(int rarity, bool allowColorblindMode)
    {
        string color;
        switch (rarity)
        {
            case (0): color = ColorSys.rarity0; break;
            case (2): color = ColorSys.rarity2; break;
            case (3): color = ColorSys.rarity3; break;
            case (4): color = ColorSys.rarity4; break;
            case (5): color = ColorSys.rarity5; break;
            default: color = ColorSys.rarity1; break;


        }

        if (allowColorblindMode)
        {
            color = GameOptions.GetColorblindTier(rarity) + color;
        }

        return color;
    }

    public static float GetRarityMod(int rarity, float rarityMod)
    {
        return GetRarityMod(rarity, rarityMod, 1f);
    }

    /// <summary>
    /// Multiplier for an item stat at a given rarity. Rarity 3 with rarityMod 1 and effectMod 1
    /// gives 1.5, and rarity 5 with rarityMod 0.5 gives 1.8. Rarity 0 ignores rarityMod and gives
    /// 0.7 for a positive effectMod, else 1.3. Values outside 0..5 give 1.
    /// </summary>
    public static float GetRarityMod(int rarity, float rarityMod, float effectMod)
    {

        float result = 1f;
        
        switch (rarity)
        {
            case (0): result = effectMod > 0 ? 0.7f : 1.3f; break;
            case (1): result = 1f; break;
            case (2): result = 1f + 0.2f * rarityMod * effectMod;  break;
            case (3): result = 1f + 0.5f * rarityMod * effectMod;  break;
            case (4): result = 1f + 1f * rarityMod * effectMod;  break;
            case (5): result = 1f + 1.6f * rarityMod * effectMod; break;
        }

        return result;
    }

    /// <summary>
    /// Price factor per rarity; values outside 0..5 give 1.
    /// </summary>
    public static float GetRarityPriceMultiplier(int rarity)
    {
        float priceMult = 1f;

        switch (rarity)
        {
            case (0): priceMult = 0.4f; break;
            case (1): priceMult = 1f; break;
            case (2): priceMult = 2f; break;
            case (3): priceMult = 5f; break;
            case (4): priceMult = 10f; break;
            case (5): priceMult = 12f; break;
        }

        return priceMult;
    }

    public static int RandomizeRarity(int rarityBooster, bool isCrafting = false)
    {
        return RandomizeRarity(rarityBooster, isCrafting, GameData.itemRandom);
    }

    /// <summary>
    /// Same roll with a floor: a result below minRarity is raised to minRarity.
    /// </summary>
    public static int RandomizeRarity(int rarityBooster, bool isCrafting, int minRarity)
    {
        int result = RandomizeRarity(rarityBooster, isCrafting, GameData.itemRandom);
        if (result < minRarity) result = minRarity;

        return result;
    }

    /// <summary>
    /// Rolls a rarity from 0 to 5 using draws from 1 to 400. The booster is capped at 360 before
    /// the difficulty and permadeath bonuses are added, so it can reach 460.
    /// </summary>
    public static int RandomizeRarity(int rarityBooster, bool isCrafting, System.Random rand)
    {
        if (rarityBooster > 360) rarityBooster = 360;

        // Make the game impossible on Hard!        
        if (GameData.data.difficulty == 1)
        {
            rarityBooster += 60;
        }

        if (GameData.data.permadeath)
        {
            rarityBooster += 40;
        }
        
        int rarity = 1;

        // Only non-crafting rolls with a booster under 40 can give rarity 0, with chance (40 -
        // booster)/400; booster 0 gives 10%. The rarity 2 roll that follows can still override it.
        if (!isCrafting && rarityBooster < 40)
        {
            int uselessAntiRarity = 40 - rarityBooster;
            if (rand.Next(1, 0 + 400 + 1) <= uselessAntiRarity)
            {
                rarity = 0;
            }
        }

        // Each tier needs its own roll after the previous tier succeeds. With booster 0 the
        // chances are 72/400 for at least rarity 2, then 68/400 for 3, 64/400 for 4 and 120/400
        // for 5. Later tiers divide the booster by 2, 3 and 4, so it helps them less.
        if (rand.Next(1, 0 + 400 + 1) <= 72 + rarityBooster)
        {
            rarity = 2;

            if (rand.Next(1, 0 + 400 + 1) <= 68 + rarityBooster / 2)
            {
                rarity = 3;

                if (rand.Next(1, 0 + 400 + 1) <= 64 + rarityBooster / 3)
                {
                    rarity = 4;

                    if (rand.Next(1, 0 + 400 + 1) <= 120 + rarityBooster / 4)
                    {
                        rarity = 5;
                    }
                    
                }
            }
        }
        

        return rarity;
    }
}
