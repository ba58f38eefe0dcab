using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The new-game screen (MainMenu/NewGameSetup): character name, game mode, difficulty, galaxy
/// size, starting perks and starting ship, paid from a budget of starting points. Each perk costs
/// one point, a chosen ship its rarity, a random ship one. Ships of rarity 1 are always offered;
/// rarer ones need to have been unlocked in an earlier game (GenData). Start builds the game
/// (GameData.NewGame, GetPredefinedData, CreateDefaultChar, CreateGalaxy) in the first free save
/// slot and loads the game scene.
/// </summary>
public class NewGameSetupControl : MonoBehaviour
{
    public NewGameSetup newGameSetup = new NewGameSetup();
    public int startingPoints = 6;
    public int saveSlots = 10;
    public string gameSceneName = "Scene_1";

    /// <summary>Galaxy sizes by option of the size dropdown: the open galaxy (31 or more: no fixed size), then small, medium and large.</summary>
    public int[] galaxySizes = { 31, 3, 5, 7 };

    public Text pointsText;
    public Tooltip tooltip;
    /// <summary>The card shown for each starting perk (Perks/Content).</summary>
    public GameObject perkGO;
    public GameData gameData;

    void Awake()
    {
        if (pointsText == null && transform.Find("PointsText") != null)
        {
            pointsText = transform.Find("PointsText").GetComponent<Text>();
        }
        if (gameData == null)
        {
            GameObject gm = GameObject.FindGameObjectWithTag("GameManager");
            if (gm != null) gameData = gm.GetComponent<GameData>();
        }
    }

    public void Open()
    {
        gameObject.SetActive(true);
        ShowPerks();
        ShowStartingPoints();
    }

    /// <summary>
    /// One card per perk the player has unlocked of the kinds CreateDefaultChar grants (not the
    /// background perks); a click takes the perk or gives it back.
    /// </summary>
    void ShowPerks()
    {
        Transform content = transform.Find("Perks/Content");
        if (content == null || perkGO == null) return;
        for (int i = content.childCount - 1; i >= 0; i--)
        {
            Destroy(content.GetChild(i).gameObject);
        }
        foreach (Perk loaded in Resources.LoadAll<Perk>("Perks"))
        {
            Perk perk = PerkDB.Get(loaded.id);
            if (perk.type == PerkType.Background || !PerkDB.IsUnlocked(perk.id)) continue;
            GameObject card = Instantiate(perkGO, content);
            card.GetComponent<PerkControl>().Setup(perk, tooltip, null, false, delegate (PerkControl pc) { TogglePerk(perk); });
        }
    }

    public void Close()
    {
        DeactivateTooltip();
        gameObject.SetActive(false);
    }

    // ----- Points -----

    int ShipCost(int shipID)
    {
        if (shipID == 0) return 0;
        if (shipID < 0) return 1;
        ShipModelData model = ShipDB.GetModel(shipID);
        return model != null ? Mathf.Max(1, model.rarity) : 0;
    }

    public int PointsLeft()
    {
        return startingPoints - newGameSetup.startingPerks.Count - ShipCost(newGameSetup.shipID);
    }

    public void ShowStartingPoints()
    {
        if (pointsText != null)
        {
            int left = PointsLeft();
            pointsText.text = (left < 0 ? ColorSys.infoNeg : ColorSys.infoPos) + left + "</color> / " + startingPoints;
        }
    }

    public bool IsShipAvailable(int shipID)
    {
        ShipModelData model = ShipDB.GetModel(shipID);
        return model != null && (model.rarity <= 1 || GenData.IsShipUnlocked(shipID));
    }

    /// <summary>
    /// Takes the ship when it is available and the points allow it; false leaves the choice as
    /// it was.
    /// </summary>
    public bool SetStartingShip(int shipID)
    {
        if (!IsShipAvailable(shipID))
        {
            return false;
        }
        int leftWithout = startingPoints - newGameSetup.startingPerks.Count;
        if (ShipCost(shipID) > leftWithout)
        {
            return false;
        }
        newGameSetup.shipID = shipID;
        ShowStartingPoints();
        return true;
    }

    /// <summary>
    /// Adds the perk if the points allow it, or takes it back if already chosen. Refused: a perk
    /// not unlocked, a background perk and a second capacity perk (CreateDefaultChar grants none
    /// of these).
    /// </summary>
    public bool TogglePerk(Perk perk)
    {
        if (perk == null) return false;
        if (newGameSetup.startingPerks.Contains(perk))
        {
            newGameSetup.startingPerks.Remove(perk);
            ShowStartingPoints();
            return true;
        }
        if (PointsLeft() < 1 || !PerkDB.IsUnlocked(perk.id) || perk.type == PerkType.Background ||
            (perk.type == PerkType.Capacity && newGameSetup.startingPerks.Exists(p => p.type == PerkType.Capacity)))
        {
            return false;
        }
        newGameSetup.startingPerks.Add(perk);
        ShowStartingPoints();
        return true;
    }

    public void DeactivateTooltip()
    {
        if (tooltip != null)
        {
            tooltip.gameObject.SetActive(false);
        }
    }

    // ----- Other choices -----

    public void SetCharName(string charName)
    {
        newGameSetup.charName = charName == null ? string.Empty : charName.Trim();
    }

    public void SetGameMode(int mode)
    {
        newGameSetup.gameMode = mode;
    }

    /// <summary>
    /// By option of the difficulty dropdown: cadet (-1), normal (0), hard (1).
    /// </summary>
    public void SetDifficulty(int option)
    {
        newGameSetup.difficulty = option - 1;
    }

    public void SetPermadeath(bool mode)
    {
        newGameSetup.permadeath = mode;
    }

    public void SetGalaxySize(int option)
    {
        newGameSetup.galaxySize = galaxySizes[option];
    }

    // ----- Start -----

    int RandomShip()
    {
        List<int> ids = new List<int>();
        int leftWithout = startingPoints - newGameSetup.startingPerks.Count;
        for (int id = 1; id <= 200; id++)
        {
            if (IsShipAvailable(id) && ShipCost(id) <= Mathf.Max(1, leftWithout)) ids.Add(id);
        }
        return ids.Count > 0 ? ids[Random.Range(0, ids.Count)] : 0;
    }

    int FreeSaveSlot()
    {
        for (int i = 1; i <= saveSlots; i++)
        {
            if (!GameData.ExistsAnySaveFile(i)) return i;
        }
        return 0;
    }

    /// <summary>
    /// Builds the new game and loads the game scene. False (with a warning) when no ship is chosen,
    /// the name is empty or the points are overspent.
    /// </summary>
    public bool StartGame()
    {
        if (string.IsNullOrEmpty(newGameSetup.charName) || newGameSetup.shipID == 0 || PointsLeft() < 0 || FreeSaveSlot() == 0)
        {
            SoundSys.PlaySound(SoundID.Error, true);
            return false;
        }
        if (newGameSetup.shipID < 0)
        {
            newGameSetup.shipID = RandomShip();
            if (newGameSetup.shipID == 0) return false;
        }

        GameData.gameFileIndex = FreeSaveSlot();
        GameData.SetSaveType(0);

        gameData.NewGame(newGameSetup);
        gameData.GetPredefinedData();
        gameData.CreateDefaultChar(newGameSetup);
        gameData.CreateGalaxy();

        GameData.data.playerPosX = 0;
        GameData.data.playerPosZ = 0;
        GameData.data.playerYrotation = 0;
        GameData.timePlayed = GameData.data.totalTimePlayed;
        // The story's first quest comes a few seconds into the game.
        if (newGameSetup.startQuestCode > 0)
        {
            GameData.data.AddQuestTrigger(newGameSetup.startQuestCode, 3);
        }

        DeactivateTooltip();
        SceneManager.LoadScene(gameSceneName);
        return true;
    }
}
