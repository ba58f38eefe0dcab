using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The crew of one ship, built at each ship calculation from SpaceShipData.members. Seated crew
/// bring the bonuses of their skill for the seat; per position, the first member is the chief,
/// the next two the second and third in command (the Prodigy skill boosts those on the player's
/// ship). Only the player's own ship needs crew: its efficiency per CrewType is the share of the
/// required crew seated, times 1 + the ship's global efficiency bonus.
/// </summary>
public class ShipCrew
{
    public List<AssignedCrewMember> members;
    /// <summary>
    /// By CrewType.
    /// </summary>
    public float[] efficiency;
    /// <summary>
    /// The player character's own ship.
    /// </summary>
    public bool isPlayer;
    /// <summary>
    /// Lets Prodigy reach the third in command as well; set by bonuses during the calculation.
    /// </summary>
    public bool prodigyAffects3rdSeat;

    private readonly SpaceShip ss;

    public ShipCrew(SpaceShip ss, List<AssignedCrewMember> members)
    {
        this.ss = ss;
        this.members = members != null ? members : new List<AssignedCrewMember>();
        isPlayer = ss.shipData != null && ss.shipData.isPlayerCharacter;
        int typeCount = System.Enum.GetValues(typeof(CrewType)).Length;
        efficiency = new float[typeCount];
        for (int i = 0; i < typeCount; i++)
        {
            efficiency[i] = 1f;
        }
        // Crew that no longer exist (dismissed, lost) leave their seats.
        this.members.RemoveAll(delegate (AssignedCrewMember m) { return CrewDB.GetCrewMember(m.crewMemberID) == null; });
    }

    /// <summary>
    /// Crew places of a position on this ship's model; unlimited on ships that need no crew.
    /// </summary>
    public int GetCapacity(CrewPosition position)
    {
        if (!isPlayer)
        {
            return int.MaxValue;
        }
        CrewSeat[] seats = ss.stats.modelData != null ? ss.stats.modelData.crewSpace : null;
        int capacity = 0;
        if (seats != null)
        {
            for (int i = 0; i < seats.Length; i++)
            {
                if (seats[i].position == position)
                {
                    capacity += seats[i].Capacity;
                }
            }
        }
        return capacity;
    }

    private int GetRequired(CrewPosition position)
    {
        CrewSeat[] seats = ss.stats.modelData != null ? ss.stats.modelData.crewSpace : null;
        int required = 0;
        if (seats != null)
        {
            for (int i = 0; i < seats.Length; i++)
            {
                if (seats[i].position == position)
                {
                    required += seats[i].minRequired;
                }
            }
        }
        return required;
    }

    /// <summary>
    /// Seated crew members (those within the seats of their position), in seat order.
    /// </summary>
    private List<KeyValuePair<AssignedCrewMember, int>> GetSeated()
    {
        List<KeyValuePair<AssignedCrewMember, int>> seated = new List<KeyValuePair<AssignedCrewMember, int>>();
        int[] taken = new int[efficiency.Length];
        for (int i = 0; i < members.Count; i++)
        {
            int p = (int)members[i].position;
            if (p < 0 || p >= taken.Length)
            {
                continue;
            }
            if (taken[p] < GetCapacity(members[i].position))
            {
                seated.Add(new KeyValuePair<AssignedCrewMember, int>(members[i], taken[p]));
                taken[p]++;
            }
        }
        return seated;
    }

    /// <summary>
    /// The bonuses of the seated crew's skills for their seats, marked with the seat and whether
    /// the member is second (receivesProdigy) or third in command.
    /// </summary>
    public List<SkillShipBonus> GetCrewSkillShipBonusList()
    {
        List<SkillShipBonus> list = new List<SkillShipBonus>();
        List<KeyValuePair<AssignedCrewMember, int>> seated = GetSeated();
        for (int i = 0; i < seated.Count; i++)
        {
            AssignedCrewMember acm = seated[i].Key;
            CrewMember cm = CrewDB.GetCrewMember(acm.crewMemberID);
            if (cm == null || cm.skills == null)
            {
                continue;
            }
            for (int j = 0; j < cm.skills.Count; j++)
            {
                if (cm.skills[j].position != acm.position)
                {
                    continue;
                }
                for (int k = 0; k < cm.skills[j].bonuses.Count; k++)
                {
                    SkillShipBonus b = cm.skills[j].bonuses[k];
                    b.currSeat = acm.position;
                    b.receivesProdigy = seated[i].Value == 1;
                    b.receivesProdigyOn3rdSeat = seated[i].Value == 2;
                    list.Add(b);
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Tier and modifier a bonus works with here: Prodigy (player's ship, skill taken) raises the
    /// second in command's tier by one with a modifier of 1.5, and the third's too when allowed.
    /// </summary>
    private void GetLevelAndMod(SkillShipBonus b, out int level, out float mod)
    {
        level = b.level;
        mod = b.modifier;
        if (isPlayer && PChar.Char != null && PChar.Char.SK[(int)Skill.SkillID.Prodigy] == 1)
        {
            if (b.receivesProdigy || (b.receivesProdigyOn3rdSeat && prodigyAffects3rdSeat))
            {
                level++;
                mod = 1.5f;
            }
        }
        if (level < 1)
        {
            level = 1;
        }
    }

    public void ApplyShipBonuses(List<SkillShipBonus> bonuses, SpaceShip target)
    {
        ForEachBonus(bonuses, (sb, level, mod) => sb.ApplyBonus(target, level, mod));
    }

    public void ApplyCharacterBonuses(List<SkillShipBonus> bonuses, BaseCharacter character)
    {
        ForEachBonus(bonuses, (sb, level, mod) => sb.ApplyBonus(character, level, mod));
    }

    /// <summary>
    /// The crew bonuses that reach the ships escorting this one.
    /// </summary>
    public void ApplyFleetShipBonuses(List<SkillShipBonus> bonuses, SpaceShip target)
    {
        ForEachBonus(bonuses, (sb, level, mod) => sb.ApplyFleetShipBonus(target, level));
    }

    // Hands each bonus that has a ship bonus asset to apply, with its seat level and modifier.
    private void ForEachBonus(List<SkillShipBonus> bonuses, System.Action<ShipBonus, int, float> apply)
    {
        for (int i = 0; i < bonuses.Count; i++)
        {
            ShipBonus sb = bonuses[i].GetShipBonus();
            if (sb == null)
            {
                continue;
            }
            int level;
            float mod;
            GetLevelAndMod(bonuses[i], out level, out mod);
            apply(sb, level, mod);
        }
    }

    /// <summary>
    /// Crew whose personality counts for the ship: the seated crew, or the captain of a player
    /// fleet ship.
    /// </summary>
    private List<CrewMember> GetTraitCrew(AIControl aic)
    {
        List<CrewMember> list = new List<CrewMember>();
        List<KeyValuePair<AssignedCrewMember, int>> seated = GetSeated();
        for (int i = 0; i < seated.Count; i++)
        {
            CrewMember cm = CrewDB.GetCrewMember(seated[i].Key.crewMemberID);
            if (cm != null)
            {
                list.Add(cm);
            }
        }
        if (aic != null && aic.Char is PlayerFleetMember)
        {
            CrewMember captain = CrewDB.GetCrewMember((aic.Char as PlayerFleetMember).crewMemberID);
            if (captain != null)
            {
                list.Add(captain);
            }
        }
        return list;
    }

    /// <summary>
    /// Personality bonuses, one per crew member: cheerful +1% efficiency, disciplined +1 weapon
    /// cooling, aggressive +1% damage, cautious +5 armour, greedy +1% trade.
    /// </summary>
    public void ApplyTraitShipBonuses(SpaceShip target, AIControl aic, BaseCharacter character)
    {
        List<CrewMember> crew = GetTraitCrew(aic);
        for (int i = 0; i < crew.Count; i++)
        {
            switch (crew[i].personality)
            {
                case PersonalityType.Cheerful:
                    target.stats.globalEfficiencyBonus += 0.01f;
                    break;
                case PersonalityType.Disciplined:
                    target.stats.weaponCooling += 1f;
                    break;
                case PersonalityType.Aggressive:
                    target.dmgBonus += 0.01f;
                    break;
                case PersonalityType.Cautious:
                    target.armor += 5;
                    break;
                case PersonalityType.Greedy:
                    target.stats.tradeMod += 0.01f;
                    break;
            }
        }
    }

    /// <summary>
    /// Cheerful crew lift the mood of the escorts too: +0.5% efficiency each.
    /// </summary>
    public void ApplyTraitFleetShipBonuses(SpaceShip target)
    {
        List<CrewMember> crew = GetTraitCrew(ss.GetComponent<AIControl>());
        for (int i = 0; i < crew.Count; i++)
        {
            if (crew[i].personality == PersonalityType.Cheerful)
            {
                target.stats.globalEfficiencyBonus += 0.005f;
            }
        }
    }

    /// <summary>
    /// Seated crew learn from what the ship does; sources far below a member's level teach 5%.
    /// </summary>
    public void EarnXP(float amount, int type, int baseLevel)
    {
        List<KeyValuePair<AssignedCrewMember, int>> seated = GetSeated();
        for (int i = 0; i < seated.Count; i++)
        {
            CrewMember cm = CrewDB.GetCrewMember(seated[i].Key.crewMemberID);
            if (cm == null)
            {
                continue;
            }
            float gain = amount;
            if (baseLevel != -1 && baseLevel < cm.aiChar.level - 5)
            {
                gain *= 0.05f;
            }
            cm.EarnXP(gain);
        }
    }

    /// <summary>
    /// Call after all global efficiency bonuses are in.
    /// </summary>
    public void UpdateEfficiency()
    {
        int[] seatedCount = new int[efficiency.Length];
        List<KeyValuePair<AssignedCrewMember, int>> seated = GetSeated();
        for (int i = 0; i < seated.Count; i++)
        {
            seatedCount[(int)seated[i].Key.position]++;
        }
        for (int t = 0; t < efficiency.Length; t++)
        {
            float staffing = 1f;
            if (isPlayer)
            {
                int required = GetRequired((CrewPosition)t);
                if (required > 0)
                {
                    staffing = Mathf.Clamp01(seatedCount[t] / (float)required);
                }
            }
            efficiency[t] = staffing * (1f + ss.stats.globalEfficiencyBonus);
        }
    }
}
