using System;
using System.Collections.Generic;

/// <summary>
/// What a crew member can do in one position: the crew bonuses (SkillShipBonus) it brings when
/// seated there. rank 0 is the member's main skill; later skills get fewer bonuses.
/// </summary>
[Serializable]
public class CrewSkill
{
    public CrewPosition position;
    public int rank;
    public List<SkillShipBonus> bonuses = new List<SkillShipBonus>();

    /// <summary>
    /// Rolls the bonuses for a crew member of this level and rarity: a basic skill gets only the
    /// position's first bonus; otherwise 1 + rarity / 2 bonuses, one less per rank, picked at
    /// random among those of the position that the owner's other skills do not have yet. The
    /// tier follows level and rarity (CrewDB.GetTier). rand null uses CrewDB.Rand.
    /// </summary>
    public CrewSkill(int position, int rank, int level, int rarity, CrewMember owner, bool basic, System.Random rand)
    {
        this.position = (CrewPosition)position;
        this.rank = rank;
        if (rand == null)
        {
            rand = CrewDB.Rand;
        }
        int[] pool = CrewDB.GetBonusPool(this.position);
        if (pool.Length == 0)
        {
            return;
        }
        int tier = CrewDB.GetTier(level, rarity);
        if (basic)
        {
            bonuses.Add(new SkillShipBonus(pool[0], tier));
            return;
        }
        List<int> candidates = new List<int>();
        for (int i = 0; i < pool.Length; i++)
        {
            if (owner == null || !owner.HasBonus(pool[i]))
            {
                candidates.Add(pool[i]);
            }
        }
        int count = Math.Max(1, 1 + rarity / 2 - rank);
        while (count > 0 && candidates.Count > 0)
        {
            int pick = rand.Next(0, candidates.Count);
            bonuses.Add(new SkillShipBonus(candidates[pick], tier));
            candidates.RemoveAt(pick);
            count--;
        }
    }
}
