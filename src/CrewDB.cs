using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// Creates, finds and removes crew members; they are kept in GameData.data.crew. Generated crew
/// get ids from FirstGeneratedID up; lower ids are the special crew of
/// Predefinitions.crewMembers, copied into the game the first time they are used. Station crew
/// are made from the galaxy thread, so every change of the list is locked.
/// Texts: language section 7, lines 220 + position (position names).
/// </summary>
public static class CrewDB
{
    public const int FirstGeneratedID = 1000;
    public const int MaxRarity = 5;
    /// <summary>
    /// Portraits at Resources/Portraits/0 .. PortraitCount-1.
    /// </summary>
    public const int PortraitCount = 40;
    /// <summary>
    /// Chance in percent that a crew member allowed to be special is one of the special crew
    /// not in the game yet.
    /// </summary>
    private const int SpecialChance = 10;
    private const int PositionNameLine = 220;

    public static System.Random Rand = new System.Random();
    private static readonly object crewLock = new object();

    /// <summary>
    /// The position whose crew bring each kind of crew bonus: engineers power management and
    /// optimization; pilots acceleration, velocity, turn and strafe speed; scientists scanning,
    /// sensors, navigation and technology; traders trading and prospect.
    /// </summary>
    private static readonly Dictionary<Type, CrewPosition> bonusPositions = new Dictionary<Type, CrewPosition>
    {
        { typeof(CB_PowerManagement), CrewPosition.Engineer },
        { typeof(CB_PowerOptimization), CrewPosition.Engineer },
        { typeof(CB_Acceleration), CrewPosition.Pilot },
        { typeof(CB_Velocity), CrewPosition.Pilot },
        { typeof(CB_TurnSpeed), CrewPosition.Pilot },
        { typeof(CB_StrafeSpeed), CrewPosition.Pilot },
        { typeof(CB_Scanning), CrewPosition.Scientist },
        { typeof(CB_Sensors), CrewPosition.Scientist },
        { typeof(CB_Navigation), CrewPosition.Scientist },
        { typeof(CB_Tecnology), CrewPosition.Scientist },
        { typeof(CB_Trading), CrewPosition.Trader },
        { typeof(CB_Prospect), CrewPosition.Trader }
    };

    /// <summary>
    /// ShipBonusDB ids of the crew bonuses by position, in id order.
    /// </summary>
    private static int[][] bonusPools;

    private static readonly string[] firstNames =
    {
        "Ada", "Bram", "Cora", "Dax", "Elin", "Finn", "Gwen", "Hugo", "Ines", "Jarek",
        "Kira", "Lev", "Mara", "Nico", "Orla", "Pavel", "Quinn", "Rhea", "Soren", "Tess",
        "Ulric", "Vera", "Wade", "Xena", "Yuri", "Zoe", "Anouk", "Bastian", "Celia", "Dorian"
    };

    private static readonly string[] lastNames =
    {
        "Abara", "Brandt", "Castell", "Drake", "Eriksen", "Falk", "Garrow", "Hale", "Ivanov", "Juarez",
        "Kade", "Lindqvist", "Moreau", "Nakamura", "Okafor", "Price", "Quill", "Rask", "Sato", "Thorne",
        "Underwood", "Voss", "Whitlock", "Xu", "Yates", "Zeller", "Okoro", "Marsh", "Kovac", "Ferro"
    };

    public static int[] GetBonusPool(CrewPosition position)
    {
        ValidatePools();
        int index = (int)position;
        if (index < 0 || index >= bonusPools.Length)
        {
            return new int[0];
        }
        return bonusPools[index];
    }

    private static void ValidatePools()
    {
        lock (crewLock)
        {
            if (bonusPools != null)
            {
                return;
            }
            int positionCount = Enum.GetValues(typeof(CrewPosition)).Length;
            List<int>[] lists = new List<int>[positionCount];
            for (int i = 0; i < positionCount; i++)
            {
                lists[i] = new List<int>();
            }
            for (int id = 0; ; id++)
            {
                ShipBonus bonus = ShipBonusDB.Get(id);
                if (bonus == null)
                {
                    break;
                }
                CrewPosition position;
                // Ship enhancements share the crew bonus classes but are workshop installs, not crew skills.
                if (!bonus.isEnhancement && bonusPositions.TryGetValue(bonus.GetType(), out position))
                {
                    lists[(int)position].Add(id);
                }
            }
            int[][] pools = new int[positionCount][];
            for (int i = 0; i < positionCount; i++)
            {
                pools[i] = lists[i].ToArray();
            }
            bonusPools = pools;
        }
    }

    /// <summary>
    /// Bonus tier for a level and rarity: 1, one more every 10 levels, one more from rarity 4.
    /// </summary>
    public static int GetTier(int level, int rarity)
    {
        return 1 + level / 10 + (rarity >= 4 ? 1 : 0);
    }

    public static string GetPositionName(CrewPosition position)
    {
        return Lang.Get(SkillDB.LangSection, PositionNameLine + (int)position);
    }

    /// <summary>
    /// A new crew member of the faction with a random personality (see the other overload).
    /// </summary>
    public static CrewMember CreateCrewMember(int level, int minRarity, int maxSkills, int factionIndex, bool allowSpecial, System.Random rand = null)
    {
        if (rand == null)
        {
            rand = Rand;
        }
        PersonalityType personality = (PersonalityType)rand.Next(0, Enum.GetValues(typeof(PersonalityType)).Length);
        return Create(level, minRarity, maxSkills, factionIndex, personality, allowSpecial, rand);
    }

    /// <summary>
    /// A new crew member, added to the game's crew. Rarity starts at minRarity and goes up a step
    /// with 20% chance each time; there is one skill and up to maxSkills in all, each further one
    /// with a chance of 25% plus 5% per rarity, in different positions. With allowSpecial a
    /// special crew member not yet in use may come instead.
    /// </summary>
    public static CrewMember CreateCrewMember(int level, int minRarity, int maxSkills, PersonalityType personality, bool allowSpecial)
    {
        return Create(level, minRarity, maxSkills, -1, personality, allowSpecial, Rand);
    }

    private static CrewMember Create(int level, int minRarity, int maxSkills, int factionIndex, PersonalityType personality, bool allowSpecial, System.Random rand)
    {
        if (allowSpecial && rand.Next(0, 100) < SpecialChance)
        {
            CrewMember special = TakeSpecialCrewMember(rand);
            if (special != null)
            {
                return special;
            }
        }

        CrewMember cm = new CrewMember();
        cm.personality = personality;
        cm.rarity = Mathf.Clamp(minRarity, 1, MaxRarity);
        while (cm.rarity < MaxRarity && rand.Next(0, 100) < 20)
        {
            cm.rarity++;
        }
        cm.aiChar = new AICharacter();
        cm.aiChar.level = Mathf.Clamp(level, 1, PChar.maxLevel);
        cm.aiChar.factionIndex = factionIndex;
        cm.aiChar.name = firstNames[rand.Next(0, firstNames.Length)] + " " + lastNames[rand.Next(0, lastNames.Length)];
        cm.aiChar.imgIndex = rand.Next(0, PortraitCount);

        int positionCount = Enum.GetValues(typeof(CrewPosition)).Length;
        List<int> freePositions = new List<int>();
        for (int i = 0; i < positionCount; i++)
        {
            freePositions.Add(i);
        }
        int skillCount = 1;
        for (int i = 1; i < maxSkills && i < positionCount; i++)
        {
            if (rand.Next(0, 100) < 25 + cm.rarity * 5)
            {
                skillCount++;
            }
        }
        cm.skills = new List<CrewSkill>();
        for (int i = 0; i < skillCount; i++)
        {
            int pick = rand.Next(0, freePositions.Count);
            cm.skills.Add(new CrewSkill(freePositions[pick], i, cm.aiChar.level, cm.rarity, cm, false, rand));
            freePositions.RemoveAt(pick);
        }

        lock (crewLock)
        {
            List<CrewMember> crew = ValidateList();
            int nextID = FirstGeneratedID;
            for (int i = 0; i < crew.Count; i++)
            {
                if (crew[i].id >= nextID)
                {
                    nextID = crew[i].id + 1;
                }
            }
            cm.id = nextID;
            crew.Add(cm);
        }
        return cm;
    }

    /// <summary>
    /// A random special crew member that is not in use (GameDataInfo.specialCrewUsed), now marked
    /// as used; null when all are in use.
    /// </summary>
    private static CrewMember TakeSpecialCrewMember(System.Random rand)
    {
        if (GameManager.predefinitions == null || GameManager.predefinitions.crewMembers == null)
        {
            return null;
        }
        CrewMember[] predefined = GameManager.predefinitions.crewMembers;
        List<int> free = new List<int>();
        int id;
        lock (crewLock)
        {
            if (GameData.data.specialCrewUsed == null)
            {
                GameData.data.specialCrewUsed = new List<int>();
            }
            for (int i = 0; i < predefined.Length; i++)
            {
                if (predefined[i] != null && predefined[i].id < FirstGeneratedID && !GameData.data.specialCrewUsed.Contains(predefined[i].id))
                {
                    free.Add(predefined[i].id);
                }
            }
            if (free.Count == 0)
            {
                return null;
            }
            id = free[rand.Next(0, free.Count)];
            GameData.data.specialCrewUsed.Add(id);
        }
        return GetCrewMember(id);
    }

    /// <summary>
    /// The crew member with that id, or null. A special crew member not in the game yet is copied
    /// in from the predefinitions.
    /// </summary>
    public static CrewMember GetCrewMember(int id)
    {
        lock (crewLock)
        {
            List<CrewMember> crew = ValidateList();
            for (int i = 0; i < crew.Count; i++)
            {
                if (crew[i].id == id)
                {
                    return crew[i];
                }
            }
            if (id < 0 || id >= FirstGeneratedID || GameManager.predefinitions == null || GameManager.predefinitions.crewMembers == null)
            {
                return null;
            }
            CrewMember[] predefined = GameManager.predefinitions.crewMembers;
            for (int i = 0; i < predefined.Length; i++)
            {
                if (predefined[i] != null && predefined[i].id == id)
                {
                    CrewMember copy = Copy(predefined[i]);
                    crew.Add(copy);
                    return copy;
                }
            }
        }
        return null;
    }

    public static void RemoveCrewMember(int id)
    {
        lock (crewLock)
        {
            ValidateList().RemoveAll(delegate (CrewMember c) { return c.id == id; });
        }
    }

    /// <summary>
    /// Takes an unseated crew member out of the ship's cargo (passengers); false if not there.
    /// </summary>
    public static bool TakeFromCargo(CargoSystem cs, int crewMemberID)
    {
        int removed = cs.cargo.RemoveAll(delegate (CargoItem c) { return c.itemType == ItemEntry.ENTRY_CREW && c.itemID == crewMemberID && c.stockStationID == -1; });
        return removed > 0;
    }

    public static void PutInCargo(CargoSystem cs, int crewMemberID)
    {
        CargoItem item = new CargoItem();
        item.itemType = ItemEntry.ENTRY_CREW;
        item.itemID = crewMemberID;
        CrewMember cm = GetCrewMember(crewMemberID);
        if (cm != null)
        {
            item.rarity = cm.rarity;
        }
        cs.cargo.Add(item);
    }

    private static List<CrewMember> ValidateList()
    {
        if (GameData.data.crew == null)
        {
            GameData.data.crew = new List<CrewMember>();
        }
        return GameData.data.crew;
    }

    /// <summary>
    /// Deep copy, so the game's copy can change without touching the predefined asset.
    /// </summary>
    private static CrewMember Copy(CrewMember original)
    {
        BinaryFormatter bf = new BinaryFormatter();
        using (MemoryStream stream = new MemoryStream())
        {
            bf.Serialize(stream, original);
            stream.Position = 0;
            return (CrewMember)bf.Deserialize(stream);
        }
    }
}
