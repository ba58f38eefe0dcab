using System;

/// <summary>
/// Crew places of one position on a ship model (ShipModelData.crewSpace): at least minRequired
/// crew keep that position at full efficiency, and at most maxAllowed may sit there.
/// </summary>
[Serializable]
public class CrewSeat
{
    public CrewPosition position;
    public int minRequired = 1;
    public int maxAllowed = 1;

    public int Capacity
    {
        get { return Math.Max(maxAllowed, minRequired); }
    }
}
