using System;

/// <summary>
/// A crew member seated on a ship (SpaceShipData.members). The order of the list ranks the crew
/// of each position: the first is the chief, the next the second and third in command.
/// </summary>
[Serializable]
public class AssignedCrewMember
{
    public int crewMemberID;
    public CrewPosition position;
}
