using System;

/// <summary>
/// One reward of a quest; the parameters by type are listed on QuestRewardType.
/// </summary>
[Serializable]
public struct QuestReward
{
    public QuestRewardType type;
    public int par1;
    public int par2;
    public int par3;
}
