using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Catalogue of ship bonus assets (crew skill bonuses, model and faction bonuses, enhancements)
/// from Resources/ShipBonuses. Like the other catalogues, an id is the asset's place in the
/// LoadAll result.
/// </summary>
public class ShipBonusDB
{
    private static List<ShipBonus> bonuses;

    private static void ValidateDatabase()
    {
        if (bonuses != null) {
            return;
        }
        bonuses = new List<ShipBonus>();
        ShipBonus[] array = Resources.LoadAll<ShipBonus>("ShipBonuses");
        for (int i = 0; i < array.Length; i++) {
            array[i].id = i;
            bonuses.Add(array[i]);
        }
    }

    /// <summary>
    /// The bonus with this id, or null when there is none.
    /// </summary>
    public static ShipBonus Get(int id)
    {
        ValidateDatabase();
        if (id >= 0 && id < bonuses.Count) {
            return bonuses[id];
        }
        return null;
    }
}
