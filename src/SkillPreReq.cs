using System;

/// <summary>
/// How the (at most two) prerequisites of a skill combine.
/// </summary>
public enum PreReqMode
{
    AND = 0,
    OR = 1
}

/// <summary>
/// Skill: another skill needs qnt points. SkillTree: the tree skillID needs qnt points in total.
/// </summary>
public enum PreReqType
{
    Skill = 0,
    SkillTree = 1
}

[Serializable]
public class SkillPreReq
{
    public PreReqType type;
    public int skillID;
    public int qnt = 1;
}
