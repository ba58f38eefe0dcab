/// <summary>
/// How freely a weapon or equipment drops. Searches take everything up to a maximum level, and
/// higher levels also widen the power range (EquipmentDB, GameDataInfo.GetRandomWeapon).
/// </summary>
public enum DropLevel
{
    Normal,
    Epic,
    Legendary,
    DontDrop
}
