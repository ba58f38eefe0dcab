/*
 * Defines a serializable effect entry and a ScriptableObject equipment asset whose mass, energy
 * cost, price, display text and crafting recipe are computed on request from its inspector fields.
 * Rarity enters most numbers through ItemDB.GetRarityMod, combined with rarityMod, rarityCostMod
 * or a per-effect mod. Effects are found by their integer type, and the first effect's type alone
 * decides the drone and impulse-drive checks. Text methods wrap values in rich-text color and bold
 * tags and fill localized templates from Lang.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class Effect
{
    /// <summary>
    /// Integer key matched by GetEffect and by the type-specific branches in GetEffectString.
    /// </summary>
    public int type = 0;
    public float value = 0;
    public string description = string.Empty;
    [Tooltip("0 == not unique, 1 == light, 2 == hard. If the sum of 2 equipment uniquelevel is 3, they can't be installed at the same time.")]
    public int uniqueLevel = 0;
    [Tooltip("Rarity modifier applied only for this effect")]
    public float mod = 1;
}

[CreateAssetMenu(menuName = "Objects/Equipment")]
public class Equipment : ScriptableObject
{
    [HideInInspector]
    public int id;
    public string refName;
    public bool activated;
    public float energyCost;
    public bool energyCostPerShipClass;
    [Tooltip("Does rarity affects energy cost?")]
    public float rarityCostMod;
    [Tooltip("Mass flat (applied first)")]
    public float massFlat;
    [Tooltip("Mass modifier (applied last)")]
    public float massChange;
    public EquipmentType type;
    [SerializeField]
    public List<Effect> effects;

    /// <summary>
    /// Returns techLevel whatever rarity is passed.
    /// </summary>
    public int TechLevel(int rarity)
    {
        return techLevel;
    }

    public float MassChange(int rarity)
    {
        // Positive values are divided by the rarity factor and zero or negative ones multiplied by
        // it; with a factor of 2, 0.2 becomes 0.1 and -0.2 becomes -0.4.
        if (massChange > 0) { //for mod equipment, better rarities have lower mass
            return massChange / ItemDB.GetRarityMod(rarity, rarityMod);
        } else {
            return massChange * ItemDB.GetRarityMod(rarity, rarityMod);
        }
    }
    public float MassFlat(int rarity)
    {

        // Same sign split as MassChange, applied to the flat mass term with the same rarityMod.
        if (massFlat > 0) {
            return massFlat / ItemDB.GetRarityMod(rarity, rarityMod);
        } else {
            return massFlat * ItemDB.GetRarityMod(rarity, rarityMod);
        }
    }

    public Effect GetEffect(int type)
    {
        if (effects != null) {
            // Linear scan that returns the first effect with a matching type; later duplicates are
            // never reached, and a null list or no match yields null.
            for (int i = 0; i < effects.Count; i++) {
                if (effects[i].type == type) {
                    return effects[i];
                }
            }
        }

        return null;
    }

    public bool IsDrone {
        get {
            // Only effects[0] is inspected, so a matching type further down the list does not
            // count.
            if (effects != null && effects.Count > 0 && (effects[0].type == 17 || effects[0].type == 18))
                return true;
            return false;
        }
    }

    public bool IsImpulseDrive {
        get {
            if (effects != null && effects.Count > 0 && (effects[0].type == 3))
                return true;
            return false;
        }
    }

    [Tooltip("Replace other unique equipment already installed?")]
    public bool uniqueReplacement;
    [Tooltip("if true, the equipment cannot be removed, only replaced.")]
    public bool permanent;
    public ShipClassLevel minShipClass = ShipClassLevel.Shuttle;
    public bool enableChangeKey = true;
    public ReputationRequisite repReq;
    public DropLevel dropLevel;
    public float space = 1;
    public int techLevel = 1;
    public int sortPower = 1;
    public float rarityMod = 1;

    public string GetNameModified(int rarity, int mode)
    {
        // Convenience overload that lets the rarity color use colorblind mode.
        return GetNameModified(rarity, mode, true);
    }
    public string GetNameModified(int rarity, int mode, bool allowColorblindMode)
    {
        // Both branches open with the rarity color string and close with </color>; only the bold
        // mode adds b tags around equipName.
        if (mode == constants.Item_Name_Bold) {
            return ItemDB.GetRarityColor(rarity, allowColorblindMode) + "<b>" + equipName + "</b></color>";
        } else {
            return ItemDB.GetRarityColor(rarity, allowColorblindMode) + equipName + "</color>";
        }
    }

    // Price from mod level
    public float price {
        get {
            // With techLevel 1 and sortPower 1, itemLevel is 2, so space 1 gives 40 + 140 + 40 =
            // 220; space 0 gives 180, raised to 252 below.
            float bprice = 40 + itemLevel * 70 + space * 40;

            if (space == 0) {//software, dont allow software to be sold cheaper
                bprice *= 1.4f;
            }

            return bprice;
        }
    }

    // rarity price mod
    public float Price(int rarity)
    {
        // Price scales the rarity-independent base price by the rarity multiplier from ItemDB.
        return price * ItemDB.GetRarityPriceMultiplier(rarity);
    }

    // indicates if this object can be sold in bars and another places
    [Header("Loot and Trade")]
    public int sellChance = 100;
    [Tooltip("Chance of being added to loot pool")]
    public int lootChance = 100;
    // displays info that this equipment spawns in arena
    public bool spawnInArena = true;

    [Space]
    public Sprite sprite;

    public float EnergyCost(int shipClass, int rarity)
    {
        float cost = energyCost;

        // Rarity lowers the cost only when rarityCostMod is positive; otherwise the raw energyCost
        // is used.
        if (rarityCostMod > 0) { // definition of uniques
            cost = energyCost / ItemDB.GetRarityMod(rarity, rarityCostMod);
        }

        if (energyCostPerShipClass) {
            // The cost doubles per class step above 1: shipClass 1 keeps it, shipClass 3
            // multiplies by 4, shipClass 0 halves it.
            return cost * Mathf.Pow(2, shipClass - 1);
        } else {
            return cost;
        }
    }

    public int itemLevel {
        // itemlevel == equipment level
        get {
            return techLevel + sortPower;
        }
    }

    public bool CheckReputationRequisite()
    {
        // A requirement of 0 skips the rank lookup; otherwise the player's rank with
        // repReq.factionIndex must reach repNeeded.
        if (repReq.repNeeded == 0)
            return true;

        if (PChar.GetRepRank(repReq.factionIndex) >= repReq.repNeeded)
            return true;

        return false;
    }

    public int activeEquipmentIndex;
    public KeyCode defaultKey;

    public GameObject buff;
    public int requiredQnt = 0;
    public int requiredItemID = -1;
    public float addCargoSpaceForReqItem;

    [HideInInspector]
    public string equipName; // Preview only
    [HideInInspector]
    public string description; // Preview only

    [Header("Blueprint Crafting:")]
    [Tooltip("Materials, if predefined. If not, will be auto generated.")]
    // Preview only
    public List<CraftMaterial> craftingMaterials;

    /// <summary>
    /// Get Crafting Materials, if predefined returns it, otherwise return autogenerated
    /// </summary>
    /// <returns></returns>
    public List<CraftMaterial> GetCraftingMaterials()
    {
        List<CraftMaterial> materials = new List<CraftMaterial>();

        // Predefined materials go through Crafting.AddMaterialToList instead of being copied, and
        // the early return means no generated materials are added.
        if (craftingMaterials != null && (craftingMaterials.Count > 0)) {
            for (int i = 0; i < craftingMaterials.Count; i++) {
                Crafting.AddMaterialToList(craftingMaterials[i].itemID, craftingMaterials[i].quantity, materials);
            }
            return materials;
        }

        Crafting.AddBaseComponentForLevel(itemLevel, space, materials);

        // RoundToInt rounds halves to even, so a minShipClass value of 1 gives 1 + 0 = 1 and a
        // value of 3 gives 1 + 2 = 3.
        int componentCount = 1 + Mathf.RoundToInt((int)minShipClass / 2f);
        int materialID = Crafting.GetCommonMaterialID(itemLevel);
        materials.Add(new CraftMaterial(materialID, componentCount));

        int specialMaterialQuantity = 0;

        // Drop level 0 adds nothing, 1 gives one special component and 2 or more gives three; a
        // positive faction index adds one, so the total is 0 to 4.
        if ((int)dropLevel >= 1) {
            specialMaterialQuantity = 1;
            if ((int)dropLevel >= 2)
                specialMaterialQuantity = 3;
        }

        if (repReq.factionIndex > 0)
            specialMaterialQuantity++;

        if (specialMaterialQuantity > 0) {
            // The special component depends on this asset's id, with a fixed first argument of 2.
            materialID = Crafting.GetSpecialComponentID(2, id);
            materials.Add(new CraftMaterial(materialID, specialMaterialQuantity));
        }

        return materials;
    }
    #region OLD
    public string GetEquipmentType(string colorStr)
    {
        // The localized type label is read from table 0 at index 360 plus the enum value.
        return colorStr + "<size=12><b>" + Lang.Get(0, 360 + (int)type) + "</b></size></color>";
    }
    #endregion
    #region without BASIC EXTENSIONS
    /// <summary>
    /// Builds one formatted effect line prefixed with a newline, or an empty string when the line
    /// is suppressed.
    /// </summary>
    public string GetEffectString(Effect effect, int rarity, float rarityMod, int shipClass)
    {
        string att = string.Empty; //attribute
        string posColor = ColorSys.silver;
        float effectVal = effect.value;
        string val; //value separate from attributes in order to apply colors more effectively

        // The rarityMod parameter shadows the field; passing 0 skips rarity scaling and keeps the
        // silver color.
        if (rarityMod != 0) {
            effectVal *= ItemDB.GetRarityMod(rarity, rarityMod, effect.mod);

            if (rarity > 1) //apply high boni color over customized effects
                posColor = ColorSys.infoPos;
        }

        // The multiplier is 1.0 for shipClass 1 and 2.2 for shipClass 3.
        if (effect.type == 30) //shield regeneration
            effectVal *= 0.4f + shipClass * 0.6f;

        //float back to normal value
        if (effect.type == 49 || effect.type == 50 || effect.type == 62)
        {
            if (effectVal < 0)
                effectVal = 0;
        }

        string diff = "";

        bool integer = false;
        bool replacement = false;
        bool negative = false;

        if (effect.type == 50) //CHARGE WEAPON TIME
        {
            // An effectVal of 2 gives diff (1.1 - 0.3) * 100 = "80%" and a displayed value of 8.
            diff = ((1.1f - (effectVal * 0.15f)) * 100).ToString("0") + "%";
            effectVal = 10 - effectVal;
            replacement = true;
        }

        //behavior for specific effect types
        if (effect.type == 51 || effect.type == 40)
        {
            integer = true;
        }

        if (effect.type == 65)
            effectVal *= 100;

        // Non-integer values show at most one decimal, so 2.46 becomes "2.5".
        val = integer ? Mathf.RoundToInt(effectVal).ToString("0") : effectVal.ToString("0.#");

        if (effect.type == 39)
            val = (effectVal > 1 ? "+" : "") + ((effectVal - 1) * 100).ToString("0.#");

        if (effect.type == 61)
        {
            // With effectVal 1.25, val is "+25%" and diff is -(1 - 0.8) = "-20%"; a value of
            // exactly 1 marks the line negative, so nothing is returned.
            float perc = (effectVal - 1);
            val = (perc > 0 ? "+" : "") + (perc * 100).ToString("0") + "%";
            perc = -(1 - (1 / effectVal));
            diff = (perc > 0 ? "+" : "") + (perc * 100).ToString("0") + "%";
            replacement = true;

            if (effectVal == 1)
                negative = true;
        }

        if (effect.type == 63)
            val = effectVal.ToString("0.##") + "x";
        if (effect.type == 69)
            val = (effectVal > 0 ? "+" : "") + (effectVal * 100).ToString("0") + "%";

        // Replacement types pass diff as a second template argument after the value.
        if (!replacement)
            att = Lang.Get(4, effect.type, posColor + val);
        else
            att = Lang.Get(4, effect.type, posColor + val, posColor + diff);

        // Types 71 to 76 replace att entirely: 71 to 74 map to indices 309 to 312 of table 5,
        // while 75 and 76 share index 391.
        if (effect.type >= 71 && effect.type <= 76) {

            val = posColor + (effectVal > 0 ? "+" : "") + (effectVal * 100).ToString("0.#") + "%</color>";
            int langIndex = 391;

            if (effect.type <= 74)
                langIndex = 309 + (effect.type - 71);

            att = "<b>" + ColorSys.silver + Lang.Get(5, langIndex, val) + "</b>";
        }

        if (!negative && att != "")
            return "\n" + att;
        else
            return "";
    }
    #endregion

    public string GetAdditionalDescription()
    {
        // Game Mechanics Help - additional description section
        string dec = string.Empty;

        // Each recognised effect type appends one localized line; the result is wrapped in the
        // info color only when something was appended.
        if (effects.Find(i=>i.type == 6) != null)
            dec += Lang.Get(6, 119) + "\n";

        if (effects.Find(i => i.type == 70) != null) //WEAPON ASSIST
        {
            // The help text is filled with the key currently bound to input 7, as reported by
            // GameManager.
            string key = GameManager.instance.GetKeyBound(7, true);
            dec += Lang.Get(6, 120, key) + "\n";
        }

        if (dec != string.Empty)
            return ColorSys.infoText + dec + "</color>";
        else
            return string.Empty;
    }
}
