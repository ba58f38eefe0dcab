using System;

/// <summary>
/// Extra weapon stats a turret or station gives the weapons it holds: flat range and range in
/// percent (0.1 = +10%).
/// </summary>
[Serializable]
public class WeaponStatsModifier
{
    public float rangeBonus;
    public float rangeBonusPerc;
}
