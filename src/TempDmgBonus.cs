using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A damage bonus that lasts for a while, for one weapon type. Type 0 is the bonus for every
/// weapon: callers multiply SpaceShip.DamageMod(0) with DamageMod of the weapon's own type.
/// </summary>
public class TempDmgBonus
{
    public int weaponType;
    public float bonus;
    public float endTime;

    public TempDmgBonus(int weaponType, float bonus, float duration)
    {
        this.weaponType = weaponType;
        this.bonus = bonus;
        this.endTime = Time.time + duration;
    }

    /// <summary>
    /// Sum of the bonuses still running for exactly this type; expired ones are removed.
    /// </summary>
    public static float GetTempDmgBonus(int type, List<TempDmgBonus> list)
    {
        if (list == null) {
            return 0f;
        }

        float total = 0f;
        for (int i = list.Count - 1; i >= 0; i--) {
            if (Time.time >= list[i].endTime) {
                list.RemoveAt(i);
                continue;
            }
            if (list[i].weaponType == type) {
                total += list[i].bonus;
            }
        }
        return total;
    }
}
