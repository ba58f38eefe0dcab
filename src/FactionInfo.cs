using System;
using System.Reflection;

/// <summary>
/// A faction as FactionDB holds it: a copy of a Predefinitions faction whose texts
/// (factionName, factionControlName, namePrefix, stationName) FactionDB.ApplyLanguage fills.
/// </summary>
[Serializable]
public class FactionInfo : Faction
{
    public FactionInfo()
    {
    }

    public FactionInfo(Faction data)
    {
        foreach (FieldInfo field in typeof(Faction).GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            field.SetValue(this, field.GetValue(data));
        }
    }
}
