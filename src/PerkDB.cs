using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The perks (assets under Resources/Perks, by id), their texts, and perk unlocks. Unlocks are
/// kept across games in PlayerPrefs ("PerkUnlocked_" + id) and are only earned in games started
/// with perk unlocks on. Texts: language section 8, lines 0-9 the perk type names, line
/// 20 + id*2 the name and 21 + id*2 the description; line 10 the "perk acquired" message.
/// </summary>
public static class PerkDB
{
    public const int LangSection = 8;
    private const int PerkLine = 20;
    private const int AcquiredLine = 10;
    /// <summary>
    /// Highest ship model id offered by the starting ship picker.
    /// </summary>
    private const int MaxShipModelID = 200;

    private static Dictionary<int, Perk> perks;

    private static void Validate()
    {
        if (perks != null)
        {
            return;
        }
        perks = new Dictionary<int, Perk>();
        Perk[] loaded = Resources.LoadAll<Perk>("Perks");
        for (int i = 0; i < loaded.Length; i++)
        {
            perks[loaded[i].id] = loaded[i];
        }
    }

    /// <summary>
    /// Null when no perk has that id.
    /// </summary>
    public static Perk Get(int id)
    {
        Validate();
        Perk perk;
        perks.TryGetValue(id, out perk);
        return perk;
    }

    public static string GetName(int id)
    {
        return Lang.Get(LangSection, PerkLine + id * 2);
    }

    public static string GetDescription(int id)
    {
        return Lang.Get(LangSection, PerkLine + id * 2 + 1);
    }

    public static string GetTypeName(PerkType type)
    {
        return Lang.Get(LangSection, (int)type);
    }

    /// <summary>
    /// Gives the player the perk now (if not held yet), shows the side panel and records the
    /// unlock for later games.
    /// </summary>
    public static void AcquirePerk(int id)
    {
        if (PChar.HasPerk(id) || Get(id) == null)
        {
            return;
        }
        PChar.AddPerk(id);
        SideInfo.AddMsg(ColorSys.infoText2 + Lang.Get(LangSection, AcquiredLine, "<b>" + GetName(id) + "</b>") + "</color>");
        SidePanel.ShowPerk(id, 1, true);
        SoundSys.PlaySound(4, true);
        SetUnlocked(id);
    }

    /// <summary>
    /// Makes the perk available in the new-game setup of later games and shows it once.
    /// </summary>
    public static void Unlock(int id)
    {
        if (IsUnlocked(id) || !SetUnlocked(id))
        {
            return;
        }
        SidePanel.ShowPerk(id, 2, true);
    }

    public static bool IsUnlocked(int id)
    {
        Perk perk = Get(id);
        if (perk == null)
        {
            return false;
        }
        return perk.startUnlocked || PlayerPrefs.GetInt("PerkUnlocked_" + id, 0) == 1;
    }

    private static bool SetUnlocked(int id)
    {
        if (GameData.data != null && !GameData.data.perkUnlocks)
        {
            return false;
        }
        if (PlayerPrefs.GetInt("PerkUnlocked_" + id, 0) == 1)
        {
            return false;
        }
        PlayerPrefs.SetInt("PerkUnlocked_" + id, 1);
        PlayerPrefs.Save();
        return true;
    }

    /// <summary>
    /// Unlocks every perk tied to reaching this rank with the faction: a positive unlock rank needs
    /// rank at or above it, a negative one rank at or below it.
    /// </summary>
    public static void VerifyUnlockByReputation(int factionID, int rank)
    {
        Validate();
        foreach (Perk perk in perks.Values)
        {
            if (perk.unlockRank == 0 || perk.unlockFaction != factionID)
            {
                continue;
            }
            if ((perk.unlockRank > 0 && rank >= perk.unlockRank) || (perk.unlockRank < 0 && rank <= perk.unlockRank))
            {
                Unlock(perk.id);
            }
        }
    }

    /// <summary>
    /// Opens the new-game ship picker (MainMenu/NewGameSetup/ShipsPanel with a Content list) for a
    /// starting ship slot: one card per ship model; picking one puts it in the slot, and the
    /// setup screen decides whether the ship is allowed.
    /// </summary>
    public static void OpenShips(StartingShipControl slot)
    {
        Transform panel = GameObject.Find("MainMenu").transform.Find("NewGameSetup/ShipsPanel");
        Transform content = panel.Find("Content");
        for (int i = content.childCount - 1; i >= 0; i--)
        {
            UnityEngine.Object.Destroy(content.GetChild(i).gameObject);
        }
        for (int id = 1; id <= MaxShipModelID; id++)
        {
            ShipModelData model = ShipDB.GetModel(id);
            if (model == null)
            {
                continue;
            }
            int shipID = id;
            GameObject card = UnityEngine.Object.Instantiate(slot.basePerkGO, content);
            card.GetComponent<PerkControl>().SetupShip(model, delegate (PerkControl pc)
            {
                if (slot.AddShip(shipID))
                {
                    panel.gameObject.SetActive(false);
                }
            });
        }
        panel.gameObject.SetActive(true);
    }
}
