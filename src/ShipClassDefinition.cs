/*
 * Per-class ship tuning values, edited in the inspector, with GetString turning a few of them into
 * an indented, localized tooltip block.
 */
using UnityEngine;

[System.Serializable]
public class ShipClassDefinition
{
    public ShipClassLevel shipClass = ShipClassLevel.Shuttle;

    public float baseMass = 100f;
    public float FXScale = 1f;
    public float iconScale = 1f;
    public float baseWeaponCooling = 5f;
    public float utilityRange = 20f;
    public float maxAcceleration = 50f;
    public float maxVelocity = 50f;
    public float diminishReturns = 0.1f;
    public float maxStrafe = 50f;
    public float maxLeanValue = 50f;
    public float maxTurnSpeed = 50f;

    [Tooltip("Max Heat allowed")]
    public int weaponSlotHeat = 100;

    [Tooltip("Flat Weapon Range Bonus")]
    public float weaponRangeBonus;
    public int baseItemDropChance = 10;
    public float baseStabilization;
    public int fleetSpaceUsed = 2;
    public int hangarHPRepair = 10;
    [Tooltip("Base material multiplier for crafting")]
    public int materialMultiplier = 10;

    /// <summary>
    /// Cooling, range bonus and stabilization lines appear only when nonzero; max heat always
    /// appears, and hangar repair appears only for carriers. s already holds the opening size tag,
    /// so the closing newline and tag are appended in every case.
    /// </summary>
    public string GetString(bool isCarrier)
    {
        string s = "<size=12>";
        if(baseWeaponCooling != 0f)
        {
            // The cooling value is followed by the per-second text from section 5 entry 147.
            s += "\n\t" + ColorSys.gray + Lang.Get(5, 118) + ": </color><b>" + baseWeaponCooling + "</b> " + Lang.Get(5, 147);
        }
        s += "\n\t" + ColorSys.gray + Lang.Get(5, 125) + ": </color><b>" + weaponSlotHeat.ToString("0") + "</b>";
        if(weaponRangeBonus != 0f)
        {
            s += "\n\t" + ColorSys.gray + Lang.Get(5, 119) + ": </color><b>+" + weaponRangeBonus.ToString("0") + "</b>";
        }
        if(baseStabilization != 0f)
        {
            s += "\n\t" + ColorSys.gray + Lang.Get(5, 123) + ": </color><b>" + baseStabilization + "%</b>";
        }
        if(isCarrier)
        {
            s += "\n\t" + ColorSys.gray + Lang.Get(23, 144, "</color><b>" + hangarHPRepair + "</b>");
        }

        if(s != "")
        {
            s += "\n</size>";
        }

        return s;
    }
}
