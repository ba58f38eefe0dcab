using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's character, saved with the game (GameDataInfo.character, PChar.Char): level and
/// XP, skill points and skills, knowledge, perks and the reputation limits they set,
/// blueprints, quests, escorts and tutorial flags.
/// Knowledge types: 0 tech level, 1 space pilot, 2 fleet commander, 3 leadership, 4 geology,
/// 5 explorer. Passives: one per skill tree, the points spent in it.
/// </summary>
[Serializable]
public class PlayerCharacter : BaseCharacter
{
    public const int KnowledgeCount = 6;
    public const int PassiveCount = 5;
    public const int ExclusiveGroupCount = 16;
    /// <summary>
    /// Most passive points that count where a passive is limited.
    /// </summary>
    public const int PassiveCap = 10;
    /// <summary>
    /// A source this many levels below the knowledge still counts 1; at the same level it counts
    /// this much, and at most MaxRelevantRank.
    /// </summary>
    private const int RelevantRange = 3;
    private const int MaxRelevantRank = 6;
    private const int XpTypeCount = 7;

    public float currXP;
    public int skillPoints;
    /// <summary>
    /// Points in each skill, by skill id.
    /// </summary>
    public int[] SK = new int[SkillDB.MaxSkills];
    /// <summary>
    /// 1 where an exclusive skill group is taken.
    /// </summary>
    public int[] exclusiveGroup = new int[ExclusiveGroupCount];
    public int[] passive = new int[PassiveCount];

    public int techLevel = 1;
    public int fighterPilot;
    public int fleetCommander;
    public int leadership;
    public int geology;
    public int explorer;
    /// <summary>
    /// Points gathered toward the next value of each knowledge.
    /// </summary>
    public float[] knowledgeXP = new float[KnowledgeCount];

    // Rebuilt by every ship calculation (ResetCharacterBaseValues, then perks and gear).
    public float xpMod;
    public float techLevelXpMod;
    public float spacePilotXpMod;
    public float fleetCommanderXpMod;
    public float geologyXpMod;
    public float explorerXpMod;
    public int marketInsight;
    public int asteroidAnalyzer;
    private int tradeCodex;

    public TradeCodex codex = new TradeCodex();
    public Reputation rep;
    /// <summary>
    /// Reputation bounds by faction from the held perks (UpdatePerkRepLimits);
    /// Reputation.VerifyReputationLimits keeps the values inside them.
    /// </summary>
    public int[] repMinLimit;
    public int[] repMaxLimit;

    public bool showTutorial = true;
    public byte[] tutorialSeen;

    public List<Quest> activeQuests = new List<Quest>();
    public List<AIMercenaryCharacter> mercenaries = new List<AIMercenaryCharacter>();
    public List<Blueprint> blueprints = new List<Blueprint>();

    public float lastFiveMinuteCheckTime;
    /// <summary>
    /// XP earned by source type (PChar.EarnXP types 0 to 6).
    /// </summary>
    public float[] xpCount = new float[XpTypeCount];

    public PlayerCharacter(string name)
    {
        this.name = name;
    }

    public override void ResetCharacterBaseValues()
    {
        base.ResetCharacterBaseValues();
        xpMod = 0f;
        techLevelXpMod = 0f;
        spacePilotXpMod = 0f;
        fleetCommanderXpMod = 0f;
        geologyXpMod = 0f;
        explorerXpMod = 0f;
        marketInsight = 0;
    }

    #region Level and XP
    /// <summary>
    /// Total XP at which a level starts: 0 for level 1, then 1000 more per level plus 500 more
    /// for each level after the second (1000, 2500, 4500, ...).
    /// </summary>
    public float GetlevelEXP(int level)
    {
        if (level <= 1)
        {
            return 0f;
        }
        int n = level - 1;
        return 1000f * n + 250f * n * (n - 1);
    }

    /// <summary>
    /// Sources below this level give only a token amount of XP (PChar.EarnXP).
    /// </summary>
    public int GetMinimumRelevantLevel(int level)
    {
        return Mathf.Max(1, level - 5 - level / 10);
    }

    /// <summary>
    /// One level more: a skill point, and leadership grows with the character.
    /// </summary>
    public void LevelUP()
    {
        level++;
        skillPoints++;
        if (leadership < PChar.maxLevel)
        {
            leadership++;
        }
        PChar.VerifyLevelPerkUnlocks();
    }

    public void AddXpCount(int type, float amount)
    {
        ValidateXpCount();
        if (type >= 0 && type < XpTypeCount)
        {
            xpCount[type] += amount;
        }
    }

    private void ValidateXpCount()
    {
        if (xpCount == null || xpCount.Length < XpTypeCount)
        {
            float[] old = xpCount;
            xpCount = new float[XpTypeCount];
            if (old != null)
            {
                Array.Copy(old, xpCount, old.Length);
            }
        }
    }

    /// <summary>
    /// XP earned per source, one line each (labels: section 7, lines 210 + type, total 217).
    /// </summary>
    public string GetXpCount()
    {
        ValidateXpCount();
        string text = string.Empty;
        float total = 0f;
        for (int i = 0; i < XpTypeCount; i++)
        {
            total += xpCount[i];
            text += Lang.Get(SkillDB.LangSection, 210 + i) + ": <b>" + xpCount[i].ToString("N0") + "</b>\n";
        }
        return text + Lang.Get(SkillDB.LangSection, 217) + ": <b>" + total.ToString("N0") + "</b>\n";
    }
    #endregion

    #region Knowledge
    private int GetKnowledge(int type)
    {
        switch (type)
        {
            case 0: return techLevel;
            case 1: return fighterPilot;
            case 2: return fleetCommander;
            case 3: return leadership;
            case 4: return geology;
            case 5: return explorer;
        }
        return 0;
    }

    private void SetKnowledge(int type, int value)
    {
        switch (type)
        {
            case 0: techLevel = value; break;
            case 1: fighterPilot = value; break;
            case 2: fleetCommander = value; break;
            case 3: leadership = value; break;
            case 4: geology = value; break;
            case 5: explorer = value; break;
        }
    }

    /// <summary>
    /// Points needed to raise a knowledge from value to value + 1: 10, then 2 more per value.
    /// </summary>
    private float KnowledgePointsNeeded(int value)
    {
        return 10f + value * 2f;
    }

    /// <summary>
    /// Adds points to a knowledge; returns true when that raised it by one. Leftover points carry
    /// over, and nothing is gained once it is at the maximum level.
    /// </summary>
    public bool KnowledgeUp(int type, int points)
    {
        if (type < 0 || type >= KnowledgeCount || points <= 0)
        {
            return false;
        }
        ValidateKnowledgeXP();
        int value = GetKnowledge(type);
        if (value >= PChar.maxLevel)
        {
            return false;
        }
        knowledgeXP[type] += points;
        float needed = KnowledgePointsNeeded(value);
        if (knowledgeXP[type] < needed)
        {
            return false;
        }
        knowledgeXP[type] -= needed;
        SetKnowledge(type, value + 1);
        return true;
    }

    /// <summary>
    /// Fraction (0 to 1) of the way to the next value of a knowledge once these points are added.
    /// </summary>
    public float GetKnowledgeProgressWithPoints(int type, int points)
    {
        ValidateKnowledgeXP();
        float needed = KnowledgePointsNeeded(GetKnowledge(type));
        return Mathf.Clamp01((knowledgeXP[type] + points) / needed);
    }

    private void ValidateKnowledgeXP()
    {
        if (knowledgeXP == null || knowledgeXP.Length < KnowledgeCount)
        {
            knowledgeXP = new float[KnowledgeCount];
        }
    }

    /// <summary>
    /// Knowledge points a source of baseLevel is worth to a knowledge at the given value: 3 at the
    /// same level, one less per level below (nothing from 3 below), one more per level above up
    /// to 6; then flatBonus is added and mod scales the sum. 0 means the source teaches nothing.
    /// </summary>
    public int GetRelevantLevelRank(int knowledge, int baseLevel, int flatBonus, float mod)
    {
        int rank = baseLevel - knowledge + RelevantRange;
        if (rank <= 0)
        {
            return 0;
        }
        if (rank > MaxRelevantRank)
        {
            rank = MaxRelevantRank;
        }
        rank += flatBonus;
        return Mathf.Max(0, Mathf.RoundToInt(rank * (1f + mod)));
    }

    /// <summary>
    /// The rank (1 to 6) as an index from the first rank name (0 to 5).
    /// </summary>
    public int GetRelevantLevelRankClamped(int rank)
    {
        return Mathf.Clamp(rank, 1, MaxRelevantRank) - 1;
    }
    #endregion

    #region Skills
    /// <summary>
    /// Points spent in all skills of a tree.
    /// </summary>
    public int GetSkillTreeLevel(int tree)
    {
        Skill[] skills = SkillDB.Skills;
        int total = 0;
        for (int i = 0; i < skills.Length && i < SK.Length; i++)
        {
            if (skills[i].tree == tree)
            {
                total += SK[i];
            }
        }
        return total;
    }

    public void UpdatePassives()
    {
        if (passive == null || passive.Length < PassiveCount)
        {
            passive = new int[PassiveCount];
        }
        for (int i = 0; i < PassiveCount; i++)
        {
            passive[i] = GetSkillTreeLevel(i);
        }
    }

    public int PassiveLimited(int index)
    {
        return Mathf.Min(passive[index], PassiveCap);
    }
    #endregion

    #region Perks and reputation
    /// <summary>
    /// Rebuilds the reputation bounds from the held perks: each perk limit narrows the bounds of
    /// its faction to the value range of its ranks (ranks as in PChar.GetRepRank).
    /// </summary>
    public void UpdatePerkRepLimits()
    {
        int count = (rep != null && rep.value != null) ? rep.value.Length : 0;
        repMinLimit = new int[count];
        repMaxLimit = new int[count];
        for (int i = 0; i < count; i++)
        {
            repMinLimit[i] = int.MinValue;
            repMaxLimit[i] = int.MaxValue;
        }
        if (perks == null)
        {
            return;
        }
        for (int i = 0; i < perks.Count; i++)
        {
            Perk perk = PerkDB.Get(perks[i].perkID);
            if (perk == null || perk.repLimits == null)
            {
                continue;
            }
            for (int j = 0; j < perk.repLimits.Length; j++)
            {
                PerkRepLimit limit = perk.repLimits[j];
                if (limit.faction < 0 || limit.faction >= count)
                {
                    continue;
                }
                repMinLimit[limit.faction] = Mathf.Max(repMinLimit[limit.faction], RankLowestValue(limit.minRank));
                repMaxLimit[limit.faction] = Mathf.Min(repMaxLimit[limit.faction], RankHighestValue(limit.maxRank));
            }
        }
    }

    private static int RankLowestValue(int rank)
    {
        switch (rank)
        {
            case -2: return -8999;
            case -1: return -2999;
            case 0: return -999;
            case 1: return 1000;
            case 2: return 3000;
            case 3: return 9000;
        }
        return int.MinValue;
    }

    private static int RankHighestValue(int rank)
    {
        switch (rank)
        {
            case -3: return -9000;
            case -2: return -3000;
            case -1: return -1000;
            case 0: return 999;
            case 1: return 2999;
            case 2: return 8999;
        }
        return int.MaxValue;
    }

    public int GetTradeCodex()
    {
        return tradeCodex;
    }

    public void SetTradeCodex(int value)
    {
        tradeCodex = value;
    }
    #endregion

    #region Fleet
    /// <summary>
    /// Living ships of the player's own fleet.
    /// </summary>
    public int GetFleetSize
    {
        get
        {
            int n = 0;
            if (mercenaries != null)
            {
                for (int i = 0; i < mercenaries.Count; i++)
                {
                    if (mercenaries[i] is PlayerFleetMember && mercenaries[i].alive)
                    {
                        n++;
                    }
                }
            }
            return n;
        }
    }
    #endregion

    #region Quests
    /// <summary>
    /// Index in activeQuests of the first quest (of refCode, or any with -1) having an objective
    /// of that type aimed at target, or -1. The target is par3 for eliminations and defeats (the
    /// sector or hideout) and par1 otherwise (station, package).
    /// </summary>
    public int GetActiveQuestWithObjective(int refCode, QuestObjectiveType type, int target)
    {
        for (int i = 0; i < activeQuests.Count; i++)
        {
            Quest quest = activeQuests[i];
            if (refCode != -1 && quest.refCode != refCode)
            {
                continue;
            }
            if (quest.objectives == null)
            {
                continue;
            }
            for (int j = 0; j < quest.objectives.Length; j++)
            {
                QuestObjective objective = quest.objectives[j];
                if (objective.type != type)
                {
                    continue;
                }
                int objectiveTarget = (type == QuestObjectiveType.Clear_Eliminate || type == QuestObjectiveType.DefeatNPC) ? objective.par3 : objective.par1;
                if (objectiveTarget == target)
                {
                    return i;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// A quest can be offered when it exists and is not already active.
    /// </summary>
    public bool IsEligibleForQuest(int refCode)
    {
        for (int i = 0; i < activeQuests.Count; i++)
        {
            if (activeQuests[i].refCode == refCode)
            {
                return false;
            }
        }
        return QuestDB.GetQuestRef(refCode).refCode == refCode;
    }

    public void AbandonQuestRef(int refCode)
    {
        activeQuests.RemoveAll(delegate (Quest q) { return q.refCode == refCode; });
    }
    #endregion

    #region Blueprints
    /// <summary>
    /// Learns a blueprint, or adds progress to a known one, up to its last level.
    /// </summary>
    public void AddBlueprint(int itemType, int itemID, float progress)
    {
        if (blueprints == null)
        {
            blueprints = new List<Blueprint>();
        }
        Blueprint bp = GetBlueprint(itemType, itemID, false);
        if (bp == null)
        {
            bp = new Blueprint(itemType, itemID, 0f);
            blueprints.Add(bp);
        }
        bp.progress += progress;
        float maxProgress = bp.hasMultiLevel ? 4f : 1f;
        if (bp.progress > maxProgress)
        {
            bp.progress = maxProgress;
        }
    }

    /// <summary>
    /// The blueprint of an item, or null. With learnedOnly, one below level 1 counts as unknown.
    /// </summary>
    public Blueprint GetBlueprint(int itemType, int itemID, bool learnedOnly)
    {
        if (blueprints == null)
        {
            return null;
        }
        for (int i = 0; i < blueprints.Count; i++)
        {
            Blueprint bp = blueprints[i];
            if (bp.itemType == itemType && bp.itemID == itemID)
            {
                if (learnedOnly && bp.level < 1)
                {
                    return null;
                }
                return bp;
            }
        }
        return null;
    }

    public bool HasBlueprintMaxed(int itemType, int itemID)
    {
        Blueprint bp = GetBlueprint(itemType, itemID, true);
        return bp != null && bp.atMaxLevel;
    }

    public bool HasBlueprintMaxed(Blueprint blueprint)
    {
        return blueprint != null && HasBlueprintMaxed(blueprint.itemType, blueprint.itemID);
    }

    /// <summary>
    /// By item type, then item id.
    /// </summary>
    public void SortBlueprints()
    {
        if (blueprints == null)
        {
            return;
        }
        blueprints.Sort(delegate (Blueprint a, Blueprint b)
        {
            int c = a.itemType.CompareTo(b.itemType);
            return c != 0 ? c : a.itemID.CompareTo(b.itemID);
        });
    }
    #endregion
}
