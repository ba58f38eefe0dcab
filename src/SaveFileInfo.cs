using System;

/// <summary>
/// Summary of a save slot, written beside the save (GameData.SaveGame) so the load menu can list
/// slots without reading the whole game.
/// </summary>
[Serializable]
public class SaveFileInfo
{
    public string charName;
    public int level;
    public float version;
    public int gameMode;
    public int difficulty;
    public bool permadeath;
    public int arenaWave;
    public float credits;
    public int shipModelID;
    public float timePlayed;
    /// <summary>0 a manual save, 1 an auto-save, -1 unknown.</summary>
    public int recentSaveType;
    public DateTime lastSaveDateTime;
}
