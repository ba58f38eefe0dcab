using System;

/// <summary>
/// A reputation change a perk makes when taken (PChar.ApplyPerkRepChanges): either sets the
/// faction to a rank (setRankValue, -3 to 3, plus modifier points) or adds modifier points.
/// </summary>
[Serializable]
public class ReputationChange
{
    public TFaction faction;
    public bool setToRank;
    public int setRankValue;
    public int modifier;
}
