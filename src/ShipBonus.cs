using UnityEngine;

/// <summary>
/// A bonus a ship gets from its role, manufacturer, model, enhancements or crew (asset). Each
/// kind overrides the hooks it uses; a bonus that has nothing to add at a step leaves it alone:
/// ApplyPreBonus runs before the gear is counted, ApplyBonus on the ship after it (or on the
/// pilot), ApplyFleetShipBonus on the fleet ships escorting this one.
/// </summary>
public class ShipBonus : ScriptableObject
{
    [HideInInspector]
    public int id;
    [Tooltip("Enhancement rank 0 to 3: sets the crafting cost when installed as a ship enhancement.")]
    public int shipEnhancementRank;
    [Tooltip("Offered in the workshop as a ship enhancement.")]
    public bool isEnhancement;

    // Set while a list of bonus texts is built, so the "fleet ships gain" and "drones gain"
    // headers are written once per list.
    public static bool hideFleetShipGainText;
    public static bool hideDronesGainText;

    public virtual void ApplyPreBonus(SpaceShip ss, int level)
    {
    }

    public virtual void ApplyBonus(SpaceShip ss, int level, float mod = 1f)
    {
    }

    public virtual void ApplyBonus(BaseCharacter character, int level, float mod = 1f)
    {
    }

    public virtual void ApplyFleetShipBonus(SpaceShip ss, int level)
    {
    }

    public virtual string GetStr(int level, float mod, string colorStr)
    {
        return string.Empty;
    }

    /// <summary>
    /// The bonus text; nested puts every line after the first one tab further in, for lists
    /// that already indent their entries.
    /// </summary>
    public string GetStr(int level, float mod, string colorStr, bool nested)
    {
        string s = GetStr(level, mod, colorStr);
        if (nested) {
            s = s.Replace("\n", "\n\t");
        }
        return s;
    }
}
