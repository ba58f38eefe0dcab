using System;
using System.Collections.Generic;

/// <summary>
/// The player's deeds by name, each with a count; kept in the save.
/// </summary>
[Serializable]
public class PlayerDeeds
{
    public List<TDeed> deeds = new List<TDeed>();

    public TDeed Get(string deedName)
    {
        if (deeds == null) deeds = new List<TDeed>();
        for (int i = 0; i < deeds.Count; i++)
        {
            if (deeds[i].name == deedName) return deeds[i];
        }
        return null;
    }

    public void Add(string deedName)
    {
        TDeed d = Get(deedName);
        if (d == null) deeds.Add(new TDeed(deedName, 1));
        else d.count++;
    }

    public void Set(string deedName, int value)
    {
        TDeed d = Get(deedName);
        if (d == null) deeds.Add(new TDeed(deedName, value));
        else d.count = value;
    }

    /// <summary>
    /// Takes one off; a deed that reaches 0 is dropped.
    /// </summary>
    public void Sub(string deedName)
    {
        TDeed d = Get(deedName);
        if (d == null) return;
        d.count--;
        if (d.count <= 0) deeds.Remove(d);
    }

    public void Remove(string deedName)
    {
        TDeed d = Get(deedName);
        if (d != null) deeds.Remove(d);
    }
}
