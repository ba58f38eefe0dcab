using System;

/// <summary>
/// A faction's attack on a sector (TSector.attackers), fought out in the background every few
/// seconds while the player is elsewhere (GameDataInfo.UpdatesAsync). Each round both sides lose 5%
/// to 15% of the other side's strength; the sector changes hands when its defence breaks, and the
/// attack ends when its own strength is gone or after MaxRounds.
/// </summary>
[Serializable]
public class SectorAttack
{
    public const int MaxRounds = 60;

    public TSector sector;
    public int factionIndex;
    public int level;
    public float attackPower;
    public float defensePower;
    public int rounds;

    private static readonly Random rand = new Random();

    public SectorAttack(TSector sector, int factionIndex, int level, int power)
    {
        this.sector = sector;
        this.factionIndex = factionIndex;
        this.level = level;
        this.attackPower = power;
        this.defensePower = sector.GetDefensePower();
    }

    /// <summary>
    /// Fights one round; true when the battle is over.
    /// </summary>
    public bool UpdateBattle()
    {
        if (sector.factionControl == factionIndex) return true;

        double ra, rd;
        lock (rand)
        {
            ra = 0.05 + rand.NextDouble() * 0.1;
            rd = 0.05 + rand.NextDouble() * 0.1;
        }
        float a = attackPower;
        float d = defensePower;
        attackPower -= (float)(d * ra);
        defensePower -= (float)(a * rd);
        rounds++;

        if (defensePower <= 0)
        {
            sector.factionControl = factionIndex;
            return true;
        }
        return attackPower <= 0 || rounds >= MaxRounds;
    }
}
