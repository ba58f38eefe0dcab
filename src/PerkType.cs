/// <summary>
/// Perk kinds, in the order the new-game setup applies starting perks (capacity first, then
/// experience and feat, then karma and volatile); a background perk is kept apart.
/// </summary>
public enum PerkType
{
    Background = 0,
    Capacity = 1,
    Experience = 2,
    Feat = 3,
    Karma = 4,
    Volatile = 5
}
