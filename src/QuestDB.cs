using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The quest templates (asset Resources/QuestDB, a list of Quest) and the building of quests from
/// them: copies for the player and for station boards, names and requirement texts, time limits and
/// quests given on reaching a reputation rank. Quest texts are in language section LangSection,
/// three lines from each quest's textIndex: name, description, end text.
/// </summary>
public class QuestDB : ScriptableObject
{
    public const int LangSection = 12;
    public const string AssetPath = "QuestDB";

    public Quest[] quests;

    private static QuestDB db;
    private static readonly object loadLock = new object();
    private static readonly System.Random idRand = new System.Random();

    private static Quest[] List
    {
        get
        {
            if (db == null)
            {
                lock (loadLock)
                {
                    if (db == null)
                    {
                        QuestDB loaded = Resources.Load<QuestDB>(AssetPath);
                        if (loaded == null)
                        {
                            Debug.LogError("ERROR: QuestDB asset not found at Resources/" + AssetPath);
                            loaded = CreateInstance<QuestDB>();
                        }
                        if (loaded.quests == null) loaded.quests = new Quest[0];
                        db = loaded;
                    }
                }
            }
            return db.quests;
        }
    }

    private static Quest FindTemplate(int refCode)
    {
        Quest[] list = List;
        if (refCode == 0) return null;
        for (int i = 0; i < list.Length; i++)
        {
            if (list[i] != null && list[i].refCode == refCode) return list[i];
        }
        return null;
    }

    /// <summary>
    /// A fresh copy of the template with that refCode; an empty quest (refCode 0) when there is none.
    /// </summary>
    public static Quest GetQuestRef(int refCode)
    {
        Quest template = FindTemplate(refCode);
        if (template == null) return new Quest();
        return template.Clone();
    }

    public static int NewQuestID()
    {
        lock (idRand)
        {
            return idRand.Next(1, int.MaxValue);
        }
    }

    /// <summary>
    /// A quest for a station board: the template of refCode at the given level (-1 keeps the
    /// template's level), for the station's faction, with rank and rewards scaled by difficulty.
    /// variation picks one of the template's text variants (three lines each). A Normal template
    /// becomes a Generated quest: its station-made parameters must survive a reload as they are.
    /// </summary>
    public static Quest GetQuestForStation(int refCode, int level, int variation, float difficulty, int factionIndex, int rankOverride = -1, System.Random GenRand = null)
    {
        Quest q = GetQuestRef(refCode);
        if (q.refCode == 0)
        {
            Debug.LogError("ERROR: no quest template with refCode " + refCode);
            return q;
        }
        if (GenRand == null) GenRand = new System.Random();

        q.id = NewQuestID();
        q.status = 0;
        if (q.type == QuestType.Normal) q.type = QuestType.Generated;
        if (level >= 1) q.level = level;
        if (q.level < 1) q.level = 1;
        q.faction = (TFaction)Mathf.Max(0, factionIndex);
        if (rankOverride >= 0) q.rank = rankOverride;
        if (variation > 0) q.textIndex += variation * 3;

        for (int i = 0; i < q.rewards.Length; i++)
        {
            q.rewards[i] = ScaleReward(q.rewards[i], q.level, difficulty, factionIndex, GenRand);
        }
        return q;
    }

    /// <summary>
    /// Template amounts are for level 1 and difficulty 1: credits and experience grow by half of
    /// that per level; reputation grows with difficulty only. A weapon of -1 is picked for the level.
    /// </summary>
    private static QuestReward ScaleReward(QuestReward r, int level, float difficulty, int factionIndex, System.Random rand)
    {
        float levelMod = 1f + level * 0.5f;
        switch (r.type)
        {
            case QuestRewardType.Credits:
                r.par1 = Mathf.RoundToInt((r.par1 > 0 ? r.par1 : 100) * levelMod * difficulty * (0.9f + (float)rand.NextDouble() * 0.2f));
                break;
            case QuestRewardType.Experience:
                r.par1 = Mathf.RoundToInt((r.par1 > 0 ? r.par1 : 50) * levelMod * difficulty);
                break;
            case QuestRewardType.Reputation:
                if (r.par1 < 0) r.par1 = factionIndex;
                r.par2 = Mathf.RoundToInt((r.par2 != 0 ? r.par2 : 100) * difficulty);
                break;
            case QuestRewardType.Weapon:
                if (r.par1 < 0 && GameData.data != null && GameData.data.weaponList.Count > 0)
                {
                    r.par1 = GameData.data.GetRandomWeapon(10, level - 2, level + 2, WeaponType.Mine, DropLevel.Normal, factionIndex, 1, rand).index;
                }
                if (r.par2 <= 0) r.par2 = 1;
                break;
            case QuestRewardType.Equipment:
                if (r.par2 <= 0) r.par2 = 1;
                break;
        }
        return r;
    }

    public static int GetQuestObjectiveIndex(Quest quest, QuestObjectiveType type)
    {
        if (quest == null || quest.objectives == null) return -1;
        for (int i = 0; i < quest.objectives.Length; i++)
        {
            if (quest.objectives[i].type == type) return i;
        }
        return -1;
    }

    #region Time limit
    /// <summary>
    /// Seconds of play left before the delivery time runs out; a quest without limit never runs out.
    /// </summary>
    public static float GetTimeLeftToComplete(Quest quest)
    {
        if (quest == null || quest.deliveryTime <= 0) return float.MaxValue;
        return quest.deliveryTime * 60f - (GameData.timePlayed - quest.timeStarted);
    }

    /// <summary>
    /// The time left as "1h 05m" or "12m 30s"; with colored, red under a minute (or run out).
    /// </summary>
    public static string GetTimeLeftToCompleteStr(Quest quest, bool colored)
    {
        float left = GetTimeLeftToComplete(quest);
        if (left == float.MaxValue) return "-";
        int secs = Mathf.Max(0, Mathf.FloorToInt(left));
        string s;
        if (secs >= 3600) s = (secs / 3600) + "h " + ((secs / 60) % 60).ToString("00") + "m";
        else s = (secs / 60) + "m " + (secs % 60).ToString("00") + "s";
        if (colored)
        {
            s = (left < 60f ? ColorSys.infoNeg : ColorSys.infoPos) + s + "</color>";
        }
        return s;
    }
    #endregion

    #region Texts
    public static string Name(Quest quest)
    {
        string s = Lang.Get(LangSection, quest.textIndex);
        if (string.IsNullOrEmpty(s) || s.StartsWith("LANG. ERROR")) return "Quest " + quest.refCode;
        return s;
    }

    /// <summary>
    /// The quest's name, with its level in front and/or its faction behind.
    /// </summary>
    public static string NameFull(Quest quest, bool withLevel, bool withFaction)
    {
        string s = Name(quest);
        if (withLevel) s = "[" + quest.level + "] " + s;
        if (withFaction)
        {
            Faction f = FactionDB.GetFaction((int)quest.faction);
            if (f != null) s += " (" + f.factionName + ")";
        }
        return s;
    }

    /// <summary>
    /// "" when the quest asks no knowledge; otherwise the knowledge and level asked, red while the
    /// player is below it.
    /// </summary>
    public static string GetKnowledgeRequirementString(Quest quest)
    {
        if (quest.reqKnowledge < 0 || quest.reqKnowledgeLevel <= 0) return "";
        bool met = GetKnowledge(quest.reqKnowledge) >= quest.reqKnowledgeLevel;
        return (met ? ColorSys.gray : ColorSys.infoNeg) + Lang.Get(5, 117) + " " + GetKnowledgeName(quest.reqKnowledge) + " " + quest.reqKnowledgeLevel + "</color>";
    }

    /// <summary>
    /// The reputation rank with the quest's faction the station asks, red while the player is below it.
    /// </summary>
    public static string GetReputationRequirementString(StationQuest sQuest)
    {
        int faction = (int)sQuest.quest.faction;
        Faction f = FactionDB.GetFaction(faction);
        string name = f != null ? f.factionName : "";
        bool met = PChar.GetRepRank(faction) >= sQuest.requiredRep;
        return (met ? ColorSys.gray : ColorSys.infoNeg) + " " + Lang.Get(5, 117) + " " + name + ": " + (TFactionRelation)sQuest.requiredRep + "</color>";
    }

    private static int GetKnowledge(int index)
    {
        switch (index)
        {
            case 0: return PChar.TechLevel();
            case 1: return PChar.SpacePilot();
            case 2: return PChar.FleetCommander(true);
            case 3: return PChar.Char.leadership;
            case 4: return PChar.Geology(true);
            case 5: return PChar.Explorer(true);
        }
        return 0;
    }

    private static string GetKnowledgeName(int index)
    {
        switch (index)
        {
            case 0: return Lang.Get(0, 87);
            case 1: return Lang.Get(0, 90);
            case 2: return Lang.Get(0, 93);
            case 3: return "Leadership";
            case 4: return Lang.Get(0, 96);
            case 5: return Lang.Get(0, 99);
        }
        return "";
    }
    #endregion

    #region Giving quests
    /// <summary>
    /// Schedules the quests whose template asks for this rank with this faction (rank reached with
    /// the same sign and at least as far), unless the player has them or they are scheduled already.
    /// </summary>
    public static void TriggerByReputation(int factionID, int rank)
    {
        Quest[] list = List;
        for (int i = 0; i < list.Length; i++)
        {
            Quest t = list[i];
            if (t == null || t.repTriggerFaction != factionID || t.repTriggerRank == 0) continue;
            bool reached = t.repTriggerRank > 0 ? rank >= t.repTriggerRank : rank <= t.repTriggerRank;
            if (!reached || !PChar.Char.IsEligibleForQuest(t.refCode)) continue;
            if (GameData.data.questTrigger != null && GameData.data.questTrigger.Exists(x => x.refCode == t.refCode)) continue;
            GameData.data.AddQuestTrigger(t.refCode, 2);
        }
    }

    /// <summary>
    /// Adds the quest to the player's active quests, timed from now, if the player may take it.
    /// </summary>
    public static bool GiveQuestToPlayer(int refCode)
    {
        if (PChar.Char == null || !PChar.Char.IsEligibleForQuest(refCode)) return false;
        Quest q = GetQuestRef(refCode);
        if (q.refCode == 0) return false;
        q.id = NewQuestID();
        q.timeStarted = GameData.timePlayed;
        if (q.level < 1) q.level = Mathf.Max(1, PChar.Char.level);
        PChar.Char.activeQuests.Add(q);
        SideInfo.AddMsg(ColorSys.infoText2 + "New quest: <b>" + Name(q) + "</b></color>");
        return true;
    }
    #endregion
}
