using System;

/// <summary>
/// A drifting object hooked by the tractor beam that travels with the ship on a warp, as long as
/// the ship's towage capacity covers spaceOccupied (GameDataInfo.CommitTowedObjects).
/// </summary>
[Serializable]
public class TowedObject
{
    public DriftingObject driftingObject;
    public float spaceOccupied;
}
