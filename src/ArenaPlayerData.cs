using System;

/// <summary>
/// Arena progress kept in the save (GameDataInfo.arenaData).
/// </summary>
[Serializable]
public class ArenaPlayerData
{
    public int waveNumber = 1;
}
