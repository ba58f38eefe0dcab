using System;
using System.Collections.Generic;

/// <summary>
/// The choices of the new-game screen (NewGameSetupControl), read by GameData.NewGame and
/// CreateDefaultChar. A galaxySize of 31 or more makes a galaxy without fixed size (GameData.CreateGalaxy).
/// </summary>
[Serializable]
public class NewGameSetup
{
    public string charName = "Player";
    public int gameMode;
    public int difficulty;
    public bool permadeath;
    public float bumpDamage = 0.4f;
    public bool levelUnlocks = true;
    public bool perkUnlocks = true;
    public int startQuestCode = 1;
    public int galaxySize = 31;
    public float startingCredits = 1000f;
    public int startingGearCharges = 10;
    /// <summary>Ship model id; 0 none chosen, -1 random.</summary>
    public int shipID;
    /// <summary>Special crew member taken as co-pilot, -1 for none.</summary>
    public int crewMemberID = -1;
    public List<Perk> startingPerks = new List<Perk>();
    /// <summary>0 mouse aim, 1 controller.</summary>
    public int aimMode;
    public int steerMode;
}
