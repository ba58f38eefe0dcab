using System;

/// <summary>
/// Relations between factions, in reputation points (-10000 to 10000), kept in the save
/// (GameDataInfo.relations). Built from each faction's initialRelations ranks.
/// </summary>
[Serializable]
public class FactionRelations
{
    public int count;
    public int[] values;

    public FactionRelations()
    {
        Build();
    }

    private void Build()
    {
        int n = FactionDB.count;
        int[] old = values;
        int oldCount = count;
        values = new int[n * n];
        for (int a = 0; a < n; a++)
        {
            for (int b = 0; b < n; b++)
            {
                if (old != null && a < oldCount && b < oldCount)
                {
                    values[a * n + b] = old[a * oldCount + b];
                }
                else
                {
                    values[a * n + b] = InitialRelation(a, b);
                }
            }
        }
        count = n;
    }

    private static int InitialRelation(int a, int b)
    {
        if (a == b) return Reputation.MaxValue;
        Faction fa = FactionDB.GetFaction(a);
        if (fa == null || fa.initialRelations == null || b >= fa.initialRelations.Length) return 0;
        return FactionDB.GetRelationValue((int)fa.initialRelations[b]);
    }

    /// <summary>
    /// Relation of a towards b; 0 (neutral) when either is not a faction, as an uncontrolled sector.
    /// </summary>
    public int Get(int a, int b)
    {
        if (a < 0 || b < 0) return 0;
        if (count < FactionDB.count || values == null) Build();
        if (a >= count || b >= count) return 0;
        return values[a * count + b];
    }
}
