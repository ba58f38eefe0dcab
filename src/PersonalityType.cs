/// <summary>
/// Trait of a crew member; each gives a small ship bonus (ShipCrew.ApplyTraitShipBonuses).
/// </summary>
public enum PersonalityType
{
    Cheerful = 0,
    Disciplined = 1,
    Aggressive = 2,
    Cautious = 3,
    Greedy = 4
}
