using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A crew member (GameDataInfo.crew, by id): the character (name, portrait, level), rarity,
/// personality and skills. Ids below CrewDB.FirstGeneratedID are the predefined special crew.
/// Unseated crew travel in the cargo hold as items of type ItemEntry.ENTRY_CREW.
/// </summary>
[Serializable]
public class CrewMember
{
    public int id;
    public int rarity = 1;
    public AICharacter aiChar = new AICharacter();
    public PersonalityType personality;
    public List<CrewSkill> skills = new List<CrewSkill>();
    /// <summary>
    /// XP gathered toward the next level.
    /// </summary>
    public float xp;

    /// <summary>
    /// Every bonus of every skill, as a fleet ship's captain brings them.
    /// </summary>
    public List<SkillShipBonus> GetAllSkillShipBonus()
    {
        List<SkillShipBonus> list = new List<SkillShipBonus>();
        if (skills != null)
        {
            for (int i = 0; i < skills.Count; i++)
            {
                list.AddRange(skills[i].bonuses);
            }
        }
        return list;
    }

    public bool HasBonus(int bonusID)
    {
        if (skills != null)
        {
            for (int i = 0; i < skills.Count; i++)
            {
                for (int j = 0; j < skills[i].bonuses.Count; j++)
                {
                    if (skills[i].bonuses[j].bonusID == bonusID)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The rank of the member's skill for that position (0 for the main skill), or -1 without one.
    /// </summary>
    public int GetSkillRank(CrewPosition position)
    {
        if (skills != null)
        {
            for (int i = 0; i < skills.Count; i++)
            {
                if (skills[i].position == position)
                {
                    return skills[i].rank;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// 300 per level, scaled like item prices by rarity, plus 100 per bonus.
    /// </summary>
    public int GetHirePrice()
    {
        return Mathf.RoundToInt(300f * aiChar.level * ItemDB.GetRarityPriceMultiplier(rarity)) + 100 * GetAllSkillShipBonus().Count;
    }

    /// <summary>
    /// Name (or nickname) in the rarity colour; with showPositions, the member's positions follow
    /// in the given text size, main skill first.
    /// </summary>
    public string GetNameModified(int size, bool showPositions = true)
    {
        string text = ItemDB.GetRarityColor(rarity) + aiChar.Name() + "</color>";
        if (showPositions && skills != null && skills.Count > 0)
        {
            string positions = string.Empty;
            for (int i = 0; i < skills.Count; i++)
            {
                positions += (i > 0 ? ", " : "") + CrewDB.GetPositionName(skills[i].position);
            }
            text += " <size=" + size + ">(" + positions + ")</size>";
        }
        return text;
    }

    /// <summary>
    /// Space Pilot or Fleet Commander needed to hire the member (PChar.CanHireCrew): half the
    /// level above 1, plus 2 per rarity above 1, plus 5 to command a fleet ship.
    /// </summary>
    public int GetRequirement(bool asCaptain)
    {
        return (aiChar.level - 1) / 2 + (rarity - 1) * 2 + (asCaptain ? 5 : 0);
    }

    public string GetRequirementString()
    {
        string color = PChar.CanHireCrew(this) ? ColorSys.gray : ColorSys.infoNeg;
        return color + Lang.Get(5, 117) + " " + Lang.Get(0, 90) + " / " + Lang.Get(0, 93) + ": <b>" + GetRequirement(false) + "</b></color>";
    }

    /// <summary>
    /// XP needed from a level to the next.
    /// </summary>
    public static float GetLevelXP(int level)
    {
        return 2000f * level;
    }

    /// <summary>
    /// Adds XP and levels up (to PChar.maxLevel) as often as it covers; each level raises the
    /// bonus tiers as CrewDB.GetTier gives them.
    /// </summary>
    public void EarnXP(float amount)
    {
        if (aiChar.level >= PChar.maxLevel)
        {
            return;
        }
        xp += amount;
        bool leveled = false;
        while (aiChar.level < PChar.maxLevel && xp >= GetLevelXP(aiChar.level))
        {
            xp -= GetLevelXP(aiChar.level);
            aiChar.level++;
            leveled = true;
        }
        if (leveled)
        {
            UpdateBonusTiers();
            SideInfo.AddMsg(aiChar.Name() + ": " + Lang.Get(5, 6) + " [" + aiChar.level + "]");
        }
    }

    private void UpdateBonusTiers()
    {
        int tier = CrewDB.GetTier(aiChar.level, rarity);
        List<SkillShipBonus> all = GetAllSkillShipBonus();
        for (int i = 0; i < all.Count; i++)
        {
            if (all[i].level < tier)
            {
                all[i].level = tier;
            }
        }
    }
}
