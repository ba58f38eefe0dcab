using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The factions of the game, from the Predefinitions asset (GameManager.predefinitions.factions,
/// loaded through Resources) in id order: factions[i].id == i == (int)TFaction. FactionDB keeps a
/// FactionInfo copy of each, holding the texts of the current language, and answers for all of
/// them. Relations between factions live in the save (GameDataInfo.relations) and start from the
/// factions' initialRelations. Faction texts come from language section LangSection, four lines
/// per faction id: name, controlling-name, name prefix, station names separated by ',' ('|' ends a
/// line in the language file, so it cannot separate names).
/// (The file FactionDB.cs holds Faction and its data classes.)
/// </summary>
public static class FactionDB
{
    public const int LangSection = 11;

    private static Faction[] source;
    private static FactionInfo[] factions = new FactionInfo[0];
    private static readonly object loadLock = new object();

    /// <summary>
    /// Rebuilt whenever the predefinitions' faction list is another one than last time.
    /// </summary>
    private static FactionInfo[] List
    {
        get
        {
            Predefinitions predef = GameManager.predefinitions;
            Faction[] current = predef != null ? predef.factions : null;
            if (current != source)
            {
                lock (loadLock)
                {
                    if (current != source)
                    {
                        if (current == null) Debug.LogError("ERROR: no factions in the Predefinitions asset.");
                        FactionInfo[] list = new FactionInfo[current != null ? current.Length : 0];
                        for (int i = 0; i < list.Length; i++)
                        {
                            list[i] = current[i] != null ? new FactionInfo(current[i]) : new FactionInfo();
                        }
                        factions = list;
                        source = current;
                        ApplyLanguage();
                    }
                }
            }
            return factions;
        }
    }

    public static int count
    {
        get { return List.Length; }
    }

    /// <summary>
    /// null for an index that is no faction (e.g. -1, an uncontrolled sector).
    /// </summary>
    public static FactionInfo GetFaction(int index)
    {
        FactionInfo[] list = List;
        if (index < 0 || index >= list.Length)
        {
            return null;
        }
        return list[index];
    }

    /// <summary>
    /// Reads the faction texts of the current language; a missing line keeps the asset's refName.
    /// </summary>
    public static void ApplyLanguage()
    {
        FactionInfo[] list = factions;
        for (int i = 0; i < list.Length; i++)
        {
            FactionInfo f = list[i];
            int line = f.id * 4;
            f.factionName = LangOr(line, f.refName);
            f.factionControlName = LangOr(line + 1, f.factionName);
            f.namePrefix = LangOr(line + 2, f.factionName);
            string stations = LangOr(line + 3, "");
            f.stationName = stations.Length > 0 ? stations.Split(',') : new string[0];
        }
    }

    private static string LangOr(int line, string fallback)
    {
        string s = Lang.Get(LangSection, line);
        if (string.IsNullOrEmpty(s) || s.StartsWith("LANG. ERROR")) return fallback;
        return s;
    }

    public static string GetStationName(int factionIndex, int nameIndex)
    {
        FactionInfo f = GetFaction(factionIndex);
        if (f == null) return "";
        if (f.stationName != null && f.stationName.Length > 0)
        {
            return f.stationName[Mathf.Clamp(nameIndex, 0, f.stationName.Length - 1)];
        }
        return f.namePrefix + " Station";
    }

    #region Relations
    /// <summary>
    /// Relation of faction a towards faction b in reputation points; a faction is allied with
    /// itself and neutral towards "no faction" (-1).
    /// </summary>
    public static int GetRel(int a, int b)
    {
        if (a < 0 || b < 0) return 0;
        if (a == b) return Reputation.MaxValue;
        GameDataInfo data = GameData.data;
        if (data == null) return new FactionRelations().Get(a, b);
        if (data.relations == null) data.relations = new FactionRelations();
        return data.relations.Get(a, b);
    }

    /// <summary>
    /// Factions friendly (rank 1 or better) with factionID, itself excluded; they share half of a
    /// reputation change (PChar.AddRep).
    /// </summary>
    public static List<Faction> GetAlliedFactions(int factionID)
    {
        List<Faction> result = new List<Faction>();
        for (int i = 0; i < count; i++)
        {
            if (i != factionID && GetRel(factionID, i) >= GetRelationValue(1)) result.Add(GetFaction(i));
        }
        return result;
    }

    /// <summary>
    /// Factions unfriendly (rank -1 or worse) with factionID; they take minus half of a change.
    /// </summary>
    public static List<Faction> GetEnemyFactions(int factionID)
    {
        List<Faction> result = new List<Faction>();
        for (int i = 0; i < count; i++)
        {
            if (i != factionID && GetRel(factionID, i) <= GetRelationValue(-1)) result.Add(GetFaction(i));
        }
        return result;
    }

    /// <summary>
    /// A random faction hostile to factionIndex, the target of its hunt quests; 0 when it has none.
    /// </summary>
    public static int GetHostileFactionForQuest(int factionIndex)
    {
        List<int> hostile = new List<int>();
        for (int i = 0; i < count; i++)
        {
            if (i != factionIndex && GetRel(factionIndex, i) <= GetRelationValue(-1)) hostile.Add(i);
        }
        if (hostile.Count == 0) return 0;
        return hostile[UnityEngine.Random.Range(0, hostile.Count)];
    }
    #endregion

    #region Ranks
    /// <summary>
    /// The reputation value that starts a rank: 1000, 3000 and 9000 for ranks 1 to 3, and -1000,
    /// -3000 and -9000 for ranks -1 to -3 (the bands of PChar.GetRepRank); 0 for rank 0.
    /// </summary>
    public static int GetRelationValue(int rank)
    {
        switch (rank)
        {
            case 1: return 1000;
            case 2: return 3000;
            case 3: return 9000;
            case -1: return -1000;
            case -2: return -3000;
            case -3: return -9000;
        }
        if (rank > 3) return Reputation.MaxValue;
        if (rank < -3) return Reputation.MinValue;
        return 0;
    }

    /// <summary>
    /// The value the current rank counts toward: the next rank's threshold away from 0, or the
    /// limit at rank 3 and -3.
    /// </summary>
    public static int GetNextRankPoints(int rank)
    {
        if (rank >= 3) return Reputation.MaxValue;
        if (rank <= -3) return Reputation.MinValue;
        if (rank < 0) return GetRelationValue(rank - 1);
        return GetRelationValue(rank + 1);
    }

    public static int GetRank(int value)
    {
        if (value <= -9000) return -3;
        if (value <= -3000) return -2;
        if (value <= -1000) return -1;
        if (value >= 9000) return 3;
        if (value >= 3000) return 2;
        if (value >= 1000) return 1;
        return 0;
    }

    /// <summary>
    /// Name of the rank a reputation value falls in.
    /// </summary>
    public static string GetRelationName(int value)
    {
        return ((TFactionRelation)GetRank(value)).ToString();
    }
    #endregion
}
