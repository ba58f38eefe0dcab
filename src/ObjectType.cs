/// <summary>
/// Kinds of pooled effect objects (FXPool.type, GameManager.SpawnFX). None spawns nothing.
/// </summary>
public enum ObjectType
{
    None,
    SingleHitFX,
    BigHitFX,
    BeamHitFX,
    RepairFX,
    beamHugeFX,
    ShieldHitFX,
    VenghiShieldHitFX,
    ExplodeSmallFX,
    ExplodeLargeFX
}
