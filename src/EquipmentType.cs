/// <summary>
/// Equipment categories. The value picks the type name in language table 0 (entry 360 + type) and
/// the sort order of the equipment catalogue; types up to WeaponMount are projectile or missile
/// weapon mounts.
/// </summary>
public enum EquipmentType
{
    WeaponMount = 1
}
