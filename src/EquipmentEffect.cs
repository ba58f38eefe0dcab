/// <summary>
/// Effect type numbers (Effect.type) that code refers to by name.
/// </summary>
public enum EffectType
{
    HullExtra = 38,     // flat hull points from plating
    ArmorPower = 40,    // flat armour
    Cloak = 24,
    Cloak2 = 25,
    CargoBayShield = 26,
    EnergyShield = 28,
    FighterScreen = 29,
    JamShip = 31,
    PerkRequisite = 42, // tech level that knowledge can stand in for
    EmergencyWarp = 77  // warp drive activator may jump to the nearest sector
}

/// <summary>
/// Effect type numbers as int constants, for comparing with Effect.type.
/// </summary>
public static class EquipmentEffect
{
    public const int _ArmorPower = (int)EffectType.ArmorPower;
    public const int _Cloak = (int)EffectType.Cloak;
    public const int _Cloak2 = (int)EffectType.Cloak2;
    public const int _CargoBayShield = (int)EffectType.CargoBayShield;
    public const int _EnergyShield = (int)EffectType.EnergyShield;
    public const int _FighterScreen = (int)EffectType.FighterScreen;
    public const int _JamShip = (int)EffectType.JamShip;
    public const int _PerkRequisite = (int)EffectType.PerkRequisite;
}
