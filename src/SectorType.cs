/// <summary>
/// Kind of sector; GameDataInfo.GetRandomSector compares (int)type with a number, -1 for any.
/// </summary>
public enum SectorType
{
    Normal,
    Nebula,
    AsteroidRush,
    PitchBlack,
    ShipGraveyard
}
