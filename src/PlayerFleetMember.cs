using System;

/// <summary>
/// A ship of the player's own fleet; its captain is one of the player's crew members, whose
/// skills apply to the ship.
/// </summary>
[Serializable]
public class PlayerFleetMember : AIMercenaryCharacter
{
    /// <summary>
    /// The captain's CrewMember id, -1 for none.
    /// </summary>
    public int crewMemberID = -1;
}
