/// <summary>
/// Hit effect shown by Entity.ShowFX, stored as an int in WeaponImpact.mode. SingleHit, BigHit and
/// beamHuge are the strong hits that always show an effect on shields (modes 0, 1 and 4).
/// </summary>
public enum ImpactMode {
    SingleHit = 0,
    BigHit = 1,
    Beam = 2,
    Repair = 3,
    beamHuge = 4
}
