/// <summary>
/// Kinds of weapon components and crafted weapons. None (0) is also the "all weapons" index of
/// the ship's per-type damage bonuses.
/// </summary>
public enum WeaponType
{
    None = 0,
    Booster,
    MiningLaser,
    Missile,
    Torpedo,
    Mine,
    Repair
}
