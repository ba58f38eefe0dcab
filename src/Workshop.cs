using System;

/// <summary>
/// A workshop station: a station with crafting bonuses for the weapons built there, and the
/// crafting quests (Station.GenerateQuests). It is not listed as a contact by other stations.
/// </summary>
[Serializable]
public class Workshop : Station
{
    public Workshop(int level, Coordenates coords, int newFactionIndex) : base(level, coords, newFactionIndex)
    {
        craftingBonuses = new CraftingBonuses(true);
    }
}
