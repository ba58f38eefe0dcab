using System;

/// <summary>
/// How a hit deals damage: Normal hits shields first and then the hull, IgnoreShields goes
/// straight to the hull, ShieldsOnly only drains shields (and energy), Repair heals the hull.
/// </summary>
public enum DamageType
{
    Normal,
    ShieldsOnly,
    IgnoreShields,
    Repair
}

/// <summary>
/// The traits a hit carries besides its amount: crit chance in percent (1 to 100), crit damage
/// multiplier, mass killer, point defence and armour penetration (0 to 1). A value type, so each
/// projectile keeps its own copy.
/// </summary>
[Serializable]
public struct TDamage
{
    public float critChance;
    public float critDmgBonus;
    public bool massKiller;
    public bool pointDefense;
    public float armorPen;

    // A hit with no weapon traits (collisions, explosions, melee).
    public static readonly TDamage baseNone = new TDamage(0f, 1f, false, false, 0f);
    // Starting values of a shot before its weapon fills them in.
    public static readonly TDamage baseShot = new TDamage(0f, 1.5f, false, false, 0f);

    public TDamage(float critChance, float critDmgBonus, bool massKiller, bool pointDefense, float armorPen)
    {
        this.critChance = critChance;
        this.critDmgBonus = critDmgBonus;
        this.massKiller = massKiller;
        this.pointDefense = pointDefense;
        this.armorPen = armorPen;
    }
}
