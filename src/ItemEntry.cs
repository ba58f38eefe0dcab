/// <summary>
/// Item type codes shared by cargo, loot and blueprints: 1 = weapon, 2 = equipment, 3 = item
/// (goods), 4 = ship, 5 = crew member.
/// </summary>
public static class ItemEntry
{
    public const int ENTRY_ITEM = 3;
    public const int ENTRY_SHIP = 4;
    public const int ENTRY_CREW = 5;
}
