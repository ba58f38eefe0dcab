using System;

/// <summary>
/// Ruins of an ancient civilisation in a sector, a place exploration quests send the player to
/// (GameDataInfo.GetSectorForQuest).
/// </summary>
[Serializable]
public class AncientRuin : SectorPOI
{
    public bool explored;
}
