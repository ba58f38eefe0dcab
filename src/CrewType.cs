/// <summary>
/// Crew specialities, the index of ShipCrew.efficiency (SpaceShip.Turn reads index 1, the pilots).
/// </summary>
public enum CrewType
{
    Engineer = 0,
    Pilot = 1,
    Scientist = 2,
    Trader = 3
}
