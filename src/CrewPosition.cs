/// <summary>
/// Seat a crew member takes on a ship. The numbers match CrewType, so ShipCrew.efficiency can be
/// indexed by either (Station hires engineers with skill 0 and pilots with skill 1).
/// </summary>
public enum CrewPosition
{
    Engineer = 0,
    Pilot = 1,
    Scientist = 2,
    Trader = 3
}
