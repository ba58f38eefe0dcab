using System;

/// <summary>
/// One step of a quest. The parameters depend on the type, e.g. GoToStation: par1 station id;
/// LoadPackage: par1 package id, par2 package item; ObtainItem: par1 item type, par2 item id, par3
/// rarity, par4 amount; Clear_Eliminate: par1/par2 sector x/y, par3 target sector or hideout;
/// DefeatNPC: par1 NPC index, par3 sector index.
/// </summary>
[Serializable]
public struct QuestObjective
{
    public QuestObjectiveType type;
    public int par1;
    public int par2;
    public int par3;
    public int par4;
}
