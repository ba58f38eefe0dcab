/*
 * Keeps the single shared game state in the static GameDataInfo `data`, and handles creating it,
 * saving it to disk, loading it and moving the player between sectors. A new game runs NewGame,
 * then CreateDefaultChar and CreateGalaxy, which fill `data` and the static PChar and
 * StationSystem views that point into it. Saving first pulls live scene state back into `data`
 * through GetGameData, then writes a temp file and swaps it into the slot path chosen by
 * gameFileIndex and saveType. Loading deserializes `data` and runs SetGameData to rebind the
 * static views and repair older saves. Two background threads work on `data` concurrently; saves
 * hold threadSaveLock.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Globalization;

public class GameData : MonoBehaviour
{
    /// <summary>
    /// The one shared game state; most static and instance methods here read or replace it, so it
    /// must be non-null before they run (see Validate and NewGame).
    /// </summary>
    public static GameDataInfo data;
    public static float timeGameStarted = 0f;
    /// <summary>
    /// Runs data.UpdatesAsync; stays null while stopped so StartThreadFunctions knows to build a
    /// fresh thread.
    /// </summary>
    public static Thread stationsThread;
    public static Thread findNearestSectorThread;
    // Set to end the stations thread: it waits on this between passes (Thread.Abort crashes Mono on arm64).
    public static readonly ManualResetEvent stopThreads = new ManualResetEvent(false);
    /// <summary>
    /// Set from outside; neither method here starts it. SaveMainFile and SaveInfoFile raise
    /// file1Done and file2Done when their writes finish.
    /// </summary>
    public static Thread fileThread1;
    public static bool file1Done;
    public static bool file2Done;
    /// <summary>
    /// Save slot number, formatted as two digits in every slot path, so slot 3 becomes "03".
    /// </summary>
    public static int gameFileIndex = 1;
    /// <summary>
    /// Starts with "/..", so after Application.dataPath it names a Save_Data folder beside the data
    /// folder instead of inside it.
    /// </summary>
    public static string saveFolderName { get { return "/../Save_Data"; } }
    public static string shortSaveGamePath { get { return Application.dataPath + saveFolderName + "/SaveGameData_"; } }
    /// <summary>
    /// Same prefix as shortSaveGamePath; info files differ only by the "_Info" suffix added in
    /// fullSaveInfoPath.
    /// </summary>
    public static string shortInfoGamePath { get { return Application.dataPath + saveFolderName + "/SaveGameData_"; } }
    /// <summary>
    /// Save writes land here first and are moved to the slot path only after serialization
    /// succeeds, so a failed write never truncates an existing slot file.
    /// </summary>
    public static string tempSaveGamePath { get { return Application.dataPath + saveFolderName + "/TempSaveGameData.dat"; } }
    public static string tempInfoGamePath { get { return Application.dataPath + saveFolderName + "/TempSaveGameData_Info.dat"; } }
    public static string lastSaveGameBackupPath { get { return Application.dataPath + saveFolderName + "/LastSaveGameDataBackup.dat"; } }
    public static string lastSaveGameInfoBackupPath { get { return Application.dataPath + saveFolderName + "/LastSaveGameInfoBackup.dat"; } }
    /// <summary>
    /// Example: slot 3 with saveType "_Auto" gives ".../SaveGameData_03_Auto.dat", and with an
    /// empty saveType ".../SaveGameData_03.dat". The backup and info paths ignore saveType, so
    /// manual and auto saves of a slot share them.
    /// </summary>
    public static string fullSaveGamePath { get { return shortSaveGamePath + gameFileIndex.ToString("00") + saveType + ".dat"; } }
    public static string fullSaveGameBackupPath { get { return shortSaveGamePath + gameFileIndex.ToString("00") + "_Bkp.dat"; } }
    public static string fullSaveInfoPath { get { return shortInfoGamePath + gameFileIndex.ToString("00") + "_Info.dat"; } }
    public const int startSectorX = 25;
    public const int startSectorY = 14;
    public static string tempString;
    public static System.Random rand;
    public static System.Random itemRandom = new System.Random();
    /// <summary>
    /// Held for the whole of SaveGame so two saves never write the temp files at the same time.
    /// </summary>
    public static readonly object threadSaveLock = new object();
    private GameObject Player;
    /// <summary>
    /// A slot counts as used if either its manual or its "_Auto" data file exists; info files are
    /// not checked.
    /// </summary>
    public static bool ExistsAnySaveFile(int index)
    {
        return File.Exists(shortSaveGamePath + index.ToString("00") + ".dat") ||
            File.Exists(shortSaveGamePath + index.ToString("00") + "_Auto.dat");
    }
    public static readonly int sectorLevelCap = 52;
    /// <summary>
    /// Written into each save as savedVersion; SetGameData compares loaded saves against it to
    /// decide whether AdjustSaveGameToVersion runs.
    /// </summary>
    public static readonly float currVersion = 2.12f;
    public static string subVersion = "";
    public static float timePlayed = 0f;
    public static string saveType = string.Empty;
    /// <summary>
    /// Mode 0 selects the manual file and any other value the "_Auto" file; it changes
    /// fullSaveGamePath and the recentSaveType written by GetGameData.
    /// </summary>
    public static void SetSaveType(int mode)
    {
        saveType = mode == 0 ? string.Empty : "_Auto";
    }
    /// <summary>
    /// True once the deed count is at least one; needs `data` to be set.
    /// </summary>
    public static bool HasDeed(string deedName)
    {
        return data.GetDeedCount(deedName) > 0;
    }
    void Start()
    {
    }
    /// <summary>
    /// Makes sure `data` exists without touching a state that is already loaded.
    /// </summary>
    public static void Validate()
    {
        if (data == null)
        {
            data = new GameDataInfo();
        }
    }
    /// <summary>
    /// Arena games never start the background threads. Faction data is refreshed before the threads
    /// start so they begin from current values.
    /// </summary>
    public static void StartThreadFunctions()
    {
        if (data.gameMode == (int)GameMode.Arena)
        {
            return;
        }
        FactionDB.GetFaction(1);

        data.UpdateFactionData();
        // stopThreads is reset only when a new thread object is made, so a Set left by
        // StopThreadFunctions can't end the new thread at once.
        if (stationsThread == null)
        {
            stationsThread = new Thread(data.UpdatesAsync);
            stopThreads.Reset();
        }
        if (!stationsThread.IsAlive)
        {
            stationsThread.Start();
        }
        // A finished or missing nearest-sector thread is always replaced, since a thread object
        // can be started only once.
        if (findNearestSectorThread == null || !findNearestSectorThread.IsAlive)
        {
            findNearestSectorThread = new Thread(data.FindNearestSector);
        }
        if (!findNearestSectorThread.IsAlive)
        {
            findNearestSectorThread.Start();
        }
    }
    /// <summary>
    /// Sets stopThreads before Join so the stations thread leaves its wait and exits; without the
    /// signal Join would block the caller indefinitely.
    /// </summary>
    public static void StopThreadFunctions()
    {
        if (stationsThread != null)
        {
            stopThreads.Set();
            stationsThread.Join();
            stationsThread = null;
        }
        // This thread gets no stop signal, so Join waits until FindNearestSector returns by
        // itself.
        if (findNearestSectorThread != null)
        {
            findNearestSectorThread.Join();
            findNearestSectorThread = null;
        }
    }
   

    void Awake()
    {
        // Shared RNG for code that reads GameData.rand; made anew each time this component wakes.
        rand = new System.Random();
    }
    /// <summary>
    /// Swaps in a fresh GameDataInfo holding only the setup options; character, ship and galaxy are
    /// filled later by CreateDefaultChar and CreateGalaxy. StationSystem.stationList is rebound so
    /// it points into the new state and not the old one.
    /// </summary>
    public void NewGame(NewGameSetup gameSetup)
    {
        if (Player == null)
        {
            // Kept in the Player field for later use by GetGameData.
            Player = GameObject.FindGameObjectWithTag("Player");
        }
        data = new GameDataInfo();
        data.bumpDamage = gameSetup.bumpDamage;
        data.permadeath = gameSetup.permadeath;
        data.levelUnlocks = gameSetup.levelUnlocks;
        data.perkUnlocks = gameSetup.perkUnlocks;
        data.startQuestCode = gameSetup.startQuestCode;
        data.galaxy.size = gameSetup.galaxySize;
        StationSystem.stationList = data.stationList;
    }
    /// <summary>
    /// Copies the predefined ship, weapon and character tables into `data`. Entries whose index
    /// already exists are overwritten in place, so indices saved elsewhere keep pointing at the
    /// same entry, and extra entries are appended.
    /// </summary>
    public void GetPredefinedData()
    {
        //PREDEFINED GAME DATA
        Predefinitions _predef = GameManager.predefinitions;

        //Load ship data
        GameDefinitions.shipClassDef = _predef.shipClassDefinitions;
        GameDefinitions.shipRoleDef = _predef.shipRoleDefinitions;

        //Load definitions
        TWeapon[] _w = _predef.weapons;

        for (int i = 0; i < _w.Length; i++)
        {
            // Only the first 60 weapons take their name from language table 1, indexed by weapon
            // position; later weapons keep their predefined names. ApplyLanguage repeats this
            // rule.
            if (i < 60)
            {
                _w[i].name = Lang.Get(1, i);
            }
            if (i < data.weaponList.Count)
            {
                data.weaponList[i] = _w[i];
            }
            else
            {
                data.AddWeaponData(_w[i]);
            }
        }

        //Load character definitions
        BaseCharacter[] _c = _predef.Characters;

        // An existing AI character's alive flag is carried over to the replacing definition, so
        // reloading definitions doesn't revive or kill NPCs. Example: a dead AI at index 4 stays
        // dead after index 4 is replaced.
        bool _wasAlive = false;
        for (int i = 0; i < _c.Length; i++)
        {
            if (i < data.NPCs.Count)
            {
                bool isAI = data.NPCs[i] is AICharacter;
                _wasAlive = isAI && (data.NPCs[i] as AICharacter).alive;
                data.NPCs[i] = _c[i];
                if (isAI)
                {
                    (data.NPCs[i] as AICharacter).alive = _wasAlive;
                }
            }
            else
            {
                data.NPCs.Add(_c[i]);
            }
            
        }
        
    }
    /// <summary>
    /// Renames the first 60 weapons after a language change; does nothing before `data` exists.
    /// </summary>
    public static void ApplyLanguage()
    {
        if (data != null)
        {
            //Update equipment
            for (int i = 0; i < data.weaponList.Count; i++)
            {
                if (i < 60)
                {
                    data.weaponList[i].name = Lang.Get(1, i);
                }
            }
        }
    }
    /// <summary>
    /// Builds the starting character, ship and crew inside the current `data`, so NewGame must have
    /// run first. PChar.Char is bound to data.character, so the edits below go straight into the
    /// saved state.
    /// </summary>
    public void CreateDefaultChar(NewGameSetup gameSetup)
    {
        //Create a default character
        PChar.Char = data.character;
        PChar.Char.name = gameSetup.charName;
        PChar.Char.rep = new Reputation();
        PChar.Char.perks = new List<CharPerk>();
        CharPerk _cp;
        Perk _perk;
        List<Perk> _startingPerks = gameSetup.startingPerks;
        //Capacity
        for (int i = 0; i < _startingPerks.Count; i++)
        {
            _perk = _startingPerks[i];
            if (_perk.type == PerkType.Capacity)
            {
                _cp = new CharPerk(_perk.id);
                PChar.Char.perks.Add(_cp);
                PChar.ApplyPerkRepChanges(_perk);
                break;
            }
        }
        //XP and Feat
        for (int i = 0; i < _startingPerks.Count; i++)
        {
            _perk = _startingPerks[i];
            if (_perk.type == PerkType.Experience || _perk.type == PerkType.Feat)
            {
                _cp = new CharPerk(_perk.id);
                PChar.Char.perks.Add(_cp);
                PChar.ApplyPerkRepChanges(_perk);
            }
        }
        //Karma and Volatile
        for (int i = 0; i < _startingPerks.Count; i++)
        {
            _perk = _startingPerks[i];
            if (_perk.type == PerkType.Karma || _perk.type == PerkType.Volatile)
            {
                _cp = new CharPerk(_perk.id);
                PChar.Char.perks.Add(_cp);
                PChar.ApplyPerkRepChanges(_perk);
            }
        }

        // permadeath was already set by NewGame; it is set again from the same setup value.
        data.gameMode = gameSetup.gameMode;
        data.difficulty = gameSetup.difficulty;
        data.permadeath = gameSetup.permadeath;
        //Override this in the arena game mode
        if (data.gameMode == (int)GameMode.Arena)
        {
            PChar.Char.showTutorial = false;
        }

        data.credits = gameSetup.startingCredits;
        // Example: 1000 starting credits in MotherBase mode become 6000.
        if (data.gameMode == (int)GameMode.MotherBase)
        {
            data.credits += 5000;
        }
        // Runs after perks and credits are set, so the update sees the final starting values.
        PChar.UpdateChar();

        //Set default ship and equipment
        data.spaceShipData.shipModelID = gameSetup.shipID;
        ShipModelData _shipData = ShipDB.GetModel(gameSetup.shipID);
        data.spaceShipData.gearChargeCount = gameSetup.startingGearCharges;
        // Ships without weapon space get no starting weapons, and their controls are never bound.
        if (_shipData.weaponSpace > 0)
        {
            // Aim mode 0 binds the two starting weapons to the mouse buttons; any other mode binds
            // them to shoulder buttons of a joystick.
            if (gameSetup.aimMode == 0)
            {
                data.EquipWeapon(0, 0, KeyCode.Mouse0, 1);
                data.EquipWeapon(7, 0, KeyCode.Mouse1, 1);
            }
            else
            {
                // Stays -1 when no joystick name is reported.
                int _joystickN = -1;
                for (int i = 0; i < Input.GetJoystickNames().Length; i++)
                {
                    //Grab the last valid id here
                    if (Input.GetJoystickNames()[i] != "")
                    {
                        _joystickN = i;
                    }
                }
                // Index 0 or no pad uses Joystick1 buttons, and any later index uses Joystick2.
                // Example: names ["", "pad"] give index 1, so Joystick2Button5 and
                // Joystick2Button4 are used.
                if (_joystickN <= 0)
                {
                    data.EquipWeapon(0, 0, KeyCode.Joystick1Button5, 1);
                    data.EquipWeapon(7, 0, KeyCode.Joystick1Button4, 1);
                }
                else
                {
                    data.EquipWeapon(0, 0, KeyCode.Joystick2Button5, 1);
                    data.EquipWeapon(7, 0, KeyCode.Joystick2Button4, 1);
                }
            }
        }
        // With perk 324 the character starts with blueprints: weapons of item level 8 or lower,
        // equipment of level 6 or lower, and a fixed set of further type 2 and type 3 entries.
        if (PChar.HasPerk(324))
        {
            Equipment _eq ;
            //Add a few blueprints
            for (int i = 0; i < data.weaponList.Count; i++)
            {
                if (data.weaponList[i].itemLevel <= 8)
                {
                    // Weapons are identified by their index in weaponList, while equipment below
                    // uses its id.
                    PChar.Char.AddBlueprint(1, i, 1f);
                }
            }
            for (int i = 0; i < EquipmentDB.count; i++)
            {
                _eq = EquipmentDB.GetEquipmentByIndex(i);
                if (_eq.itemLevel <= 6)
                {
                    PChar.Char.AddBlueprint(2, _eq.id, 1f);
                }
            }
            PChar.Char.AddBlueprint(2, 45, 1f);
            PChar.Char.AddBlueprint(2, 33, 1f);
            PChar.Char.AddBlueprint(2, 34, 1f);
            PChar.Char.AddBlueprint(2, 118, 1f);
            PChar.Char.AddBlueprint(2, 94, 1f);
            PChar.Char.AddBlueprint(2, 95, 1f);
            PChar.Char.AddBlueprint(2, 96, 1f);
            PChar.Char.AddBlueprint(2, 191, 1f);
            PChar.Char.AddBlueprint(2, 192, 1f);
            PChar.Char.AddBlueprint(3, 20, 1f);
            PChar.Char.AddBlueprint(3, 21, 1f);
            PChar.Char.AddBlueprint(3, 22, 1f);
            PChar.Char.AddBlueprint(3, 53, 1f);
            PChar.Char.AddBlueprint(3, 23, 1f);
            PChar.Char.AddBlueprint(3, 43, 1f);
            PChar.Char.AddBlueprint(3, 44, 1f);
            PChar.Char.AddBlueprint(3, 45, 1f);
            PChar.Char.AddBlueprint(3, 46, 1f);
            PChar.Char.AddBlueprint(3, 47, 1f);
            PChar.Char.AddBlueprint(3, 48, 1f);
            PChar.Char.AddBlueprint(3, 52, 1f);
            PChar.Char.AddBlueprint(3, 9, 1f);
            PChar.Char.AddBlueprint(3, 10, 1f);
            // Sorted once after all additions instead of after each one.
            PChar.Char.SortBlueprints();
        }
        // The base gear for the ship class is added before the fixed starting equipment, which is
        // all installed on the Alpha1 key.
        ShipLoadout.AddBasicShipEquipment(data.spaceShipData, (int)_shipData.shipClass);

        data.InstallEquipment(EquipmentDB.GetEquipment(3), 1, KeyCode.Alpha1);
        data.InstallEquipment(EquipmentDB.GetEquipment(12), 1, KeyCode.Alpha1);
        data.InstallEquipment(EquipmentDB.GetEquipment(11), 1, KeyCode.Alpha1);
        data.InstallEquipment(EquipmentDB.GetEquipment(65), 1, KeyCode.Alpha1);
        data.InstallEquipment(EquipmentDB.GetEquipment(20), 1, KeyCode.Alpha1);
        // A negative crewMemberID means no chosen crew member; only a real choice is recorded in
        // specialCrewUsed.
        AddBasicCrewToShip(gameSetup.crewMemberID);
        if(gameSetup.crewMemberID >= 0)
        {
            data.specialCrewUsed = new List<int>();
            data.specialCrewUsed.Add(gameSetup.crewMemberID);
        }

        //apply control settings
        PlayerPrefs.SetInt("BoostToggle", 0);
        PlayerPrefs.SetInt("SteerMode", gameSetup.steerMode);
        PlayerPrefs.SetInt("AimMode", gameSetup.aimMode);
    }
    /// <summary>
    /// Builds the quadrant grid around the start sector. Example: galaxy.size 4 makes _size 6 and
    /// stores 5, so x and y run from -6 to 6 and all 169 positions are tested against the galaxy
    /// shape.
    /// </summary>
    public void CreateGalaxy()
    {
        CreateInitialSector();

        data.galaxy.shape = GalaxyShape.Circular;
        int _size = data.galaxy.size + 1;
        data.fixedSize = true;
        // A size of 31 or more switches to an unbounded galaxy: it starts with radius 6 and grows
        // later as the player travels (see GoToSector).
        if (_size >= 32)
        {
            _size = 6;
            data.galaxy.size = 6;
            data.fixedSize = false;
        }
        else
        {
            _size += 1;
            data.galaxy.size += 1;
        }

        float _lowQ = 0f;
        for (int x = -_size; x <= _size; x++)
        {
            for (int y = -_size; y <= _size; y++)
            {
                // A value above zero both marks the quadrant as inside the shape and is passed on
                // to CreateFullQuadrant.
                _lowQ = data.IsQuadrantInsideGalaxyShape(x, y);
                if (_lowQ > 0)
                {
                    data.CreateFullQuadrant(x, y, _lowQ);
                    continue;
                }
            }

        }
        // Unbounded galaxies get two extra rings of quadrants. Example with _size 6: the first
        // ring at distance 7 spans -4 to 4 (6 × 0.66 rounds to 4), and the second at distance 8
        // spans -2 to 2 (6 × 0.33 rounds to 2).
        if (!data.fixedSize)
        {
            //Create the outside quadrants
            int _outRange = Mathf.RoundToInt((float)_size * 0.66f);
            for (int i = -_outRange; i <= _outRange; i++)
            {
                data.CreateFullQuadrant(i, -_size - 1, UnityEngine.Random.Range(0.6f, 0.8f));
                data.CreateFullQuadrant(i, _size + 1, UnityEngine.Random.Range(0.6f, 0.8f));
                data.CreateFullQuadrant(-_size - 1, i, UnityEngine.Random.Range(0.6f, 0.8f));
                data.CreateFullQuadrant(_size + 1, i, UnityEngine.Random.Range(0.6f, 0.8f));
            }
            _outRange = Mathf.RoundToInt((float)_size * 0.33f);
            for (int i = -_outRange; i <= _outRange; i++)
            {
                data.CreateFullQuadrant(i, -_size - 2, UnityEngine.Random.Range(0.6f, 0.8f));
                data.CreateFullQuadrant(i, _size + 2, UnityEngine.Random.Range(0.6f, 0.8f));
                data.CreateFullQuadrant(-_size - 2, i, UnityEngine.Random.Range(0.6f, 0.8f));
                data.CreateFullQuadrant(_size + 2, i, UnityEngine.Random.Range(0.6f, 0.8f));
            }
        }
    }
    /// <summary>
    /// Clears the image set registry and adds the start sector as the first sector, already
    /// discovered and spotted, with currentSectorIndex pointing at it. It must run before any other
    /// sector is added so the start sector sits at index 0.
    /// </summary>
    public void CreateInitialSector()
    {
        ImageSetDB.ClearDB();
        TSector _ss = new TSector(1, startSectorX, startSectorY, 1, 0);
        _ss.discovered = true;
        _ss.spotted = true;
        _ss.name = "";
        data.sectors.Add(_ss);
        data.currentSectorIndex = 0;
    }
    
    /// <summary>
    /// Writes all of `data` to the path held in tempString, with no retry or lock, and then raises
    /// file1Done.
    /// </summary>
    public void SaveMainFile()
    {
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Create(tempString);
        bf.Serialize(file, data);
        if (file != null)
        {
            file.Close();
        }
        file1Done = true;
    }
    /// <summary>
    /// Writes only the sector list to the temp info path and then raises file2Done.
    /// </summary>
    public void SaveInfoFile()
    {
        BinaryFormatter bf = new BinaryFormatter();
        FileStream file = File.Create(tempInfoGamePath);
        bf.Serialize(file, data.sectors);
        if (file != null)
        {
            file.Close();
        }
        file2Done = true;
    }
    /// <summary>
    /// Returns true when the data file was written, even if the info file failed. Each file is
    /// written to a temp path with up to 5 attempts and only then moved over the slot file, so a
    /// failed attempt leaves the previous slot file intact.
    /// </summary>
    public bool SaveGame()
    {
        if (!Directory.Exists(Application.dataPath + saveFolderName))
        {
            Directory.CreateDirectory(Application.dataPath + saveFolderName);
        }

        BinaryFormatter bf = new BinaryFormatter();
        bool success = false;
        lock (threadSaveLock)
        {
            SaveFileInfo sfi = new SaveFileInfo();
            FileStream file = null;
            int _tries = 0;
            do
            {
                try
                {
                    success = true;
                    // GetGameData runs inside each attempt, so every retry serializes freshly
                    // gathered scene state.
                    sfi = GetGameData(true);
                    file = File.Create(tempSaveGamePath);
                    bf.Serialize(file, data);
                }
                catch (Exception e)
                {
                    success = false;
                    if (file != null) file.Close();
                    _tries++;
                    Debug.LogError("ERROR trying to save DATA FILE. Tried " + _tries + " times. Exception: " + e);
                }
            }
            while (!success && _tries < 5);

            if(file != null)
            {
                file.Close();
            }
            if(success)
            {
                // File.Replace keeps the previous slot file as lastSaveGameBackupPath; with no
                // previous file there is nothing to replace, so the temp file is copied and then
                // deleted.
                if (File.Exists(fullSaveGamePath))
                {
                    File.Replace(tempSaveGamePath, fullSaveGamePath, lastSaveGameBackupPath);
                }
                else
                {
                    File.Copy(tempSaveGamePath, fullSaveGamePath);
                    File.Delete(tempSaveGamePath);
                }

                _tries = 0;
                do
                {
                    try
                    {
                        success = true;
                        file = File.Create(tempInfoGamePath);
                        // The summary from GetGameData is stored separately so the slot list can
                        // be read without deserializing the full game.
                        bf.Serialize(file, sfi);
                    }
                    catch (Exception e)
                    {
                        success = false;
                        if (file != null) file.Close();
                        _tries++;
                        Debug.LogError("ERROR trying to save INFO FILE. Tried " + _tries + " times. Exception: " + e);
                    }
                }
                while (!success && _tries < 5);

                if(file != null)
                {
                    file.Close();
                }

                if (success)
                {
                    if (File.Exists(fullSaveInfoPath))
                    {
                        File.Replace(tempInfoGamePath, fullSaveInfoPath, lastSaveGameInfoBackupPath);
                    }
                    else
                    {
                        File.Copy(tempInfoGamePath, fullSaveInfoPath);
                        File.Delete(tempInfoGamePath);
                    }
                }
                else
                {
                    File.Delete(tempInfoGamePath);
                    Debug.LogError("Error updating INFO save file.");
                    // The data file is already in place at this point, so the info failure only
                    // costs the slot summary.
                    success = true; //We still consider the save to be valid, since the data portion went OK.
                }
            }
            else
            {
                Debug.LogError("Could NOT Save game.");
                File.Delete(tempSaveGamePath);
            }
            if (file != null)
            {
                file.Close();
            }
        }
        return success;
    }

    /// <summary>
    /// Returns false without touching state when the slot's data file is missing. NewGame runs
    /// first to reset `data` and find the Player object; the deserialized state then replaces
    /// `data`, and SetGameData rebinds the static views and repairs the save.
    /// </summary>
    public bool LoadGame()
    {
        if (File.Exists(fullSaveGamePath))
        {
            NewGame(new NewGameSetup());
            BinaryFormatter bf = new BinaryFormatter();
            using (FileStream file = File.Open(fullSaveGamePath, FileMode.Open))
            {
                data = (GameDataInfo)bf.Deserialize(file);
            }
            SetGameData();
            return true;
        }
        return false;
    }
    /// <summary>
    /// Never returns null. An unreadable or missing info file yields a placeholder whose level -1
    /// and recentSaveType -1 mark it as an error entry.
    /// </summary>
    public SaveFileInfo GetSaveGameInfo()
    {
        SaveFileInfo sfi = new SaveFileInfo();
        bool success = false;
        if (File.Exists(fullSaveInfoPath))
        {
            BinaryFormatter bf = new BinaryFormatter();
            FileStream file = null;
            try
            {
                success = true;
                file = File.Open(fullSaveInfoPath, FileMode.Open);
                sfi = (SaveFileInfo)bf.Deserialize(file);
            } 
            catch (Exception e)
            {
                success = false;
                Debug.LogError("ERROR trying to load INFO FILE. Exception: " + e);
            }
            if (file != null)
            {
                file.Close();
            }
        }
        if (!success)
        {
            sfi = new SaveFileInfo();
            sfi.charName = "ERROR ON INFO FILE.";
            sfi.level = -1;
            sfi.version = 1.3f;
            sfi.gameMode = 0;
            sfi.difficulty = 0;
            sfi.permadeath = false;
            sfi.arenaWave = 1;
            sfi.credits = 0;
            sfi.shipModelID = 1;
            sfi.timePlayed = 0;
            sfi.recentSaveType = -1;
            sfi.lastSaveDateTime = new System.DateTime(2022, 08, 03);
        }
        else if(sfi.lastSaveDateTime == DateTime.MinValue)
        {
            sfi.lastSaveDateTime = File.GetLastWriteTime(fullSaveInfoPath);
        }
        return sfi;
    }
    /// <summary>
    /// Copies live scene state (position, credits, ship, equipment cooldowns, mercenaries) back
    /// into `data` and builds the slot summary. With isSaving true it also stores RNG states and
    /// flushes dead AI characters; with false it commits towed objects, as done before a sector
    /// change.
    /// </summary>
    public SaveFileInfo GetGameData(bool isSaving)
    {
        if (Player == null)
        {
            Player = GameObject.FindGameObjectWithTag("Player");
        }

        SpaceShip _vessel = Player.GetComponent<SpaceShip>();
        //Save the game version
        data.savedVersion = currVersion;
        // Rebinds the station list from StationSystem so station changes made there reach the
        // save.
        data.stationList = StationSystem.stationList;
        data.credits = Player.GetComponent<CargoSystem>().credits;
        data.playerPosX = Player.transform.position.x;
        data.playerPosZ = Player.transform.position.z;
        data.playerYrotation = Player.transform.localEulerAngles.y;
        if (!isSaving)
        {
            data.CommitTowedObjects(_vessel.stats.warpTowageCapacity);
        }
        else
        {
            //Save the random generated instances to maintain consistency
            data.SaveRandomGenerationStates();
            data.FlushDeadAIChars();
        }

        // The ship's live shipData object becomes the saved one; the status fields below are then
        // written into it.
        data.spaceShipData = _vessel.shipData;
        ShipStats _stats = _vessel.stats;
        data.spaceShipData.HPstatus = _vessel.currHP;
        data.spaceShipData.HPbase = _vessel.baseHP;
        data.spaceShipData.warpCooldown = _vessel.warpCooldown;
        data.spaceShipData.energyStatus = _stats.currEnergy;
        data.spaceShipData.energyBase = _stats.baseEnergy;
        data.spaceShipData.shieldStatus = _stats.currShield;
        data.spaceShipData.shieldBase = _stats.baseShield;
        data.spaceShipData.powerChargeCount = _vessel.fluxChargeSys.GetCharges();
        _vessel.SaveActiveEquipmentCooldowns();

        PlayerControl _player = Player.GetComponent<PlayerControl>();
        for (int i = 0; i < _player.mercenaries.Count; i++)
        {
            _player.mercenaries[i].GetComponent<AIMercenary>().SaveCharData();
        }

        SaveFileInfo sfi = new SaveFileInfo();
        sfi.gameMode = data.gameMode;
        sfi.difficulty = data.difficulty;
        sfi.permadeath = data.permadeath;
        if (data.gameMode == (int)GameMode.Arena)
        {
            sfi.arenaWave = data.arenaData.waveNumber;
        }
        sfi.charName = data.character.name;
        sfi.level = data.character.level;
        sfi.credits = data.credits;
        sfi.version = GameData.currVersion;
        sfi.shipModelID = data.spaceShipData.shipModelID;
        sfi.timePlayed = data.totalTimePlayed;
        // 0 means a manual save and 1 an auto save, matching the two modes of SetSaveType.
        sfi.recentSaveType = saveType == string.Empty ? 0 : 1;
        sfi.lastSaveDateTime = DateTime.Now;
        return sfi;
    }
    /// <summary>
    /// Copies the slot's data file to its backup at most once every 5 minutes, measured from
    /// GameManager.lastBackupSaved, overwriting the previous backup.
    /// </summary>
    void VerifySaveFileBackup()
    {
        if(DateTime.Now < GameManager.lastBackupSaved.AddMinutes(5f))
        {
            return;
        }
        File.Copy(GameData.fullSaveGamePath, GameData.fullSaveGameBackupPath, true);
        GameManager.lastBackupSaved = DateTime.Now;
    }
    /// <summary>
    /// Removes assigned ship members whose crewMemberID has no match in data.crew; if data.crew is
    /// null, every assigned member is removed. The index steps back after each removal so the next
    /// entry isn't skipped.
    /// </summary>
    void VerifyBrokenCrew()
    {
        if(data.spaceShipData.members != null)
        {
            AssignedCrewMember _acm;
            bool _changed = false;
            for (int i = 0; i < data.spaceShipData.members.Count; i++)
            {
                _acm = data.spaceShipData.members[i];
                if (data.crew != null)
                {
                    if (data.crew.Find(delegate(CrewMember c) { return c.id == _acm.crewMemberID; }) != null)
                    {
                        continue;
                    }
                }
                data.spaceShipData.members.RemoveAt(i);
                i--;
                _changed = true;
            }
            if (_changed)
            {
                Debug.Log("Removed corrupted crew.");
            }
        }
    }
    /// <summary>
    /// Runs after a load. It rebinds the station list and character to the loaded state, upgrades
    /// older saves, fixes crew and rebuilds active quests from the quest database, and last
    /// refreshes the backup file.
    /// </summary>
    void SetGameData()
    {
        GenData.ResetTempStuff();

        StationSystem.stationList = data.stationList;
        PChar.Char = data.character;
        PChar.UpdateChar();
        //fix version faulties
        if(data.savedVersion == 0 || data.savedVersion < GameData.currVersion)
        {
            AdjustSaveGameToVersion();
        }
        if(data.specialCrewUsed == null)
        {
            data.specialCrewUsed = new List<int>();
        }
        VerifyBrokenCrew();
        List<Quest> questList = PChar.Char.activeQuests;
        Quest _q;
        QuestObjective[] _qoNew;
        TSector _s;
        // Quests whose reference no longer exists in the database (refCode 0) are dropped, with
        // the index stepped back. Normal quests are rebuilt from the current definition, keeping
        // only id, par1, status and the Generate and DefeatNPC objectives from the save.
        for (int i = 0; i < questList.Count; i++)
        {
            _q = QuestDB.GetQuestRef(questList[i].refCode);
            if(_q.refCode == 0)
            {
                questList.RemoveAt(i);
                i--;
                continue;
            }
            if (questList[i].type == QuestType.Normal)
            {
                _q.id = questList[i].id;
                _q.par1 = questList[i].par1;
                _q.status = questList[i].status;
                _qoNew = new QuestObjective[_q.objectives.Length];
                for (int j = 0; j < _qoNew.Length; j++)
                {
                    _qoNew[j] = _q.objectives[j];
                    if (_qoNew[j].type == QuestObjectiveType.Generate || _qoNew[j].type == QuestObjectiveType.DefeatNPC)
                    {
                        _qoNew[j] = questList[i].objectives[j];
                    }
                    // DefeatNPC objectives without a target sector look up the sector holding NPC
                    // par1 and store its index, or -1 if none is found.
                    if (_qoNew[j].type == QuestObjectiveType.DefeatNPC && _qoNew[j].par3 <= 0)
                    {
                        _s = data.FindSectorWithNPC(_qoNew[j].par1);
                        _qoNew[j].par3 = _s != null? _s.Index : -1;
                    }
                }
                _q.objectives = _qoNew;
                questList[i] = _q;
            }
            _q = questList[i];
            for (int j = 0; j < _q.objectives.Length; j++)
            {
                // ObtainItem objectives with par1 3 store the current rarity of item par2 in par3,
                // so it follows the item database.
                if (_q.objectives[j].type == QuestObjectiveType.ObtainItem && _q.objectives[j].par1 == 3)
                {
                    _q.objectives[j].par3 = ItemDB.GetItem(_q.objectives[j].par2).rarity;
                }
            }
        }

        VerifySaveFileBackup();
    }
    /// <summary>
    /// Upgrade steps are cumulative: each block runs for every save at or below its threshold.
    /// Example: a save from 2.05 runs the 2.06, 2.07 and 2.08 blocks but not the 2.0 one.
    /// </summary>
    private void AdjustSaveGameToVersion()
    {
        data.GetCurrentSector();
        if (data.savedVersion <= 2f)
        {
            for (int i = 0; i < data.character.mercenaries.Count; i++)
            {
                if (!data.character.mercenaries[i].alive)
                {
                    data.character.mercenaries[i].alive = true;
                    Debug.Log(data.character.mercenaries[i].Name() + " was dead");
                }
            }
        }
        if (data.savedVersion <= 2.06f)
        {
            BuiltInEquipmentData _equip;
            if (data.spaceShipData.builtInData != null)
            {
                // Player ships have built-in equipment 145 renumbered to 182.
                _equip = data.spaceShipData.builtInData.Find(delegate (BuiltInEquipmentData x) { return x.equipmentID == 145; });
                if (_equip != null)
                {
                    _equip.equipmentID = 182;
                }
            }
            for (int i = 0; i < data.character.mercenaries.Count; i++)
            {
                if (data.character.mercenaries[i].shipData.builtInData != null)
                {
                    // For mercenaries any existing 182 entry is removed before 145 is renumbered,
                    // so a ship never ends up with two 182 entries.
                    _equip = data.character.mercenaries[i].shipData.builtInData.Find(delegate (BuiltInEquipmentData x) { return x.equipmentID == 182; });
                    if (_equip != null)
                    {
                        data.character.mercenaries[i].shipData.builtInData.Remove(_equip);
                    }
                    _equip = data.character.mercenaries[i].shipData.builtInData.Find(delegate (BuiltInEquipmentData x) { return x.equipmentID == 145; });
                    if (_equip != null)
                    {
                        _equip.equipmentID = 182;
                    }
                }
            }

        }
        if(data.savedVersion <= 2.07f)
        {
            for (int i = 0; i < data.stationList.Count; i++)
            {
                if(data.stationList[i] is Workshop)
                {
                    data.stationList[i].hasQuests = true;
                }
            }
            Quest _quest;
            for (int i = 0; i < data.character.activeQuests.Count; i++)
            {
                if(data.character.activeQuests[i].spriteOverride1 == null)
                {
                    _quest = data.character.activeQuests[i];
                    _quest.spriteOverride1 = string.Empty;
                    data.character.activeQuests[i] = _quest;
                }
            }
            for (int i = 0; i < data.character.mercenaries.Count; i++)
            {
                data.character.mercenaries[i].GetCharacterIndex();
            }
            // Qualifying low-level characters get quest trigger 135; the trigger list is created
            // if the save lacks one.
            if(data.character.level <= 20 && data.character.HasPerk(0) && data.startQuestCode != 100)
            {
                if(data.questTrigger == null)
                {
                    data.questTrigger = new List<QuestTriggerData>();
                }
                data.questTrigger.Add(new QuestTriggerData(135, 1f));
            }
        }
        if(data.savedVersion <= 2.08f)
        {
            // Saves from before the seeds existed get fresh seeds, and every station then draws
            // its generation seed from BaseRand, which these seeds feed.
            data.baseRandSeed = UnityEngine.Random.Range(1, 1000000);
            data.blueprintRandSeed = UnityEngine.Random.Range(1, 1000000);
            data.scavengersWitRandSeed = UnityEngine.Random.Range(1, 1000000);
            for (int i = 0; i < data.stationList.Count; i++)
            {
                data.stationList[i].genRandSeed = data.BaseRand.Next();
            }
            Station _s;
            for (int i = 0; i < data.stationList.Count; i++)
            {
                _s = data.stationList[i];
                if(_s is Workshop && _s.quests != null)
                {
                    for (int j = 0; j < _s.quests.Count; j++)
                    {
                        // Quests with refCode 30 in workshops need one reputation rank above the
                        // quest's rank; when they have exactly three objectives, the third becomes
                        // NoObjective.
                        if(_s.quests[j].quest.refCode == 30)
                        {
                            _s.quests[j].requiredRep = _s.quests[j].quest.rank + 1;
                            if(_s.quests[j].quest.objectives.Length == 3)
                            {
                                _s.quests[j].quest.objectives[2].type = QuestObjectiveType.NoObjective;
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Gives the ship its chosen copilot and fills each crew seat up to its minimum. The copilot
    /// takes the first seat's position, or goes into cargo as a crew entry when the model has no
    /// crew seats.
    /// </summary>
    public void AddBasicCrewToShip(int copilotID)
    {
        ShipModelData _shipModel = ShipDB.GetModel(data.spaceShipData.shipModelID);
        if(data.spaceShipData.members == null)
        {
            data.spaceShipData.members = new List<AssignedCrewMember>();
        }
        AssignedCrewMember _acm;
        CrewMember _crew = null;
        if(copilotID >= 0)
        {
            _crew = CrewDB.GetCrewMember(copilotID);
        }
        if(_crew != null)
        {
            if(_shipModel.crewSpace.Length > 0)
            {
                _acm = new AssignedCrewMember();
                _acm.position = _shipModel.crewSpace[0].position;
                _acm.crewMemberID = _crew.id;
                data.spaceShipData.members.Add(_acm);
            }
            else
            {
                CargoItem _cargo = new CargoItem();
                _cargo.itemType = ItemEntry.ENTRY_CREW;
                _cargo.itemID = _crew.id;
                data.spaceShipData.cargo.Add(_cargo);
            }
        }

        CrewSeat _seat;
        for (int i = 0; i < _shipModel.crewSpace.Length; i++)
        {
            _seat = _shipModel.crewSpace[i];
            // Generated members fill the gap only. Example: a seat needing 2 with 1 member already
            // in that position gets one level-1 member whose single skill matches the seat.
            if (GetCrewPositionQuantity(_seat.position) < _seat.minRequired)
            {
                for (int j = GetCrewPositionQuantity(_seat.position); j < _seat.minRequired; j++)
                {
                    _crew = CrewDB.CreateCrewMember(1, 1, 1, PersonalityType.Cheerful, false);
                    _crew.skills = new List<CrewSkill>();
                    CrewSkill _skill = new CrewSkill((int)_seat.position, 0, 1, 1, _crew, true, null);
                    _crew.skills.Add(_skill);
                    _acm = new AssignedCrewMember();
                    _acm.position = _seat.position;
                    _acm.crewMemberID = _crew.id;
                    data.spaceShipData.members.Add(_acm);
                }
            }
        }
    }
    /// <summary>
    /// Counts assigned members in the given position; data.spaceShipData.members must not be null.
    /// </summary>
    private int GetCrewPositionQuantity(CrewPosition position)
    {
        int _n = 0;
        for (int j = 0; j < data.spaceShipData.members.Count; j++)
        {
            if (data.spaceShipData.members[j].position == position)
            {
                _n++;
            }
        }
        return _n;
    }
    /// <summary>
    /// Moves the player to a station's sector, placing them at an offset of +70 and +40 from the
    /// station. Live state is saved into `data` first, and the old sector is recorded before
    /// currentSectorIndex changes.
    /// </summary>
    public void MovePlayerToStation(Station station)
    {
        GetGameData(false);
        data.lastSector = data.GetCurrentSector();

        QuestControl.instance.RemoveDistressSignalQuests(14, data.currentSectorIndex);

        data.playerPosX = station.x + 70;
        data.playerPosZ = station.y + 40;
        int _index = station.sectorIndex;
        data.currentSectorIndex = _index;
        // Each mercenary is moved to the new sector index and its data saved again so it arrives
        // with the player.
        for (int i = 0; i < PlayerControl.inst.mercenaries.Count; i++)
        {
            AIMercenary _m = PlayerControl.inst.mercenaries[i].GetComponent<AIMercenary>();
            _m.ResetCharPositions();
            _m.aiMercChar.sectorIndex = _index;
            _m.SaveCharData();
        }
        // In an unbounded galaxy every missing quadrant within 2 of the target quadrant is
        // created, a 5 × 5 block, so the map keeps growing ahead of the player.
        if (!data.fixedSize)
        {
            Quadrant q = data.sectors[_index].bg.quadrant;
            for (int _x = q.x - 2; _x < q.x + 3; _x++)
            {
                for (int _y = q.y - 2; _y < q.y + 3; _y++)
                {
                    if (data.GetExistingQuadrant(_x, _y) == null)
                    {
                        data.CreateFullQuadrant(_x, _y, UnityEngine.Random.Range(0.5f, 1f));
                    }
                }
            }
        }
    }
    /// <summary>
    /// Same steps as MovePlayerToStation, but for sector coordinates and an explicit player
    /// position. The target sector's data is generated on first visit, and then the game scene is
    /// reloaded to show it.
    /// </summary>
    public void GoToSector(int X, int Y, float plrX, float plrY)
    {
        GetGameData(false);
        data.lastSector = data.GetCurrentSector();

        QuestControl.instance.RemoveDistressSignalQuests(14, data.currentSectorIndex);

        data.playerPosX = plrX;
        data.playerPosZ = plrY;
        int _index = data.GetSectorIndex(X, Y, -1);
        data.currentSectorIndex = _index;
        if (!data.sectors[_index].generated)
        {
            data.sectors[_index].GenerateSectorData(2);
        }

        if(!data.fixedSize)
        {
            Quadrant q = data.sectors[_index].bg.quadrant;
            for (int _x = q.x - 2; _x < q.x + 3; _x++)
            {
                for (int _y = q.y - 2; _y < q.y + 3; _y++)
                {
                    if (data.GetExistingQuadrant(_x, _y) == null)
                    {
                        data.CreateFullQuadrant(_x, _y, UnityEngine.Random.Range(0.5f, 1f));
                    }
                }
            }
        }
        SceneManager.LoadScene("Scene_1");
    }
    /// <summary>
    /// Turns a float version into dotted text in en-US format, so the separator is always a dot.
    /// Example: 2.12 formats as "2.12", which has more than 3 characters, so the fourth character
    /// becomes the patch number: "2.1.2". Likewise 2.1 gives "2.10" and then "2.1.0". A version of
    /// 0 returns a fixed string.
    /// </summary>
    public static string GetVersionText(float version, bool addSubVersion)
    {
        CultureInfo _c = new CultureInfo("en-US");
        if (version == 0)
        {
            return "1.0.7";
        }
        else
        {
            string _v = version.ToString("0.00", _c);
            if (_v.Length > 3)
            {
                string _patch = "." + _v[3].ToString();
                _v = _v.Remove(3) + _patch;
            }
            if (addSubVersion) _v += subVersion;
            return _v;
        }
    }
}
