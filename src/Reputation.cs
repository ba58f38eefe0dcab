using System;

/// <summary>
/// The player's reputation with every faction, in points (-10000 to 10000), indexed by faction id.
/// Ranks are the bands of PChar.GetRepRank. Held perks may narrow the range per faction: the
/// owning character keeps those bounds (PlayerCharacter.repMinLimit / repMaxLimit, rebuilt by
/// UpdatePerkRepLimits) and changes are kept inside them.
/// </summary>
[Serializable]
public class Reputation
{
    public const int MaxValue = 10000;
    public const int MinValue = -10000;

    public int[] value;

    public Reputation()
    {
        value = new int[FactionDB.count];
    }

    /// <summary>
    /// Grows the array when there are more factions than the save knew (new ones start at 0).
    /// </summary>
    void Validate()
    {
        int n = FactionDB.count;
        if (value == null) value = new int[n];
        if (value.Length < n) Array.Resize(ref value, n);
    }

    int Min(int faction)
    {
        int min = MinValue;
        PlayerCharacter owner = PChar.Char;
        if (owner != null && owner.rep == this && owner.repMinLimit != null && faction < owner.repMinLimit.Length)
        {
            min = Math.Max(min, owner.repMinLimit[faction]);
        }
        return min;
    }

    int Max(int faction)
    {
        int max = MaxValue;
        PlayerCharacter owner = PChar.Char;
        if (owner != null && owner.rep == this && owner.repMaxLimit != null && faction < owner.repMaxLimit.Length)
        {
            max = Math.Min(max, owner.repMaxLimit[faction]);
        }
        return Math.Max(max, Min(faction));
    }

    /// <summary>
    /// Applies a change kept inside the faction's limits and returns the change really made. A value
    /// already outside the limits is never pushed further out. allowSkills comes from the callers'
    /// signature; perks act on reputation through the limits.
    /// </summary>
    public int ApplyRepChange(int faction, int amount, bool allowSkills)
    {
        Validate();
        if (faction < 0 || faction >= value.Length) return 0;
        int old = value[faction];
        long target = (long)old + amount;
        int max = Max(faction), min = Min(faction);
        if (amount > 0 && target > max) target = Math.Max(old, max);
        if (amount < 0 && target < min) target = Math.Min(old, min);
        value[faction] = (int)target;
        return value[faction] - old;
    }

    /// <summary>
    /// Clamps every faction into its limits.
    /// </summary>
    public void VerifyReputationLimits()
    {
        Validate();
        for (int i = 0; i < value.Length; i++)
        {
            int min = Min(i), max = Max(i);
            if (value[i] < min) value[i] = min;
            if (value[i] > max) value[i] = max;
        }
    }
}
