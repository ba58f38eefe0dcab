using System;

/// <summary>
/// Reputation needed to buy or use a faction item: the rank repNeeded (0 for none) with factionIndex
/// (0 or less for a neutral item).
/// </summary>
[Serializable]
public struct ReputationRequisite
{
    public int factionIndex;
    public int repNeeded;
}
