/*
 * Records a crafting blueprint as an item category, an item id and a float progress whose whole
 * part is the level. GetRandomBlueprint rolls a category and an item, then re-rolls while the
 * player already has that blueprint maxed. The level and max-level checks look the item up in
 * ItemDB, and GetProgress builds a rich-text label showing progress toward the next level.
 */
using System;
using UnityEngine;

[Serializable]
public class Blueprint
{   
    public int itemType;
    public int itemID;
    public float progress;
    /// <summary>
    /// Truncates progress, so progress 2.35 gives level 2 and GetProgress shows "35%" toward level
    /// 3.
    /// </summary>
    public int level {
        get { return (int)progress; }
    }

    /// <summary>
    /// Single-level blueprints count as maxed at level 1; multi-level ones count as maxed at 4.
    /// </summary>
    public bool atMaxLevel {
        get { return level >= 4 || level == 1 && !hasMultiLevel; }
    }

    public bool hasMultiLevel {
        get {
            return itemType <= 2 || (itemType == 3 && ItemDB.GetItem(itemID).type == ItemType.Ammunition);
        }
    }

    // Only some blueprints are better at higher levels.
    // For other blueprints, progress is just a measure of experience, but doesn't make it better.
    public bool levelAffectsYield {
        get {
            return itemType == 3 && ItemDB.GetItem(itemID).craftingLevelAffectsYield;
        }
    }

    public Blueprint (int newItemType, int newItemID, float startingProgress)
    {
        itemType = newItemType;
        itemID = newItemID;
        progress = startingProgress;
    }

    public string GetProgress () 
    {
        if (level < 4 && hasMultiLevel) {
            int nextLevel = level+1;
            string dotColor = ItemDB.GetRarityColor (nextLevel);
            string nextLevelText = dotColor + Lang.Get (23, 71, nextLevel) + "</color>";
            string formattedProgress = ((progress - level)*100).ToString("0.#") + "%";
            return "<b>(" + Lang.Get (5, 369, formattedProgress, nextLevelText) + ")</b>";
        }
        return string.Empty;
    }

    public static Blueprint GetRandomBlueprint (
        int type, int level, DropLevel dropLevel, int faction, int maxedPasses, System.Random rand)
    {
        Blueprint blueprint = null;
        if (type == -1) {
            // rand.Next(1, 4) returns 1, 2 or 3, so a random roll never picks category 4.
            type = rand.Next(1, 4);
        }
        // Cap the number of blueprints.
        if (type == 3 && ItemDB.HasAllRandomBlueprints()) {
            type = rand.Next(1, 3);
        }

        // Avoid blueprints that are maxed already.
        int passes=0;
        // The do-while makes at least one roll even when maxedPasses is zero or less. Each new
        // blueprint starts at progress 1, which is level 1.
        do {
            if (type == 1) {
                TWeapon w = GameData.data.GetRandomWeapon(99, 1, level, WeaponType.None, dropLevel, faction, 0, rand);
                blueprint = new Blueprint(1, w.index, 1);
            }
            if (type == 2) {
                Equipment e = EquipmentDB.GetRandomEquipment(0, 99, 1, level, -1, ShipClassLevel.Kraken, faction, false, dropLevel, 0, rand);
                blueprint = new Blueprint(2, e.id, 1);
            }
            if (type == 3) {
                Item item = ItemDB.GetRandomItem(level, true, rand, 5, false);
                blueprint = new Blueprint(3, item.id, 1);
            }
            if (type == 4) {
                ShipModelData m = ShipDB.GetRandomModel(0, 6, faction, level, true, false, true, rand);
                blueprint = new Blueprint(4, m.id, 1);
            }
            passes++;
        } while (passes < maxedPasses && PChar.Char.HasBlueprintMaxed(blueprint));

        return blueprint;
    }
}
