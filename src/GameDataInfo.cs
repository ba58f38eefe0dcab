/*
 * Holds one game's serializable state (player ship, crew, sectors, stations, quadrants, faction
 * data, weapon and loadout lists, deeds and quest triggers) and the rules that build and query it.
 * Three random generators are rebuilt on demand from stored seeds, and SaveRandomGenerationStates
 * turns them back into seeds before a save. UpdatesAsync is a loop for a worker thread. Under
 * GameData.threadSaveLock it grows faction attack power, adds attack pressure, launches attacks
 * and advances off-screen battles, until GameData.stopThreads is signaled. Sectors, quadrants and
 * faction entries are created when first asked for, and weapon pickers scan the weapon list with
 * filters that widen when too few weapons match.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Threading;
using System.Linq;
using UnityEngine.SceneManagement;


/// <summary>
/// Fields tagged NonSerialized are skipped when this object is serialized: the live generators, the
/// temporary tow list and lastSector. They start null after a load, which is why each one is
/// rebuilt or null-checked before use.
/// </summary>
[System.Serializable]
public class GameDataInfo
{
    //NOT SAVED
    [NonSerialized]
    public System.Random baseRand = null;
    [NonSerialized]
    public System.Random blueprintRand = null;
    [NonSerialized]
    public System.Random scavengersWitRand = null;

    /// <summary>
    /// A nonzero seed means the matching generator has not been built since the last save, load or
    /// construction. The generator's property clears the seed to 0 once it builds from it.
    /// </summary>
    public int baseRandSeed;
    public int blueprintRandSeed;
    public int scavengersWitRandSeed;
    public string GameName = "SaveGameData_01";
    public int gameMode;
    public int difficulty;
    /// <summary>
    /// Takes GameData.currVersion when the object is constructed, so a new game is stamped with the
    /// running version.
    /// </summary>
    public float savedVersion = GameData.currVersion;


    public bool permadeath;
    public ArenaPlayerData arenaData;
    /// <summary>
    /// The collision damage that GetCollisionDamage returns in every case except an asteroid hit
    /// inside an AsteroidRush sector.
    /// </summary>
    public float bumpDamage = 0.4f;

    public bool levelUnlocks;
    public bool perkUnlocks;
    public float credits;
    public int startQuestCode = 1;
    public int zoomLevel = 1;

    public float minimapZoomLevel = 1f;
    /// <summary>
    /// The getter also repairs the stored value: a zero or negative zoom is written back as 1.
    /// While in game in a Nebula sector it reports 1 without changing the field. The setter clamps
    /// to [0.1, 1], so 1.5 is stored as 1 and 0.05 as 0.1.
    /// </summary>
    public float MinimapZoomLevel
    {
        get
        {
            if (minimapZoomLevel <= 0)
            {
                minimapZoomLevel = 1f;
            }
            // inGame is tested first, so the current sector is only queried while a game is
            // running.
            if (GameManager.instance.inGame)
            {
                if (GameData.data.GetCurrentSector().type == SectorType.Nebula)
                {
                    return 1f;
                }
            }
            return minimapZoomLevel;
        }
        set
        {
            minimapZoomLevel = Mathf.Clamp(value, 0.1f, 1f);
        }
    }
    public bool fleetControlPanel = true;
    public int fleetDistanceFromBoss = 40;//40 km from boss, default
    //QUADRANTS----------------------


    public int currentSectorIndex = -1;
    /// <summary>
    /// -1 means no nearest sector has been found yet. FindNearestSector fills it in, and
    /// GetNearestSector treats any out-of-range value as none.
    /// </summary>
    public int nearestSectorIndex = -1;

    /// <summary>
    /// The bounds check covers both the -1 default and an index left stale by a shorter sectors
    /// list, and returns null in either case.
    /// </summary>
    public TSector GetNearestSector()
    {
        if (nearestSectorIndex < 0 || nearestSectorIndex >= sectors.Count)
        {
            return null;
        }
        return sectors[nearestSectorIndex];
    }

    /// <summary>
    /// Drawn from Unity's global generator when the object is created. Range with int bounds
    /// excludes the maximum, so the value lies in 1..99999999.
    /// </summary>
    public int junkTreasureSeed = UnityEngine.Random.Range(1, 100000000);

    public float playerPosX;
    public float playerPosZ;
    public float playerYrotation;
    public float totalTimePlayed;
    public bool lightsOn;
    public bool fixedSize;
    public Galaxy galaxy;
    public SpaceShipData spaceShipData;
    public List<ShipLoadout> shipLoadouts;

    public PlayerCharacter character;
    public List<BaseCharacter> NPCs;
    public List<CrewMember> crew;
    public List<int> specialCrewUsed;
    /// <summary>
    /// The saved list of objects being towed. Items only enter it through CommitTowedObjects, which
    /// moves them from tmpTowedObjects.
    /// </summary>
    public List<TowedObject> towedObjects;
    /// <summary>
    /// Staging list that is never saved. AddTempTowedObject and RemoveTempTowedObject edit it, and
    /// CommitTowedObjects copies what fits into towedObjects.
    /// </summary>
    [NonSerialized]
    public List<TowedObject> tmpTowedObjects;

    /// <summary>
    /// An EquipedWeapon's weaponIndex is a position in this list, and AddWeaponData returns that
    /// position. The random weapon pickers scan only entries 0 to 59.
    /// </summary>
    public List<TWeapon> weaponList;
    public List<WeaponPreset> weaponPresets;

    public List<TSector> sectors;
    public List<Station> stationList;

    public List<Quadrant> quadrants;

    public FactionRelations relations;
    public List<FactionData> factionsData;

    public PlayerDeeds deeds;

    [NonSerialized]
    public TSector lastSector;

    public List<QuestTriggerData> questTrigger;

    #region BaseRand
    /// <summary>
    /// Builds the generator from baseRandSeed on first use and then zeroes the seed. Later draws
    /// continue the same sequence until SaveRandomGenerationStates turns it back into a seed.
    /// </summary>
    public System.Random BaseRand
    {
        get
        {
            if (baseRand == null)
            {
                baseRand = new System.Random(baseRandSeed);
                baseRandSeed = 0;
            }
            return baseRand;
        }
    }

    /// <summary>
    /// Same lazy pattern as BaseRand, with its own seed. Blueprint draws therefore do not shift the
    /// base sequence, and the base draws do not shift this one.
    /// </summary>
    public System.Random BlueprintRand
    {
        get
        {
            if (blueprintRand == null)
            {
                blueprintRand = new System.Random(blueprintRandSeed);
                blueprintRandSeed = 0;
            }
            return blueprintRand;
        }
    }

    /// <summary>
    /// Same lazy pattern again, with an independent seed for its own sequence.
    /// </summary>
    public System.Random ScavengersWitRand
    {
        get
        {
            if (scavengersWitRand == null)
            {
                scavengersWitRand = new System.Random(scavengersWitRandSeed);
                scavengersWitRandSeed = 0;
            }
            return scavengersWitRand;
        }
    }

    /// <summary>
    /// A live generator cannot be serialized. Each one is reduced to a new seed drawn from itself
    /// and is rebuilt from that seed on its next use, which clears the seed again, so a reload
    /// starts from the same point as the running game.
    /// Seeds are drawn from 1 to 99999999, so they are never 0.
    /// </summary>
    public void SaveRandomGenerationStates()
    {
        // A nonzero seed means the generator was not rebuilt since the last save. The seed is kept
        // as is, so saving twice without any draws in between does not advance the sequence.
        if (baseRandSeed == 0)
        {
            // With a zero seed the generator already exists, so BaseRand returns it without
            // rebuilding. The new seed is its next draw, and dropping the instance forces a
            // rebuild from that seed.
            baseRandSeed = BaseRand.Next(1, 100000000);
            baseRand = null;
        }
        if (blueprintRandSeed == 0)
        {
            blueprintRandSeed = BlueprintRand.Next(1, 100000000);
            blueprintRand = null;
        }
        if (scavengersWitRandSeed == 0)
        {
            scavengersWitRandSeed = ScavengersWitRand.Next(1, 100000000);
            scavengersWitRand = null;
        }

        // stationList must be non-null here. Each station stores its own generator state the same
        // way.
        for (int i = 0; i < stationList.Count; i++)
        {
            stationList[i].SaveRandomGenerationState();
        }
    }
    #endregion

    /// <summary>
    /// All three seeds come from Unity's global generator, so every new game gets different
    /// sequences. currentSectorIndex is set to 0 while sectors is still empty, and GetCurrentSector
    /// returns null until a sector is added. Lists such as shipLoadouts, weaponPresets,
    /// questTrigger and factionsData start null and are created by the methods that first add to
    /// them.
    /// </summary>
    public GameDataInfo()
    {
        baseRandSeed = UnityEngine.Random.Range(1, 100000000);
        blueprintRandSeed = UnityEngine.Random.Range(1, 100000000);
        scavengersWitRandSeed = UnityEngine.Random.Range(1, 100000000);
        spaceShipData = new SpaceShipData();
        spaceShipData.isPlayerCharacter = true;
        character = new PlayerCharacter("Player");
        NPCs = new List<BaseCharacter>();
        weaponList = new List<TWeapon>();
        towedObjects = new List<TowedObject>();

        currentSectorIndex = 0;
        sectors = new List<TSector>();
        stationList = new List<Station>();

        quadrants = new List<Quadrant>();
        galaxy = new Galaxy();
    }
    #region Clearing
    /// <summary>
    /// For each sector that has AI characters, clears them unless the player has an active
    /// Clear_Eliminate quest in that sector. The sector's position in the list is passed as its
    /// index, and the query returns -1 when no such quest exists.
    /// </summary>
    public void FlushDeadAIChars()
    {
        for (int i = 0; i < sectors.Count; i++)
        {
            if (sectors[i].aiChars != null && sectors[i].aiChars.Count > 0)
            {
                if (PChar.Char.GetActiveQuestWithObjective(-1, QuestObjectiveType.Clear_Eliminate, i) == -1)
                {
                    sectors[i].aiChars.Clear();
                }
            }
        }
    }

    /// <summary>
    /// Returns the first sector, in list order, whose NPCs list contains the given index, or null
    /// if none does or every NPCs list is null.
    /// </summary>
    public TSector FindSectorWithNPC(int aiCharacterIndex)
    {
        for (int i = 0; i < sectors.Count; i++)
        {
            if (sectors[i].NPCs != null && sectors[i].NPCs.Contains(aiCharacterIndex))
            {
                return sectors[i];
            }
        }
        return null;
    }

    #endregion

    /// <summary>
    /// A value of 0 means no package ID has been issued yet.
    /// </summary>
    private int packageID;
    /// <summary>
    /// The first call returns 100 and later calls return 101, 102 and so on. A counter that reads 0
    /// starts again at 100.
    /// </summary>
    public int NextPackageID()
    {
        if (packageID == 0)
        {
            packageID = 100;
        }
        else
        {
            packageID++;
        }

        return packageID;
    }

    #region Updates Async
    /// <summary>
    /// Runs until GameData.stopThreads is signaled. Each pass holds GameData.threadSaveLock while
    /// it updates stations, attack launches and battles, and it waits with the lock released. Waits
    /// are 5 seconds, or 100 ms while the start boost is counting down.
    /// </summary>
    public void UpdatesAsync()
    {
        // A private, unseeded generator. System.Random is not thread-safe and the shared
        // generators are not touched here, so these outcomes are not reproduced from the saved
        // seeds.
        System.Random rn = new System.Random();
        // Set 4 seconds back so the first attack check runs after about 1 second of play instead
        // of 5.
        float prevTime = GameData.timePlayed - 4f;
        // Set to 30 whenever a station is seen with no update time. While it is positive, every
        // station gains resources on every pass, skipping the 60-second rule, and passes are 100
        // ms apart. It counts down once per pass.
        int startBoostTimer = 0;

        List<TSector> possibleSectors = new List<TSector>();
        List<TSector> possibleHighLevelSectors = new List<TSector>();

        // The per-faction resource caps are read once, before the loop. The faction count and caps
        // are assumed not to change while the thread runs.
        int[] maxResourceByFaction = new int[FactionDB.count];
        for (int f = 0; f < maxResourceByFaction.Length; f++)
        {
            maxResourceByFaction[f] = FactionDB.GetFaction(f).maxResourceByStation;
        }

        while (true)
        {
            lock (GameData.threadSaveLock)
            {
                Station s;
                TSector currSec;
                for (int i = 0; i < stationList.Count; i++)
                {
                    if (!stationList[i].destroyed)
                    {
                        s = stationList[i];
                        // A station's sectorIndex must be a valid index into sectors.
                        currSec = sectors[s.sectorIndex];

                        // A zero time marks a station never updated. It is stamped with the
                        // current play time and starts the fast boost passes.
                        if (s.timeCountOnLastUpdate == 0)
                        {
                            s.timeCountOnLastUpdate = GameData.timePlayed;
                            startBoostTimer = 30;
                        }

                        if (startBoostTimer > 0 || GameData.timePlayed - s.timeCountOnLastUpdate >= 60)
                        {
                            // Next excludes its upper bound, so the 1 + cap bound gives a gain
                            // from 0 to the cap inclusive. With a cap of 20 the gain is 0..20.
                            // Power is then capped at 2500.
                            factionsData[s.factionIndex].attackPower += rn.Next(0, 1 + maxResourceByFaction[s.factionIndex]);
                            if (factionsData[s.factionIndex].attackPower > 2500)
                            {
                                factionsData[s.factionIndex].attackPower = 2500;
                            }
                            // The high-level pool gets its own independent roll with the same
                            // range, and the same 2500 cap.
                            factionsData[s.factionIndex].attackPowerHighLevel += rn.Next(0, 1 + maxResourceByFaction[s.factionIndex]);
                            if (factionsData[s.factionIndex].attackPowerHighLevel > 2500)
                            {
                                factionsData[s.factionIndex].attackPowerHighLevel = 2500;
                            }


                            // Faction 0 still gains power above, but never adds attack pressure
                            // from this loop.
                            if (s.factionIndex > 0)//Not Federation
                            {
                                possibleSectors.Clear();
                                possibleHighLevelSectors.Clear();
                                for (int j = 0; j < sectors.Count; j++)
                                {
                                    // Nearby targets lie within 10 units by realPosV2, not
                                    // counting the station's own sector. A target needs level 10
                                    // or more, at most 5 above the station's level, a relation of
                                    // -1000 or less, and no attack already running from this
                                    // faction. A level 20 station can target levels 10 to 25.
                                    if (currSec != sectors[j] && Vector2.Distance(currSec.realPosV2, sectors[j].realPosV2) <= 10f)
                                    {
                                        if (sectors[j].level >= 10 && s.level + 5 >= sectors[j].level && FactionDB.GetRel(s.factionIndex, sectors[j].factionControl) <= -1000 && !sectors[j].IsBeingAttackedBy(s.factionIndex))
                                        {
                                            possibleSectors.Add(sectors[j]);
                                        }
                                    }
                                }
                                // A single random candidate receives 10 pressure on each update,
                                // not every candidate.
                                if (possibleSectors.Count > 0)
                                {
                                    int p = rn.Next(0, possibleSectors.Count);
                                    AddPressureToAttackSector(s.factionIndex, possibleSectors[p], 10);
                                }

                                for (int j = 0; j < sectors.Count; j++)
                                {
                                    // The high-level pass reaches 30 units. It needs sector level
                                    // 50 or more, no higher than the station's own level, with the
                                    // same relation and no-current-attack rules.
                                    if (currSec != sectors[j] && Vector2.Distance(currSec.realPosV2, sectors[j].realPosV2) <= 30f)
                                    {
                                        if (sectors[j].level >= 50 && s.level >= sectors[j].level && FactionDB.GetRel(s.factionIndex, sectors[j].factionControl) <= -1000 && !sectors[j].IsBeingAttackedBy(s.factionIndex))
                                        {
                                            possibleHighLevelSectors.Add(sectors[j]);
                                        }
                                    }
                                }
                                if (possibleHighLevelSectors.Count > 0)
                                {
                                    int p = rn.Next(0, possibleHighLevelSectors.Count);
                                    AddPressureToAttackSector(s.factionIndex, possibleHighLevelSectors[p], 10);
                                }

                            }
                            // Resets the station's clock, so its next regular gain comes 60
                            // seconds of play later.
                            s.timeCountOnLastUpdate = GameData.timePlayed;
                        }
                    }
                }

                // Runs once every 5 seconds of play, and only if there is at least one station,
                // counted through GameData.data.
                if (GameData.timePlayed - prevTime >= 5f && GameData.data.stationList.Count > 0)
                {
                    int sectorLevel = 0;
                    for (int i = 0; i < factionsData.Count; i++)
                    {
                        if (factionsData[i].attackPressure != null)
                        {
                            for (int j = 0; j < factionsData[i].attackPressure.Count; j++)
                            {
                                // Pressure over 100 launches an attack if the faction can pay 500
                                // + 10 × sector level. A level 30 sector costs 800 from
                                // attackPower. A level 60 sector costs 1100 from
                                // attackPowerHighLevel.
                                if (factionsData[i].attackPressure[j].intensity > 100)
                                {
                                    sectorLevel = factionsData[i].attackPressure[j].sector.level;
                                    int power = 500 + sectorLevel * 10;
                                    // && binds tighter than ||, so this reads as (low level and
                                    // enough normal power) or (level 50+ and enough high-level
                                    // power).
                                    if (sectorLevel < 50 && factionsData[i].attackPower >= power || sectorLevel >= 50 && factionsData[i].attackPowerHighLevel >= power)
                                    {
                                        factionsData[i].attackPressure[j].sector.AddAttack(i, sectorLevel, power);
                                        // Setting the pressure to -150 means it must climb 250
                                        // points back past 100 before this entry can fire again.
                                        factionsData[i].attackPressure[j].intensity = -150;
                                        if (sectorLevel < 50)
                                        {
                                            factionsData[i].attackPower -= power;
                                        }
                                        else
                                        {
                                            factionsData[i].attackPowerHighLevel -= power;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // prevTime only moves when the block actually runs, so the 5-second spacing is
                    // measured from the last check.
                    prevTime = GameData.timePlayed;
                }

                //Check battles
                bool modifiedOne = false;
                for (int i = 0; i < GameData.data.sectors.Count; i++)
                {
                    currSec = GameData.data.sectors[i];

                    // The sector the player is in is skipped, so its battles are not advanced by
                    // this thread.
                    if (currSec.attackers != null && currSec != GameData.data.GetCurrentSector())
                    {
                        for (int j = 0; j < currSec.attackers.Count; j++)
                        {
                            // UpdateBattle returning true ends that attacker's battle, and it is
                            // removed from the sector.
                            if (currSec.attackers[j].UpdateBattle())
                            {
                                // j steps back so the next attacker is not skipped.
                                currSec.attackers.RemoveAt(j);
                                j--;
                                modifiedOne = true;
                            }
                        }
                    }
                }

                if (modifiedOne)
                {
                    // Set once per pass when any battle ended, so the galaxy map redraws its
                    // tiles.
                    GalaxyMap.refreshMapTiles = true;
                }
            }
            // The wait happens after the lock is released, so other code can take it meanwhile.
            // WaitOne returns true only when stopThreads is signaled, which ends the loop. A
            // timeout returns false and the loop continues.
            if (startBoostTimer > 0)
            {
                if (GameData.stopThreads.WaitOne(100)) return;
                startBoostTimer--;
            }
            else
            {
                if (GameData.stopThreads.WaitOne(5000)) return;
            }

        }
    }

    #endregion
    #region Sector Stuff
    /// <summary>
    /// Requires a current sector and compares posV2 distances. The index defaults to 0 and changes
    /// only when another sector is closer than 9999, so with no other sector it stays 0.
    /// </summary>
    public void FindNearestSector()
    {
        TSector curr = GetCurrentSector();
        int nSIndex = 0;
        float nsDist = 9999;
        float dist = 0;
        for (int j = 0; j < sectors.Count; j++)
        {
            dist = Vector2.Distance(sectors[j].posV2, curr.posV2);
            if (sectors[j] != curr && dist < nsDist)
            {
                nsDist = dist;
                nSIndex = j;
            }
        }
        nearestSectorIndex = nSIndex;
    }
    #endregion
    #region Faction Data

    /// <summary>
    /// For each faction, strength falls from 1 at its main quadrant to 0.02 at the population
    /// reach. Mathf.Lerp clamps its factor, so strength stays 0.02 past the reach up to 1.75 ×
    /// reach, and beyond that it is 0. With a reach of 8: d = 4 gives 0.51, d = 10 gives 0.02, and
    /// d = 15 gives 0.
    /// </summary>
    public float[] GetFactionStrengthByQuadrant(Vector2 coords)
    {
        float[] s = new float[FactionDB.count];
        // Ensures factionsData has one entry per faction before they are indexed below.
        UpdateFactionData();
        int popReach = galaxy.GetPopulationReach(fixedSize);
        float d = 0;

        for (int i = 0; i < FactionDB.count; i++)
        {
            d = Vector2.Distance(coords, factionsData[i].mainQuadrant.AsVector2);
            s[i] = Mathf.Lerp(1, 0.02f, (d / popReach));
            if (d > popReach * 1.75f)
            {
                s[i] = 0;
            }

        }
        return s;
    }
    #endregion

    #region Crew Functions
    /// <summary>
    /// Sorts crew by ascending id in place by swapping pairs, taking quadratic time. The order
    /// among equal ids is not kept. crew must be non-null.
    /// </summary>
    public void SortCrew()
    {
        CrewMember cm = null;
        for (int i = 0; i < crew.Count - 1; i++)
        {
            for (int j = i + 1; j < crew.Count; j++)
            {
                if (crew[i].id > crew[j].id)
                {
                    cm = crew[i];
                    crew[i] = crew[j];
                    crew[j] = cm;
                }
            }
        }
    }

    #endregion

    #region Update Allied Sectors
    /// <summary>
    /// Marks every sector held by a faction with reputation 9000 or more as discovered and spotted.
    /// It only ever sets these flags, never clears them.
    /// </summary>
    public void UpdateAlliedSectors()
    {
        for (int i = 0; i < sectors.Count; i++)
        {
            if (PChar.GetRep(sectors[i].factionControl) >= 9000)
            {
                sectors[i].discovered = true;
                sectors[i].spotted = true;
            }
        }
    }
    #endregion
    #region Galaxy Config and Faction data functions
    /// <summary>
    /// Makes sure the faction list, the galaxy and a nonzero galaxy size exist, with size 0
    /// becoming 10. It then appends entries until there is one per faction in FactionDB. Existing
    /// entries are left untouched, so loaded data keeps its main quadrants, and only factions
    /// beyond the stored count get new ones.
    /// </summary>
    public void UpdateFactionData()
    {
        if (factionsData == null)
        {
            factionsData = new List<FactionData>();
        }
        if (galaxy == null)
        {
            galaxy = new Galaxy();
        }
        if (galaxy.size == 0)
        {
            galaxy.size = 10;
        }

        FactionData fData = null;
        Vector2 mf;
        for (int i = 0; i < FactionDB.count; i++)
        {
            // Entries are only appended at the end, so entry i always belongs to faction i.
            if (i == factionsData.Count)
            {
                FactionInfo fi = FactionDB.GetFaction(i);
                fData = new FactionData();
                // Placed while the list still lacks this entry, so the duplicate check inside only
                // compares against factions already placed.
                mf = SetMainQuadrantForFaction(i);
                // The cast to int drops any fractional part of the chosen position.
                fData.mainQuadrant.x = (int)mf.x;
                fData.mainQuadrant.y = (int)mf.y;
                factionsData.Add(fData);
            }
        }
    }

    /// <summary>
    /// factionIndex must be a valid index into factionsData. A null list only logs a message and
    /// returns.
    /// </summary>
    public void AddPressureToAttackSector(int factionIndex, TSector sector, int intens)
    {
        if (factionsData == null)
        {
            Debug.Log("Can't update Attack Pressure because FactionsData is not set");
            return;
        }
        factionsData[factionIndex].AddAttackPressure(sector, intens, factionIndex);
    }

    /// <summary>
    /// Calling UpdateFactionData here means the first query can create faction entries and randomly
    /// place their main quadrants.
    /// </summary>
    public Vector2 GetMainFactionQuadrant(int factionIndex)
    {
        UpdateFactionData();
        return factionsData[factionIndex].mainQuadrant.AsVector2;
    }

    /// <summary>
    /// Returns false when the faction has no main sector yet.
    /// </summary>
    public bool IsThisTheMainSector(int factionIndex, int x, int y)
    {
        UpdateFactionData();
        if (factionsData[factionIndex].mainSector == null)
        {
            return false;
        }
        return (factionsData[factionIndex].mainSector.x == x && factionsData[factionIndex].mainSector.y == y);
    }

    /// <summary>
    /// The first call sets the main sector. Later calls only log an error and keep the existing
    /// one.
    /// </summary>
    public void SetMainSectorForFaction(int factionIndex, int x, int y)
    {
        UpdateFactionData();
        if (factionsData[factionIndex].mainSector == null)
        {
            factionsData[factionIndex].mainSector = new Coordenates(0, 0);
            factionsData[factionIndex].mainSector.x = x;
            factionsData[factionIndex].mainSector.y = y;
        }
        else
        {
            Debug.Log("ERROR: Faction " + factionIndex + " already has main Sector");
        }
    }

    /// <summary>
    /// Faction 0 gets the galaxy's population center. Other factions get a random quadrant within
    /// ±(reach / 2, capped at 5) of that center. With a reach of 14 the offset is 7, capped to 5,
    /// giving -5..5 on each axis, since an int Range excludes its maximum and that is why 1 is
    /// added. A galaxy size below 2 returns (0,0) after logging.
    /// </summary>
    private Vector2 SetMainQuadrantForFaction(int factionIndex)
    {
        if (galaxy.size < 2)
        {
            Debug.Log("ERROR: Galaxy too small (< 2)");
            return Vector2.zero;
        }

        if (factionIndex == 0)//Federation
        {
            return new Vector2(galaxy.popCenterX, galaxy.popCenterY);
        }

        int fromFedMainSec = galaxy.GetPopulationReach(fixedSize) / 2;
        if (fromFedMainSec > 5)
        {
            fromFedMainSec = 5;
        }
        Vector2 r = new Vector2(UnityEngine.Random.Range(-fromFedMainSec, fromFedMainSec + 1) + galaxy.popCenterX, UnityEngine.Random.Range(-fromFedMainSec, fromFedMainSec + 1) + galaxy.popCenterY);
        // Redraws until the quadrant lies inside the galaxy shape and is not another faction's
        // main quadrant. When fixedSize is false the shape test never returns 0, so only the
        // duplicate check can force a redraw.
        while (IsQuadrantInsideGalaxyShape((int)r.x, (int)r.y) == 0f || IsQuadrantTheMainOfAFaction(r))
        {
            r.x = UnityEngine.Random.Range(-fromFedMainSec, fromFedMainSec + 1) + galaxy.popCenterX;
            r.y = UnityEngine.Random.Range(-fromFedMainSec, fromFedMainSec + 1) + galaxy.popCenterY;
        }

        return r;
    }

    /// <summary>
    /// Compares the full position with each stored main quadrant. A null list counts as no match.
    /// </summary>
    bool IsQuadrantTheMainOfAFaction(Vector2 quad)
    {
        if (factionsData == null)
        {
            return false;
        }
        for (int i = 0; i < factionsData.Count; i++)
        {
            if (factionsData[i].mainQuadrant.AsVector2 == quad)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Without a fixed size this returns a new random value in 0.4..1 on every call. With a fixed
    /// size it measures distance from (0,0): inside a quarter of the size the value is 1, and
    /// further out it falls from 1 toward 0.1. For size 10, (1,1) gives 1 and (3,4) at d = 5 gives
    /// 0.55. Outside a Circular galaxy, as at (8,8) with d ≈ 11.3, the result is 0, and any other
    /// shape always gives 0.
    /// </summary>
    public float IsQuadrantInsideGalaxyShape(int quadX, int quadY)
    {
        if (!fixedSize)
        {
            return UnityEngine.Random.Range(0.4f, 1f);
        }

        int size = galaxy.size;
        float d = Vector2.Distance(new Vector2(quadX, quadY), Vector2.zero);
        float r;

        if (d / size < 0.25f)
        {
            r = 1f;//Core Full
        }
        else
        {
            r = Mathf.Lerp(1f, 0.1f, d / size);
        }

        if (galaxy.shape == GalaxyShape.Circular)
        {
            if (d > size)
            {
                return 0f;
            }

            return r;
        }

        return 0f;
    }

    #endregion
    #region Shiploadouts
    /// <summary>
    /// The new id is the last loadout's id plus 1, or 0 for an empty list. Deleting the last
    /// loadout therefore lets its id be issued again. A null item creates an empty loadout.
    /// </summary>
    public int NewShipLoadout(CargoItem ci)
    {
        if (shipLoadouts == null)
        {
            shipLoadouts = new List<ShipLoadout>();
        }

        int newID = 0;
        if (shipLoadouts.Count > 0)
        {
            newID = shipLoadouts[shipLoadouts.Count - 1].id + 1;
        }

        ShipLoadout sl;
        if (ci != null)
        {
            sl = new ShipLoadout(ci, newID);
        }
        else
        {
            sl = new ShipLoadout(newID);
        }
        shipLoadouts.Add(sl);

        return newID;
    }

    /// <summary>
    /// Refreshes the matching loadout with UpdateShipInfo before returning its data. Returns null
    /// when there is no list or no match.
    /// </summary>
    public SpaceShipData GetShipLoadout(int loadoutID)
    {
        if (shipLoadouts == null)
        {
            return null;
        }

        for (int i = 0; i < shipLoadouts.Count; i++)
        {
            if (shipLoadouts[i].id == loadoutID)
            {
                shipLoadouts[i].UpdateShipInfo();
                return shipLoadouts[i].data;
            }
        }

        return null;
    }

    /// <summary>
    /// Replaces the data reference of the first loadout with that id. Returns false if there is no
    /// such loadout.
    /// </summary>
    public bool SetShipLoadout(SpaceShipData shipData, int loadoutID)
    {
        if (shipLoadouts == null)
        {
            return false;
        }

        for (int i = 0; i < shipLoadouts.Count; i++)
        {
            if (shipLoadouts[i].id == loadoutID)
            {
                shipLoadouts[i].data = shipData;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Does not stop at the first match, so every loadout with that id is refreshed.
    /// </summary>
    public void UpdateShipLoadout(int loadoutID)
    {
        if (shipLoadouts == null)
        {
            return;
        }

        for (int i = 0; i < shipLoadouts.Count; i++)
        {
            if (shipLoadouts[i].id == loadoutID)
            {
                shipLoadouts[i].UpdateShipInfo();
            }
        }
    }

    /// <summary>
    /// Removes only the first loadout with the id and reports whether one was found.
    /// </summary>
    public bool DeleteShipLoadout(int loadoutID)
    {
        if (shipLoadouts == null)
        {
            return false;
        }

        for (int i = 0; i < shipLoadouts.Count; i++)
        {
            if (shipLoadouts[i].id == loadoutID)
            {
                shipLoadouts.RemoveAt(i);
                return true;
            }
        }
        return false;
    }

    #endregion

    #region Towed Objects
    /// <summary>
    /// Adds the object with no duplicate check. ExistTempTowedObject lets callers test first, by
    /// matching the drifting object.
    /// </summary>
    public void AddTempTowedObject(TowedObject towObj)
    {
        if (tmpTowedObjects == null)
        {
            tmpTowedObjects = new List<TowedObject>();
        }

        tmpTowedObjects.Add(towObj);
    }

    /// <summary>
    /// Matches by the drifting object reference, not by the towed object itself.
    /// </summary>
    public bool ExistTempTowedObject(DriftingObject driftingObject)
    {
        if (tmpTowedObjects == null)
        {
            return false;
        }
        for (int i = 0; i < tmpTowedObjects.Count; i++)
        {
            if (tmpTowedObjects[i].driftingObject == driftingObject)
            {
                return true;
            }
        }
        return false;
    }

    public void RemoveTempTowedObject(TowedObject towObj)
    {
        if (tmpTowedObjects == null)
        {
            return;
        }

        tmpTowedObjects.Remove(towObj);
    }

    /// <summary>
    /// Greedy in list order. An object that does not fit is skipped, and later, smaller ones can
    /// still be taken. With capacity 10 and sizes 6, 5 and 3, the objects of size 6 and 3 are
    /// committed. Each committed object's drifting object is removed from the scene. The staging
    /// list itself is not cleared here.
    /// </summary>
    public void CommitTowedObjects(float towageCapacity)
    {
        if (tmpTowedObjects == null)
        {
            return;
        }

        if (towedObjects == null)
        {
            towedObjects = new List<TowedObject>();
        }

        float space = towageCapacity;
        for (int i = 0; i < tmpTowedObjects.Count; i++)
        {
            if (space >= tmpTowedObjects[i].spaceOccupied)
            {
                towedObjects.Add(tmpTowedObjects[i]);
                GameManager.instance.RemoveDriftingObject(tmpTowedObjects[i].driftingObject);
                space -= tmpTowedObjects[i].spaceOccupied;
            }
        }
    }

    #endregion

    #region Big Stocks
    /// <summary>
    /// Moves every item whose stockStationID is not -1 from listFrom to listTo as a clone, keeping
    /// their order. Removing at i leaves i pointing at the next item. The safe counter counts every
    /// step, moves and skips alike, so lists longer than 3000 items are only partly processed and
    /// an error message is shown.
    /// </summary>
    public void TransferStationAndBankItems(List<CargoItem> listFrom, List<CargoItem> listTo)
    {
        // With the same list on both sides, each moved item would be added back to the end and the
        // loop would run until the 3000-step limit.
        if (listFrom == listTo)
        {
            Debug.Log("ERROR: ListFrom == ListTo.");
            return;
        }

        int i = 0;
        int safe = 0;
        while (i < listFrom.Count && safe < 3000)
        {
            if (listFrom[i].stockStationID != -1)
            {
                listTo.Add(listFrom[i].Clone());
                listFrom.RemoveAt(i);
            }
            else
            {
                i++;
            }
            safe++;
        }
        if (safe >= 3000)
        {
            Debug.Log("ERROR, over 3000 passes");
            SideInfo.AddMsg(ColorSys.infoNeg + "ERROR: To many unique items in the bank or station (3000+).</color>");
        }
    }
    #endregion

    #region Sector Make, Query, and DataBase functions

    /// <summary>
    /// Returns 0.5 only for asteroid hits in an AsteroidRush sector and bumpDamage otherwise. It
    /// needs a current sector when againstAsteroid is true.
    /// </summary>
    public float GetCollisionDamage(bool againstAsteroid)
    {
        if (againstAsteroid && GetCurrentSector().type == SectorType.AsteroidRush)
        {
            return 0.5f;
        }

        return bumpDamage;
    }

    /// <summary>
    /// The trigger's due time is the current play time plus the delay. A delay of 30 at play time
    /// 100 gives 130. The list is created on first use.
    /// </summary>
    public void AddQuestTrigger(int refCode, int delay)
    {
        if (questTrigger == null)
        {
            questTrigger = new List<QuestTriggerData>();
        }
        questTrigger.Add(new QuestTriggerData(refCode, delay + GameData.timePlayed));
    }

    /// <summary>
    /// Each trigger whose check returns true is removed. Stepping i back keeps the next trigger
    /// from being skipped.
    /// </summary>
    public void VerifyQuestTriggers()
    {
        if (questTrigger != null)
        {
            for (int i = 0; i < questTrigger.Count; i++)
            {
                if (questTrigger[i].VerifyQuestTrigger())
                {
                    questTrigger.RemoveAt(i);
                    i--;
                }
            }
        }
    }

    /// <summary>
    /// Returns the new weapon's position, which becomes its weaponIndex.
    /// </summary>
    public int AddWeaponData(TWeapon weapon)
    {
        weaponList.Add(weapon);
        return weaponList.Count - 1;
    }

    public int GetWeaponPresetsCount()
    {
        if (weaponPresets != null)
        {
            return weaponPresets.Count;
        }
        return 0;
    }

    public WeaponPreset GetWeaponPreset(int index)
    {
        if (weaponPresets != null && index >= 0 && index < weaponPresets.Count)
        {
            return weaponPresets[index];
        }
        return null;
    }

    /// <summary>
    /// IndexOf returns the first equal element, so adding an instance that is already present
    /// returns its earlier index.
    /// </summary>
    public int AddWeaponPreset(WeaponPreset newWeaponPreset)
    {
        if (weaponPresets == null)
        {
            weaponPresets = new List<WeaponPreset>();
        }

        weaponPresets.Add(newWeaponPreset);

        return weaponPresets.IndexOf(newWeaponPreset);
    }

    /// <summary>
    /// Removing a preset shifts every later preset's index down by one.
    /// </summary>
    public bool RemoveWeaponPreset(int index)
    {
        if (weaponPresets == null || index < 0 || index >= weaponPresets.Count)
        {
            return false;
        }

        weaponPresets.RemoveAt(index);
        return true;
    }

    public WeaponPreset FindWeaponPreset(List<SelectedItems> baseComps, List<SelectedItems> baseMods)
    {
        int i = FindWeaponPresetIndex(baseComps, baseMods);
        if (i == -1)
        {
            return null;
        }
        else
        {
            return GetWeaponPreset(i);
        }
    }

    /// <summary>
    /// A preset matches only with the same number of components and modifiers, and with equal id
    /// and qnt at each position, so order matters: [A,B] does not match [B,A]. Returns the first
    /// match or -1. baseComps and baseMods must be non-null whenever presets exist.
    /// </summary>
    public int FindWeaponPresetIndex(List<SelectedItems> baseComps, List<SelectedItems> baseMods)
    {
        if (weaponPresets == null || weaponPresets.Count == 0)
        {
            return -1;
        }

        bool allItemsAreEqual;
        for (int i = 0; i < weaponPresets.Count; i++)
        {
            allItemsAreEqual = true;
            if (weaponPresets[i].components.Count == baseComps.Count && weaponPresets[i].modifiers.Count == baseMods.Count)
            {
                for (int j = 0; j < weaponPresets[i].components.Count; j++)
                {
                    if (weaponPresets[i].components[j].id != baseComps[j].id || weaponPresets[i].components[j].qnt != baseComps[j].qnt)
                    {
                        allItemsAreEqual = false;
                    }
                }
                for (int j = 0; j < weaponPresets[i].modifiers.Count; j++)
                {
                    if (weaponPresets[i].modifiers[j].id != baseMods[j].id || weaponPresets[i].modifiers[j].qnt != baseMods[j].qnt)
                    {
                        allItemsAreEqual = false;
                    }
                }
            }
            else
            {
                allItemsAreEqual = false;
            }

            if (allItemsAreEqual)
            {
                return i;
            }
        }

        return -1;
    }

    #endregion

    #region Player Deeds
    /// <summary>
    /// Every deed method creates the PlayerDeeds store on first use, so callers never see it null.
    /// </summary>
    public void AddDeed(string deedName)
    {
        if (deeds == null)
        {
            deeds = new PlayerDeeds();
        }
        deeds.Add(deedName);
    }

    /// <summary>
    /// Calls Add once per repetition, so a count of zero or less adds nothing.
    /// </summary>
    public void AddDeed(string deedName, int times)
    {
        if (deeds == null)
        {
            deeds = new PlayerDeeds();
        }
        for (int i = 0; i < times; i++)
        {
            deeds.Add(deedName);
        }
    }

    public void SetDeed(string deedName, int value)
    {
        if (deeds == null)
        {
            deeds = new PlayerDeeds();
        }
        deeds.Set(deedName, value);
    }

    public void SubDeed(string deedName)
    {
        if (deeds == null)
        {
            deeds = new PlayerDeeds();
        }
        deeds.Sub(deedName);
    }

    public void RemoveDeed(string deedName)
    {
        if (deeds == null)
        {
            deeds = new PlayerDeeds();
        }
        deeds.Remove(deedName);
    }

    /// <summary>
    /// Unknown deeds count as 0.
    /// </summary>
    public int GetDeedCount(string deedName)
    {
        if (deeds == null)
        {
            deeds = new PlayerDeeds();
        }
        TDeed td = deeds.Get(deedName);
        if (td == null)
        {
            return 0;
        }

        return td.count;
    }
    #endregion

    #region Weapon And Equipment Functions
    /// <summary>
    /// Builds a pool from the first 60 weapons, filtered by drop level, space, ignored type, power
    /// range and faction. A weapon with repReq faction 0 or below is open to all. A matching
    /// faction weapon is added factionExtraChance more times, so with 2 it appears three times and
    /// triples its odds. If fewer than 10 entries, counting duplicates, are collected, the ranges
    /// widen and the pass repeats, up to 20 times. A pass that still has under 10 entries is
    /// cleared, so the result is either a pick from 10 or more entries or weaponList[0].
    /// </summary>
    public TWeapon GetRandomWeapon(float maxSpace, int minPower, int maxPower, WeaponType ignoreType, DropLevel maxDropLevel, int faction, int factionExtraChance, System.Random rand)
    {
        // Equal bounds are opened to a two-level range ending at maxPower.
        if (minPower == maxPower)//fixed special weapon
        {
            minPower = maxPower - 1;
        }

        if (maxSpace < 1)
        {
            maxSpace = 1f;
        }
        int safeSys = 0;
        List<TWeapon> lst = new List<TWeapon>();
        while (safeSys < 20 && lst.Count < 10)
        {
            TWeapon w;
            for (int i = 0; i < 60; i++)
            {
                w = weaponList[i];
                if (w.dropLevel <= maxDropLevel && w.space <= maxSpace && w.type != ignoreType)
                {
                    if (w.itemLevel >= minPower && w.itemLevel <= maxPower)
                    {
                        if (w.repReq.factionIndex <= 0 || w.repReq.factionIndex == faction)
                        {
                            lst.Add(w);
                            if (factionExtraChance > 0)
                            {
                                if (w.repReq.factionIndex > 0)
                                {
                                    for (int j = 0; j < factionExtraChance; j++)
                                    {
                                        lst.Add(w);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            if (lst.Count < 10)
            {
                minPower -= 2;
                // The upper bound grows faster for higher drop levels. With a drop level whose int
                // value is 2, it rises by 7 per pass while the lower bound drops by 2.
                maxPower += 1 + (int)maxDropLevel * 3;
                maxSpace += 1;
                lst.Clear();
            }
            safeSys++;
        }
        if (lst.Count == 0)
        {
            Debug.Log("ERROR finding weapon, power: " + minPower + " to " + maxPower + ", space: " + maxSpace + ". Returning Light Laser. Drop level " + maxDropLevel + ", faction: " + faction + ", extra chance: " + factionExtraChance + ", ignoreType: " + ignoreType);
            return weaponList[0];
        }
        else
        {
            return lst[rand.Next(0, lst.Count)];
        }
    }

    /// <summary>
    /// Looks for Repair weapons in the window from power - 5 to power + 10, widened by 5 at both
    /// ends on each failed pass, for up to 10 passes. It stops as soon as any match exists. For
    /// power 20 the windows are 15..30, then 10..35, and so on. Uses Unity's global generator for
    /// the pick.
    /// </summary>
    public TWeapon GetRandomRepairWeapon(int powerRange)
    {
        int minPower = powerRange - 5;
        int maxPower = powerRange + 10;

        int safeSys = 0;
        List<TWeapon> lst = new List<TWeapon>();
        while (safeSys < 10 && lst.Count < 1)
        {
            for (int i = 0; i < 60; i++)
            {
                if (weaponList[i].damageType == DamageType.Repair)
                {
                    if (weaponList[i].itemLevel >= minPower && weaponList[i].itemLevel <= maxPower)
                    {
                        lst.Add(weaponList[i]);
                    }
                }
            }
            if (lst.Count == 0)
            {
                minPower -= 5;
                maxPower += 5;
            }
            safeSys++;
        }

        if (lst.Count == 0)
        {
            return weaponList[21];
        }
        return lst[UnityEngine.Random.Range(0, lst.Count)];
    }

    /// <summary>
    /// Offers only weapons that can hit projectiles, fit the space and meet the faction rule. The
    /// level window is power ± 5, widened by 5 per failed pass for up to 10 passes. A space below
    /// 0.5 returns weaponList[5] without searching.
    /// </summary>
    public TWeapon GetRandomPDWeapon(float maxSpace, int powerRange, int faction)
    {
        if (maxSpace < 0.5f)
        {
            return weaponList[5];
        }
        int minPower = powerRange - 5;
        int maxPower = powerRange + 5;

        int safeSys = 0;
        List<TWeapon> lst = new List<TWeapon>();
        while (safeSys < 10 && lst.Count < 1)
        {
            TWeapon w;
            for (int i = 0; i < 60; i++)
            {
                w = weaponList[i];

                if (w.space <= maxSpace)
                {
                    if (w.canHitProjectiles)
                    {
                        if (w.itemLevel >= minPower && w.itemLevel <= maxPower)
                        {
                            if (w.repReq.factionIndex <= 0 || w.repReq.factionIndex == faction)
                            {
                                lst.Add(w);
                            }
                        }
                    }
                }
            }
            if (lst.Count == 0)
            {
                minPower -= 5;
                maxPower += 5;
            }
            safeSys++;
        }
        if (lst.Count == 0)
        {
            return weaponList[5];
        }
        return lst[UnityEngine.Random.Range(0, lst.Count)];
    }

    /// <summary>
    /// Inputs are normalized first: space at least 1, minP at least 0, maxP at least 2, and maxP
    /// above minP. A request of 10..5 becomes 10..11. A single pass follows, with no widening, and
    /// weaponList[0] is returned when nothing matches.
    /// </summary>
    public TWeapon GetRandomWeaponForAI(float maxSpace, int minP, int maxP, bool allowMining, bool allowIon, bool allowMine, bool allowRepair, bool allowAmmo, bool allowTorpedo, int faction)
    {
        if (maxSpace < 1)
        {
            maxSpace = 1f;
        }
        if (minP < 0)
        {
            minP = 0;
        }
        if (maxP < 2)
        {
            maxP = 2;
        }
        if (maxP < minP)
        {
            maxP = minP + 1;
        }
        List<TWeapon> lst = new List<TWeapon>();
        TWeapon w;
        bool allowW = true;
        for (int i = 0; i < 60; i++)
        {
            w = weaponList[i];
            if (w.space <= maxSpace)
            {
                if (w.itemLevel >= minP && w.itemLevel <= maxP)
                {
                    if (w.repReq.factionIndex <= 0 || w.repReq.factionIndex == faction)
                    {
                        // The category checks run in order and each overwrites allowW. The last
                        // matching category decides, so an ammo-using torpedo is governed by
                        // allowTorpedo alone.
                        allowW = true;
                        if (w.damageType == DamageType.ShieldsOnly)
                        {
                            allowW = allowIon;
                        }
                        if (w.damageType == DamageType.Repair)
                        {
                            allowW = allowRepair;
                        }
                        if (w.type == WeaponType.MiningLaser)
                        {
                            allowW = allowMining;
                        }
                        if (w.ammo.qnt > 0)
                        {
                            allowW = allowAmmo;
                        }
                        if (w.type == WeaponType.Mine)
                        {
                            allowW = allowMine;
                        }
                        if (w.type == WeaponType.Torpedo)
                        {
                            allowW = allowTorpedo;
                        }
                        if (allowW)
                        {
                            lst.Add(w);
                        }
                    }
                }
            }
        }

        if (lst.Count < 1)
        {
            return weaponList[0];
        }
        return lst[UnityEngine.Random.Range(0, lst.Count)];
    }

    /// <summary>
    /// A negative index adds nothing and returns false. A front-slot weapon goes to slot 1 instead
    /// when the front has no free space. Other slots are not checked for space here.
    /// </summary>
    public bool EquipWeapon(int weaponIndex, sbyte slotIndex, KeyCode key, int rarity)
    {
        if (weaponIndex < 0)//Removing weapon
        {
            return false;
        }
        if (slotIndex == 0)//if its a front slot weapon, try to remax the front slot space to know if need to put it in the wing instead
        {
            if (spaceShipData.GetFreeSpaceOnWeaponsOnSlot(slotIndex) <= 0)//OOPS. No space on front. Go for the wing
            {
                slotIndex = 1;
            }
        }

        EquipedWeapon d = new EquipedWeapon();
        d.weaponIndex = weaponIndex;
        d.slotIndex = slotIndex;
        d.key = key;
        d.rarity = rarity;
        spaceShipData.weapons.Add(d);
        return true;
    }

    /// <summary>
    /// Returns the weapon capacity minus the space of every equipped weapon. The result goes
    /// negative when the ship is overfilled. Each weaponIndex must be valid in weaponList.
    /// </summary>
    public float CheckWeaponSpace()
    {
        float space = spaceShipData.weaponSpace;
        foreach (EquipedWeapon d in spaceShipData.weapons)
        {
            space -= weaponList[d.weaponIndex].space;
        }

        return space;
    }

    public float CheckWeaponSpaceOcupied()
    {
        float space = 0;
        foreach (EquipedWeapon d in spaceShipData.weapons)
        {
            space += weaponList[d.weaponIndex].space;
        }

        return space;
    }

    /// <summary>
    /// Stacks onto an existing entry with the same id and rarity by raising its qnt, leaving that
    /// entry's key unchanged. Otherwise it adds a new entry with qnt 1.
    /// </summary>
    public bool InstallEquipment(Equipment equipment, int rarity, KeyCode key)
    {
        if (equipment == null)
        {
            return false;
        }
        InstalledEquipment newEquip = new InstalledEquipment();
        newEquip.equipmentID = equipment.id;
        newEquip.rarity = rarity;
        newEquip.buttonCode = key;
        newEquip.qnt = 1;
        int i = spaceShipData.FindInstalledEquipment(equipment.id, rarity);
        if (i >= 0)//got one
        {
            spaceShipData.equipments[i].qnt++;
        }
        else
        {
            spaceShipData.equipments.Add(newEquip);
        }
        return true;
    }

    /// <summary>
    /// Starts from the equipment capacity and subtracts every installed stack except ignoreIE,
    /// though drones in ignoreIE still count toward drone space. With a hangar, drones up to its
    /// capacity are given back. Example: capacity 20, other equipment 8, drones 6, hangar 10.
    /// Subtracting gives 6, the 6 of drones come back for 12, and a drone being installed also adds
    /// the 4 free hangar units, for 16.
    /// </summary>
    public float CheckEquipmentSpace(InstalledEquipment ignoreIE, ShipModelData modelData, bool installingDrone)
    {
        float space = spaceShipData.equipmentSpace;
        float droneSpace = 0f;
        float hangarSpace = modelData.hangarDroneSpace;

        foreach (InstalledEquipment d in spaceShipData.equipments)
        {
            Equipment e = EquipmentDB.GetEquipment(d.equipmentID);
            if (ignoreIE == null || d != ignoreIE)
            {
                space -= d.qnt * e.space;
            }
            if (e.IsDrone)
            {
                droneSpace += d.qnt * e.space;
            }
        }
        if (hangarSpace > 0)//Only if has hangar
        {
            float spaceLeftOnHangar = hangarSpace - droneSpace;
            if (spaceLeftOnHangar < 0)
            {
                spaceLeftOnHangar = 0;
            }
            float dronesOnHangarSpace = hangarSpace - spaceLeftOnHangar;
            space += dronesOnHangarSpace;//Drones stored inside this space doesn't count. So, we add their space back to the count.

            //Finaly check if we are installing a new drone, if so, we need to count its space too, as it is not installed yet, so it could overflow the hangar equip space.
            if (installingDrone)
            {
                space += spaceLeftOnHangar;
            }
        }


        return space;
    }
    #endregion



    /// <summary>
    /// Formats the sector name, its coordinates, a localized label and its quadrant coordinates.
    /// index must be valid.
    /// </summary>
    public string GetSectorString(int index)
    {
        return sectors[index].name + " (" + sectors[index].x + "," + sectors[index].y + ") - " + Lang.Get(5, 97) + " (" + sectors[index].bg.quadrant.x + ", " + sectors[index].bg.quadrant.y + ")";
    }
    public string GetCurrentSectorString()
    {
        return GetSectorString(currentSectorIndex);
    }

    /// <summary>
    /// Returns null only for an empty list. Otherwise currentSectorIndex is used as is.
    /// </summary>
    public TSector GetCurrentSector()
    {
        if (sectors.Count <= 0)
        {
            return null;
        }
        return sectors[currentSectorIndex];
    }

    /// <summary>
    /// Finds a sector by coordinates, and with duplicates the last match wins because the loop
    /// keeps overwriting. If there is none, it creates one. The level comes from the distance to
    /// the start sector, capped at 50, times a random 90%..150%, then truncated and clamped to
    /// 2..55. A distance of 20 gives Range(18, 31), so 18..30 except at the exact top. A distance
    /// of 50 gives 45..76, clamped to 55. The new sector's index is the last position.
    /// </summary>
    public int GetSectorIndex(int cX, int cY, int desiredFactionControl)
    {
        int secIndex = -1;
        foreach (TSector ts in sectors)
        {
            if (ts.x == cX && ts.y == cY)
            {
                secIndex = sectors.IndexOf(ts);
            }
        }
        if (secIndex < 0)//not found. Need to create one
        {
            int l = (int)Vector2.Distance(new Vector2(GameData.startSectorX, GameData.startSectorY), new Vector2(cX, cY));
            if (l > 50)
            {
                l = 50;
            }
            float sLowPer = 0.90f;
            float sHighPer = 1.50f;
            int desiredLevel = (int)UnityEngine.Random.Range(l * sLowPer, (l * sHighPer) + 1);
            desiredLevel = Mathf.Clamp(desiredLevel, 2, 55);
            TSector newSector = new TSector(2, cX, cY, desiredLevel, desiredFactionControl);
            sectors.Add(newSector);
            return sectors.IndexOf(newSector);
        }
        else
        {
            return secIndex;
        }
    }

    /// <summary>
    /// Looks up only, never creates. Returns the first sector at those coordinates, or null.
    /// </summary>
    public TSector GetExistingSector(int cX, int cY)
    {
        foreach (TSector ts in sectors)
        {
            if (ts.x == cX && ts.y == cY)
            {
                return ts;
            }
        }

        return null;
    }


    /// <summary>
    /// Requires a current sector. Code 1 returns the first sector, in list order, that is unowned,
    /// has population of 1 or less, size 3 or more, is undiscovered, Normal or ShipGraveyard, level
    /// 25..35 and 25..35 units away. Each of up to 50 passes lowers the near limit by 1, raises the
    /// far limit by 2 and widens the level range by 1 each way. Code 2 returns the nearest Normal
    /// or ShipGraveyard sector holding an AncientRuin. Anything else, or a failed search, falls
    /// back to the random search below.
    /// </summary>
    public TSector GetSectorForQuest(int refCode)
    {
        TSector cs = GetCurrentSector();
        if (refCode == 1)//This is for the survay. Must be a empty unpopulated sector. A not important one
        {
            float d;
            float farthestDistance = 25f;
            float maxFarthestDistance = 35;
            float minLevel = 25;
            float maxLevel = 35;
            for (int safe = 0; safe < 50; safe++)
            {
                for (int i = 0; i < sectors.Count; i++)
                {
                    if (sectors[i].factionControl == -1 && sectors[i].population <= 1 && sectors[i].size >= 3 && !sectors[i].discovered)
                    {
                        if (sectors[i].type == SectorType.Normal || sectors[i].type == SectorType.ShipGraveyard)//Want one with normal event
                        {
                            if (sectors[i].level >= minLevel && sectors[i].level <= maxLevel && sectors[i] != cs)
                            {
                                d = Vector2.Distance(cs.posV2, sectors[i].posV2);
                                if (d >= farthestDistance && d <= maxFarthestDistance)
                                {
                                    return sectors[i];
                                }
                            }
                        }
                    }
                }
                farthestDistance -= 1;
                maxFarthestDistance += 2;
                minLevel -= 1;
                maxLevel += 1;
            }
            Debug.LogError("Failed to get an unpopulated and uncontrolled sector.");
        }
        else if (refCode == 2)//Ancient Ruins
        {
            TSector candidate = null;
            float cDist = 9999;
            for (int i = 0; i < sectors.Count; i++)
            {
                if (sectors[i] != cs)
                {
                    if (sectors[i].type == SectorType.Normal || sectors[i].type == SectorType.ShipGraveyard)//Want one with normal event
                    {
                        if (sectors[i].generalPOI != null)
                        {
                            if (sectors[i].generalPOI.Find(poi => poi is AncientRuin) != null)
                            {
                                float d = Vector2.Distance(cs.posV2, sectors[i].posV2);
                                if (d < cDist)
                                {
                                    cDist = d;
                                    candidate = sectors[i];
                                }
                            }
                        }
                    }
                }
            }
            if (candidate != null)
            {
                return candidate;
            }
            Debug.LogError("Failed to get unpop and uncontrolled sector with an ancient ruin.");
        }


        // The fallback allows any faction and any sector type, at the current level ± 1 and about
        // 10 units away, with a fresh unseeded generator.
        return GetRandomSector(-1, 0, 10, false, cs, -1, new System.Random());
    }

    /// <summary>
    /// Requires currSector. Collects sectors matching faction (-1 for any), type (-1 for any) and a
    /// level window of current + levelPlus ± 1, where levelPlus of -1 means any level from 1 to
    /// 100. Distance is measured on (x,y) and must fall between distance - 0.5 and distance + 1.
    /// Passes repeat, widening the limits, until listSize candidates are found or 100 passes fail.
    /// A final short list is still used, because the list is only cleared at the start of a pass.
    /// </summary>
    public TSector GetRandomSector(int faction, int levelPlus, int distance, bool allowCurrentSector, TSector currSector, int sectorType, System.Random rand)
    {
        List<TSector> sec = new List<TSector>();

        int listSize = 10;
        Vector2 curr = new Vector2(currSector.x, currSector.y);
        int safeTap = 0;

        int minLevel = currSector.level + levelPlus - 1;
        int maxLevel = currSector.level + levelPlus + 1;
        if (levelPlus == -1)//endgame
        {
            minLevel = 1;
            maxLevel = 100;
        }

        float minDistance = distance - 0.5f;
        float maxDistance = distance + 1;
        bool onlyFromJumpGates = false;
        // distance -1 accepts only sectors linked to the current one by jump gate, and a single
        // match suffices.
        if (distance == -1)
        {
            onlyFromJumpGates = true;
            minDistance = 1;
            maxDistance = 100;
            listSize = 1;
        }

        bool pickClosest = false;
        // distance -2 takes the closest sector within 1..25 units instead of a random one.
        if (distance == -2)
        {
            pickClosest = true;
            minDistance = 1;
            maxDistance = 25;
            listSize = 1;
        }

        // These faction checks come after the distance cases, so they override them. Faction 5
        // with distance -2 still picks the closest, but searches up to 200 units.
        if (faction == 5)//Smugglers
        {
            listSize = 1;
            minDistance = 1;
            maxDistance = 200;
        }

        if (faction == 6)//CPM, anybody
        {
            listSize = 1;
        }
        while (sec.Count < listSize && safeTap < 100)
        {
            sec.Clear();
            //Search For Sector
            for (int i = 0; i < sectors.Count; i++)
            {
                bool isConnecOk = false;
                if (onlyFromJumpGates)
                {
                    isConnecOk = sectors[i].GetJumpGateConnection(currSector);
                }
                if (!onlyFromJumpGates || isConnecOk)
                {
                    if (sectorType == -1 || (int)sectors[i].type == sectorType)
                    {
                        if (sectors[i].factionControl == faction || faction == -1)
                        {
                            if (sectors[i] != currSector || allowCurrentSector)
                            {
                                if (sectors[i].level >= minLevel && sectors[i].level <= maxLevel)
                                {
                                    float d = Vector2.Distance(curr, new Vector2(sectors[i].x, sectors[i].y));
                                    if (d >= minDistance && d <= maxDistance)
                                    {
                                        sec.Add(sectors[i]);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //Restart Conditions
            if (sec.Count < listSize)
            {
                minDistance -= 0.4f;
                maxDistance += 1;
                // The level window only starts widening after more than 30 failed passes.
                if (safeTap > 30)
                {
                    minLevel -= 1;
                    maxLevel += 1;
                }
                safeTap++;

                // A failed jump-gate search gives up the gate rule and continues with an ordinary
                // 1..5 distance window.
                if (onlyFromJumpGates)
                {
                    onlyFromJumpGates = false;
                    minDistance = 1;
                    maxDistance = 5;
                }
            }
        }

        if (safeTap >= 100)
        {
            Debug.Log("ERROR Finding sector for quest. Faction: " + faction + ", distance: " + distance);
        }


        if (sec.Count == 0 && faction >= 0)//if at any time it found an empty list, use another approach to get any sector of that faction
        {
            Station s = StationSystem.GetRandomStation(faction, -1, 0, 200, 0, null, false, 1);
            if (s != null)
            {
                sec.Add(GameData.data.sectors[s.sectorIndex]);
            }
        }

        if (sec.Count > 0)
        {
            if (pickClosest)
            {
                // Ordering by squared posV2 distance gives the same order as true distance without
                // square roots.
                sec = sec.OrderBy(c => (currSector.posV2 - c.posV2).sqrMagnitude).ToList();
                return sec[0];
            }
            return sec[rand.Next(0, sec.Count)];
        }
        else
        {
            return null;
        }
    }
    #region Create Quadrant and Sectors Data Methods

    /// <summary>
    /// The sector count is sectorDensity / 10, clamped to 1..15, scaled by density and truncated,
    /// so 7 × 0.5 gives 3. Quadrant (2,1) instead loses one sector and is not scaled. A quadrant
    /// that is the main one of a faction numbered 1 or above gets 2..6 sectors. Its first sector
    /// becomes that faction's main sector, and with visibleMainSectors of 2, sectors one and two
    /// belong to the faction and later ones to faction 0. Other quadrants create sectors owned by
    /// -1.
    /// </summary>
    public void CreateFullQuadrant(int x, int y, float density)
    {
        Quadrant q = GetQuadrant(x, y);

        int maxSectors = q.sectorDensity / 10;
        maxSectors = Mathf.Clamp(maxSectors, 1, 15);
        if (x == 2 && y == 1)
        {
            maxSectors -= 1;//Cage
        }
        else
        {
            maxSectors = (int)(maxSectors * density);
        }

        //Facition Home Planet - hotspots
        int cFaction = -1;
        int cMainSec = 3;
        bool first = false;
        bool creatingFaction = false;
        for (int i = 1; i < FactionDB.count; i++)
        {
            // Each query may call UpdateFactionData, so faction entries exist before their
            // quadrants are compared.
            if (GetMainFactionQuadrant(i) == new Vector2(x, y))
            {
                maxSectors = UnityEngine.Random.Range(2, 7);
                first = true;
                creatingFaction = true;
                cFaction = i;
                cMainSec = FactionDB.GetFaction(i).visibleMainSectors;
            }
        }

        int index = -1;

        Coordenates coord = new Coordenates(0, 0);
        for (int z = 0; z < maxSectors; z++)
        {
            coord = q.GenerateSectorPosition();

            // Redraws until no existing sector lies in the 3×3 block around the position. The
            // coordinate is therefore free, and the lookup below always creates a new sector.
            while (!ValidateSectorPosition(coord))
            {
                coord = q.GenerateSectorPosition();
            }
            if (creatingFaction)
            {
                if (first)
                {
                    SetMainSectorForFaction(cFaction, coord.x, coord.y);
                    first = false;
                }
                if (cMainSec <= 0)
                {
                    cFaction = 0;
                }
                else
                {
                    cMainSec--;
                }
            }
            index = GetSectorIndex(coord.x, coord.y, cFaction);

            TSector currentSector = sectors[index];
            // Only sectors that allow jump gates get connections, built from the new sector's
            // index.
            if (currentSector.maxJumpGates > 0)
            {
                currentSector.CreateJumpGateConnections(index);
            }

        }
    }

    /// <summary>
    /// A sector at (4,4) rejects every position from (3,3) to (5,5).
    /// </summary>
    private bool ValidateSectorPosition(Coordenates crd)
    {
        for (int i = 0; i < sectors.Count; i++)
        {
            if (sectors[i].x >= crd.x - 1 && sectors[i].x <= crd.x + 1 && sectors[i].y >= crd.y - 1 && sectors[i].y <= crd.y + 1)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns the stored quadrant at (x,y), creating and storing one if none exists.
    /// </summary>
    public Quadrant GetQuadrant(int x, int y)
    {
        Quadrant q = GetExistingQuadrant(x, y);
        if (q == null)
        {
            q = new Quadrant(x, y);
            quadrants.Add(q);
        }
        return q;
    }

    /// <summary>
    /// ValidateDB runs first, so the lookup works even when quadrants is null.
    /// </summary>
    public Quadrant GetExistingQuadrant(int x, int y)
    {
        ValidateDB();
        for (int i = 0; i < quadrants.Count; i++)
        {
            if (quadrants[i].x == x && quadrants[i].y == y)
            {
                return quadrants[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Converts sector coordinates to their quadrant's coordinates, then gets or creates that
    /// quadrant.
    /// </summary>
    public Quadrant GetQuadrantBySectorCoords(int sectorX, int sectorY)
    {
        Coordenates coords = Quadrant.GetQuadrantCoordenates(sectorX, sectorY);
        return GetQuadrant(coords.x, coords.y);
    }

    #endregion

    #region ValidateDB
    /// <summary>
    /// Creates an empty quadrant list when none exists, so quadrant lookups never see null.
    /// </summary>
    public void ValidateDB()
    {
        if (quadrants == null)
        {
            quadrants = new List<Quadrant>();
        }
    }
    #endregion
}
