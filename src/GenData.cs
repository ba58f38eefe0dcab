using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Data kept across games (not in a save): the ship models the player has flown, which become
/// available as starting ships. Unlocks of the running game are held apart until they are flushed
/// to PlayerPrefs (at once with permadeath, else when the game is saved); loading a game drops the
/// unsaved ones.
/// </summary>
public static class GenData
{
    private const string unlockedShipsKey = "UnlockedShips";
    private static List<int> unlockedShips;
    private static readonly List<int> tempUnlockedShips = new List<int>();

    private static void Validate()
    {
        if (unlockedShips != null) return;
        unlockedShips = new List<int>();
        string s = PlayerPrefs.GetString(unlockedShipsKey, "");
        foreach (string part in s.Split(','))
        {
            int id;
            if (int.TryParse(part, out id) && !unlockedShips.Contains(id)) unlockedShips.Add(id);
        }
    }

    public static bool IsShipUnlocked(int modelID)
    {
        Validate();
        return unlockedShips.Contains(modelID) || tempUnlockedShips.Contains(modelID);
    }

    public static void UnlockShip(int modelID)
    {
        if (IsShipUnlocked(modelID)) return;
        tempUnlockedShips.Add(modelID);
        SidePanel.ShowShipUnlock(modelID);
    }

    /// <summary>
    /// Makes the unlocks of this game permanent.
    /// </summary>
    public static void FlushTempStuff()
    {
        Validate();
        if (tempUnlockedShips.Count == 0) return;
        for (int i = 0; i < tempUnlockedShips.Count; i++)
        {
            if (!unlockedShips.Contains(tempUnlockedShips[i])) unlockedShips.Add(tempUnlockedShips[i]);
        }
        tempUnlockedShips.Clear();
        PlayerPrefs.SetString(unlockedShipsKey, string.Join(",", unlockedShips.ConvertAll(x => x.ToString()).ToArray()));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Forgets the unlocks that were never flushed.
    /// </summary>
    public static void ResetTempStuff()
    {
        tempUnlockedShips.Clear();
        unlockedShips = null;
    }

    /// <summary>
    /// Tooltip line for a ship model: whether flying it has made it a starting ship.
    /// </summary>
    public static string GetShipUnlockString(int modelID)
    {
        if (IsShipUnlocked(modelID))
        {
            return ColorSys.infoPos + "Unlocked as a starting ship.</color>";
        }
        return ColorSys.gray + "Fly this ship to unlock it as a starting ship.</color>";
    }
}
