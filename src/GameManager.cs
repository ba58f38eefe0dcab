using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The scene's game manager (object tagged "GameManager", with GameData, LootSystem and the sound
/// AudioSources). It exists in the menu and in the game scene. In the game scene (gameSceneName)
/// it builds the current sector from GameData.data: stations, the player's ship, its escorts,
/// the sector's NPC ships, its Marauder hideouts' ships and drifting objects. It also owns the
/// effect, HP bar, label, floating text and projectile pools, the control key table, and the
/// timers for auto-save, level-up checks and hostile patrols.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager instance;

    static Predefinitions predef;
    /// <summary>
    /// The game's predefined data (Resources/Predefinitions), loaded on first use.
    /// </summary>
    public static Predefinitions predefinitions
    {
        get
        {
            if (predef == null)
            {
                predef = Resources.Load<Predefinitions>("Predefinitions");
            }
            return predef;
        }
        set { predef = value; }
    }

    public static DateTime lastBackupSaved = DateTime.MinValue;
    public static float timeBetweenAutoSave = 240f;
    static bool projectileLights = true;

    // ----- Control keys: the index is the N of "<key=N>" in the language files -----
    public const int KEY_ACCELERATE = 0;
    public const int KEY_BRAKE = 1;
    public const int KEY_STRAFE_LEFT = 2;
    public const int KEY_STRAFE_RIGHT = 3;
    public const int KEY_BOOST = 4;
    public const int KEY_ROLL_LEFT = 5;
    public const int KEY_ROLL_RIGHT = 6;
    public const int KEY_GALAXY_MAP = 7;
    public const int KEY_DOCK = 8;
    public const int KEY_LAUNCH = 9;
    public const int KEY_TARGET = 10;

    /// <summary>
    /// Keys of the actions above; dock and launch come from GameOptions.defaultKeys.
    /// </summary>
    public KeyCode[] controlKeys = new KeyCode[] {
        KeyCode.W, KeyCode.S, KeyCode.A, KeyCode.D, KeyCode.LeftShift, KeyCode.Q, KeyCode.E,
        KeyCode.M, KeyCode.None, KeyCode.None, KeyCode.T
    };

    // ----- Scene -----
    public string gameSceneName = "Scene_1";
    [NonSerialized]
    public bool inGame;
    public GameData gameData;

    // ----- Prefabs (filled by the scene; Resources fallbacks in Awake) -----
    public GameObject playerShipPrefab;
    public GameObject npcShipPrefab;
    public GameObject mercenaryShipPrefab;
    public GameObject asteroidPrefab;
    public GameObject debrisFieldPrefab;
    public GameObject jumpGatePrefab;
    public StationModelSet[] stationModel;
    /// <summary>
    /// Drone prefabs by ship manufacturer index.
    /// </summary>
    public GameObject[] repairDroneBaseObj;
    public GameObject[] attackDroneBaseObj;
    public Sprite genericShipIcon;
    public GameObject hpBarPrefab;
    public GameObject labelBarPrefab;
    public GameObject floatingTextPrefab;

    // ----- Groups and pools -----
    public Transform uiGroup;
    public Transform fxGroup;
    public Transform projectilesGroup;
    public Transform dronesGroup;
    public List<FXPool> fxPools = new List<FXPool>();
    public ObjectPoolSystem HPBarObjPool = new ObjectPoolSystem();
    public ObjectPoolSystem LabelObjPool = new ObjectPoolSystem();
    public FloatingTextPool floatingTextPool = new FloatingTextPool();
    [NonSerialized]
    public List<ProjPool> projPools = new List<ProjPool>();

    // ----- Timers -----
    /// <summary>
    /// When it runs out the player's XP is checked for a level up (PChar sets it after XP gains).
    /// </summary>
    [NonSerialized]
    public float checkLevelUpCount;
    /// <summary>
    /// Seconds until a hostile patrol comes in a sector held by a faction that hates the player.
    /// </summary>
    public float spawnEnemyTime = 180f;
    float spawnEnemyCount;
    float autoSaveCount;
    float secondCount = 1f;

    readonly Dictionary<int, GameObject> stationObjects = new Dictionary<int, GameObject>();
    readonly List<GameObject> driftingObjects = new List<GameObject>();
    readonly List<GameObject> jumpGateObjects = new List<GameObject>();
    /// <summary>The ships of the sector's Marauder hideouts, by hideout index (TSector.hideouts).</summary>
    readonly Dictionary<AIControl, int> hideoutShips = new Dictionary<AIControl, int>();

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Debug.Log("ERROR? Multiple GameManager");
        }
        instance = this;

        if (gameData == null) gameData = GetComponent<GameData>();

        if (playerShipPrefab == null) playerShipPrefab = ObjManager.GetObj("Ships/PlayerShip");
        if (npcShipPrefab == null) npcShipPrefab = ObjManager.GetObj("Ships/NPCShip");
        if (mercenaryShipPrefab == null) mercenaryShipPrefab = ObjManager.GetObj("Ships/MercenaryShip");
        if (asteroidPrefab == null) asteroidPrefab = ObjManager.GetObj("Sector/Asteroid");
        if (debrisFieldPrefab == null) debrisFieldPrefab = ObjManager.GetObj("Sector/DebrisField");
        if (jumpGatePrefab == null) jumpGatePrefab = ObjManager.GetObj("Sector/JumpGate");
        if (hpBarPrefab == null) hpBarPrefab = ObjManager.GetObj("UI/HPBar");
        if (labelBarPrefab == null) labelBarPrefab = ObjManager.GetObj("UI/LabelBar");
        if (floatingTextPrefab == null) floatingTextPrefab = ObjManager.GetObj("UI/FloatingText");
        if (genericShipIcon == null) genericShipIcon = ObjManager.GetSprite("Sprites/generic_ship_icon");

        if (uiGroup == null)
        {
            GameObject canvas = GameObject.FindGameObjectWithTag("MainCanvas");
            uiGroup = canvas != null ? canvas.transform : transform;
        }
        if (fxGroup == null) fxGroup = NewGroup("FX");
        if (projectilesGroup == null) projectilesGroup = NewGroup("Projectiles");

        if (HPBarObjPool.objToSpawn == null) HPBarObjPool.objToSpawn = hpBarPrefab;
        if (LabelObjPool.objToSpawn == null) LabelObjPool.objToSpawn = labelBarPrefab;
        if (floatingTextPool.objToSpawn == null) floatingTextPool.objToSpawn = floatingTextPrefab;
        HPBarObjPool.Setup(uiGroup);
        LabelObjPool.Setup(uiGroup);
        floatingTextPool.Setup(uiGroup);
        for (int i = 0; i < fxPools.Count; i++)
        {
            fxPools[i].Setup(fxGroup);
        }

        autoSaveCount = timeBetweenAutoSave;
        spawnEnemyCount = spawnEnemyTime;
    }

    void Start()
    {
        if (SceneManager.GetActiveScene().name == gameSceneName)
        {
            StartGame();
        }
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    void OnApplicationQuit()
    {
        GameData.StopThreadFunctions();
    }

    Transform NewGroup(string groupName)
    {
        GameObject go = new GameObject(groupName);
        return go.transform;
    }

    // ===================== Starting the game scene =====================

    /// <summary>
    /// Builds the current sector of GameData.data: stations, the player's ship, escorts, NPC ships
    /// and drifting objects; then starts the galaxy threads.
    /// </summary>
    public void StartGame()
    {
        if (GameData.data == null || GameData.data.GetCurrentSector() == null)
        {
            Debug.LogError("GameManager: no game data to start from.");
            return;
        }

        TSector sector = GameData.data.GetCurrentSector();
        if (!sector.generated)
        {
            // Mode 1 is the start sector of a new game, 2 any other arrival.
            bool startSector = sector.x == GameData.startSectorX && sector.y == GameData.startSectorY;
            sector.GenerateSectorData(startSector ? 1 : 2);
        }
        bool newSector = !sector.discovered;
        sector.discovered = true;
        sector.spotted = true;
        StationSystem.stationList = GameData.data.stationList;

        SpawnStations(sector);
        GameObject player = SpawnPlayer();
        SpawnFields(sector);
        if (player != null) MakeSafePosition(player.transform.position, 4 * player.transform.localScale.x);
        SpawnMercenaries(player);
        SpawnSectorNPCs(sector, player);
        SpawnHideouts(sector);
        SpawnDriftingObjects(sector);

        inGame = true;
        GameData.timeGameStarted = Time.time;
        GameData.timePlayed = GameData.data.totalTimePlayed;
        autoSaveCount = timeBetweenAutoSave;
        spawnEnemyCount = spawnEnemyTime;

        UpdateStationNames();
        UpdateJumpgates();
        if (GalaxyMap.instance != null)
        {
            GalaxyMap.instance.ApplyCharacterChanges();
        }
        if (GameOptions.screenFade && InterfaceFade.inst != null)
        {
            InterfaceFade.inst.FadeIn(0.5f);
        }

        // Its gains once the player's ship has started (EarnXP shows them on its HP bar).
        if (newSector) Invoke("DiscoverSector", 0.1f);

        GameData.StartThreadFunctions();
    }

    /// <summary>
    /// Discovering a sector: the deed, the explorer gain and discovery XP as for a kill there.
    /// </summary>
    void DiscoverSector()
    {
        TSector sector = GameData.data.GetCurrentSector();
        GameData.data.AddDeed("ExploredNewSector");
        PChar.ExplorerUp(sector.level, 0, 0f);
        PChar.EarnXP(AIControl.BaseXPValue(sector.level), 4, sector.level);
    }

    GameObject InstantiateInactive(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        // The prefab is switched off while copied so the copy's Awake waits until its data is set.
        bool wasActive = prefab.activeSelf;
        prefab.SetActive(false);
        GameObject go = Instantiate(prefab, position, rotation);
        prefab.SetActive(wasActive);
        return go;
    }

    void SpawnStations(TSector sector)
    {
        stationObjects.Clear();
        if (sector.stationIDs == null || stationModel == null) return;

        for (int i = 0; i < sector.stationIDs.Count; i++)
        {
            Station st = StationSystem.GetStation(sector.stationIDs[i], false);
            if (st == null || st.destroyed) continue;
            if (st.factionIndex < 0 || st.factionIndex >= stationModel.Length) continue;
            GameObject[] models = stationModel[st.factionIndex].model;
            if (models == null || models.Length == 0) continue;
            GameObject prefab = models[Mathf.Clamp(st.modelIndex, 0, models.Length - 1)];
            if (prefab == null) continue;

            GameObject go = InstantiateInactive(prefab, st.posV3, Quaternion.Euler(0, st.yRotation, 0));
            go.name = st.stationName;
            Transform dct = go.transform.Find("DockingControl");
            if (dct != null)
            {
                DockingControl dc = dct.GetComponent<DockingControl>();
                if (dc == null) dc = dct.gameObject.AddComponent<DockingControl>();
                dc.station = st;
                st.dockingControl = dc;
            }
            go.SetActive(true);
            stationObjects[st.id] = go;
        }
    }

    /// <summary>
    /// The sector's asteroid fields (each asteroid whose crystal was not taken yet, holding ore of about
    /// the sector's level), debris fields and jump gates.
    /// </summary>
    void SpawnFields(TSector sector)
    {
        jumpGateObjects.Clear();
        for (int f = 0; asteroidPrefab != null && f < sector.asteroidFields.Count; f++)
        {
            AsteroidField field = sector.asteroidFields[f];
            for (int i = 0; i < field.asteroidCount; i++)
            {
                if (field.collectedCrystals != null && field.collectedCrystals.Contains(i)) continue;
                Vector2 p = new Vector2(field.x, field.y) + UnityEngine.Random.insideUnitCircle * field.radius;
                GameObject go = Instantiate(asteroidPrefab, new Vector3(p.x, 0, p.y), UnityEngine.Random.rotation);
                Asteroid a = go.GetComponent<Asteroid>();
                a.asteroidFieldIndex = f;
                a.crystalID = i;
                a.requiredGeology = field.requiredGeology;
                a.loots = new List<LootStruct> { new LootStruct(ItemEntry.ENTRY_ITEM, RandomOre(sector.level), 1) };
                a.VerifyRequisite(PChar.Char != null ? PChar.Geology(true) : 0);
            }
        }
        for (int i = 0; debrisFieldPrefab != null && i < sector.debrisFields.Count; i++)
        {
            DebrisField field = sector.debrisFields[i];
            GameObject go = Instantiate(debrisFieldPrefab, new Vector3(field.x, 0, field.y), Quaternion.identity);
            go.GetComponent<SphereCollider>().radius = field.radius;
        }
        for (int i = 0; jumpGatePrefab != null && i < sector.jumpGates.Count; i++)
        {
            JumpGate gate = sector.jumpGates[i];
            GameObject go = Instantiate(jumpGatePrefab, new Vector3(gate.x, 0, gate.y), Quaternion.identity);
            go.GetComponent<JumpGateControl>().gate = gate;
            jumpGateObjects.Add(go);
        }
    }

    static int RandomOre(int level)
    {
        List<int> ores = new List<int>();
        for (int i = 0; i < ItemDB.count; i++)
        {
            Item item = ItemDB.GetItemByIndex(i);
            if (item.type == ItemType.Ore && item.itemLevel <= level + 5) ores.Add(item.id);
        }
        return ores.Count > 0 ? ores[UnityEngine.Random.Range(0, ores.Count)] : ItemDB.GetItemByIndex(1).id;
    }

    GameObject SpawnPlayer()
    {
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        Vector3 pos = new Vector3(GameData.data.playerPosX, 0, GameData.data.playerPosZ);
        Quaternion rot = Quaternion.Euler(0, GameData.data.playerYrotation, 0);

        if (player == null)
        {
            if (playerShipPrefab == null)
            {
                Debug.LogError("GameManager: no player ship prefab.");
                return null;
            }
            player = InstantiateInactive(playerShipPrefab, pos, rot);
            player.name = "Player";
            player.tag = "Player";
            player.SetActive(true);
        }
        else
        {
            player.transform.position = pos;
            player.transform.rotation = rot;
        }
        // Hull, shield, energy and warp cooldown as GameData.GetGameData kept them (save, warp); a new game or a dead ship starts full.
        SpaceShip ship = player.GetComponent<SpaceShip>();
        SpaceShipData shipData = GameData.data.spaceShipData;
        if (ship != null && shipData.HPbase > 0 && shipData.HPstatus > 0)
        {
            ship.currHP = Mathf.Min(shipData.HPstatus, ship.baseHP);
            ship.stats.currShield = shipData.shieldStatus;
            ship.stats.currEnergy = shipData.energyStatus;
            ship.warpCooldown = shipData.warpCooldown;
        }
        MakeSafePosition(player.transform.position, 4 * player.transform.localScale.x);
        return player;
    }

    /// <summary>
    /// Escorts of the player that are alive, not in the hangar and in this sector fly in at the
    /// player's side.
    /// </summary>
    void SpawnMercenaries(GameObject player)
    {
        if (player == null || PChar.Char == null || PChar.Char.mercenaries == null || mercenaryShipPrefab == null) return;
        PlayerControl pc = player.GetComponent<PlayerControl>();
        if (pc == null) return;

        for (int i = 0; i < PChar.Char.mercenaries.Count; i++)
        {
            AIMercenaryCharacter mc = PChar.Char.mercenaries[i];
            if (mc == null || !mc.alive || mc.hangarDocked) continue;

            Vector3 offset = new Vector3(UnityEngine.Random.Range(-30f, 30f), 0, UnityEngine.Random.Range(-30f, 30f));
            GameObject go = InstantiateInactive(mercenaryShipPrefab, player.transform.position + offset, player.transform.rotation);
            go.name = mc.Name();
            AIMercenary aim = go.GetComponent<AIMercenary>();
            aim.Char = mc;
            aim.guardTarget = player.transform;
            mc.sectorIndex = GameData.data.currentSectorIndex;
            go.SetActive(true);
            go.transform.position = GetSafePosition(go.transform.position, 3 * go.transform.localScale.x, false);
            pc.mercenaries.Add(go);
        }
    }

    void SpawnSectorNPCs(TSector sector, GameObject player)
    {
        if (npcShipPrefab == null) return;
        Vector3 center = player != null ? player.transform.position : Vector3.zero;

        if (sector.aiChars != null)
        {
            for (int i = 0; i < sector.aiChars.Count; i++)
            {
                AICharacter c = sector.aiChars[i];
                if (c == null || !c.alive) continue;
                SpawnShip(c, RandomSectorPosition(center));
            }
        }

        if (GameData.data.NPCs == null) return;
        // The sector's predefined characters, and the one a DefeatNPC quest step sends the player to
        // here, who carries that step's NPCDefeatVerify.
        List<int> npcs = new List<int>(sector.NPCs ?? new List<int>());
        Dictionary<int, Quest> defeatQuests = new Dictionary<int, Quest>();
        List<Quest> quests = PChar.Char != null ? PChar.Char.activeQuests : new List<Quest>();
        for (int q = 0; q < quests.Count; q++)
        {
            for (int j = 0; quests[q].objectives != null && j < quests[q].objectives.Length; j++)
            {
                QuestObjective o = quests[q].objectives[j];
                if (o.type != QuestObjectiveType.DefeatNPC || o.par3 != GameData.data.currentSectorIndex || defeatQuests.ContainsKey(o.par1)) continue;
                defeatQuests[o.par1] = quests[q];
                if (!npcs.Contains(o.par1)) npcs.Add(o.par1);
            }
        }
        for (int i = 0; i < npcs.Count; i++)
        {
            int index = npcs[i];
            if (index < 0 || index >= GameData.data.NPCs.Count) continue;
            AICharacter c = GameData.data.NPCs[index] as AICharacter;
            if (c == null || !c.alive) continue;
            GameObject go = SpawnShip(c, RandomSectorPosition(center));
            Quest quest;
            if (go == null || !defeatQuests.TryGetValue(index, out quest)) continue;
            NPCDefeatVerify verify = go.AddComponent<NPCDefeatVerify>();
            verify.actionWhenDefeated = NPCDefeatedAction.WarpAway;
            verify.questIDtoComplete = quest.id;
            verify.deedToAddOnDefeat = "DefeatedNPC" + index;
            if (c.shipData != null && c.shipData.weapons.Count > 0)
            {
                EquipedWeapon w = c.shipData.weapons[0];
                verify.drop = new LootStruct(1, w.weaponIndex, w.rarity);
                verify.dropSpecialLootQnt = 1;
            }
        }
    }

    /// <summary>
    /// Each Marauder hideout not cleared yet has three pirate ships of its level about it.
    /// </summary>
    void SpawnHideouts(TSector sector)
    {
        hideoutShips.Clear();
        for (int h = 0; h < sector.hideouts.Count; h++)
        {
            Hideout hideout = sector.hideouts[h];
            for (int i = 0; hideout.type == HideoutType.Marauder && !hideout.cleared && i < 3; i++)
            {
                AICharacter c = NewShipChar(3, hideout.level);
                c.AIType = (sbyte)AIType.Pirate;
                Vector2 p = new Vector2(hideout.x, hideout.y) + UnityEngine.Random.insideUnitCircle * 40f;
                GameObject go = SpawnShip(c, new Vector3(p.x, 0, p.y));
                if (go != null) hideoutShips[go.GetComponent<AIControl>()] = h;
            }
        }
    }

    /// <summary>
    /// A hideout's ship is destroyed: with the last of them the hideout is cleared, and the step of
    /// the clear-out quest aimed at it (code 5, par1/par2 the sector's x/y, par3 the hideout) is met.
    /// </summary>
    public void HideoutShipDestroyed(AIControl ship)
    {
        int h;
        if (!hideoutShips.TryGetValue(ship, out h)) return;
        hideoutShips.Remove(ship);
        if (hideoutShips.ContainsValue(h)) return;
        TSector sector = GameData.data.GetCurrentSector();
        sector.hideouts[h].cleared = true;
        Quest quest = PChar.Char.activeQuests.Find(a => a.refCode == 5 && Array.Exists(a.objectives, o => o.type == QuestObjectiveType.Clear_Eliminate
            && o.par1 == sector.x && o.par2 == sector.y && o.par3 == h));
        if (quest == null) return;
        quest.objectives[QuestDB.GetQuestObjectiveIndex(quest, QuestObjectiveType.Clear_Eliminate)].par4 = 0;
        QuestControl.instance.VerifyQuestsByType(QuestObjectiveType.Clear_Eliminate);
    }

    /// <summary>
    /// A place in the sector 150 units to farthest away from the given point.
    /// </summary>
    Vector3 RandomSectorPosition(Vector3 awayFrom, float farthest = 400f)
    {
        Vector2 dir = UnityEngine.Random.insideUnitCircle.normalized;
        if (dir == Vector2.zero) dir = Vector2.up;
        float dist = UnityEngine.Random.Range(150f, farthest);
        return awayFrom + new Vector3(dir.x, 0, dir.y) * dist;
    }

    /// <summary>
    /// Spawns an NPC ship flown by the given character.
    /// </summary>
    public GameObject SpawnShip(AICharacter character, Vector3 position)
    {
        GameObject prefab = character is AIMercenaryCharacter && mercenaryShipPrefab != null ? mercenaryShipPrefab : npcShipPrefab;
        if (prefab == null || character == null) return null;

        GameObject go = InstantiateInactive(prefab, position, Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0));
        go.name = character.Name();
        go.GetComponent<AIControl>().Char = character;
        go.SetActive(true);
        go.transform.position = GetSafePosition(go.transform.position, 3 * go.transform.localScale.x, false);
        return go;
    }

    void SpawnDriftingObjects(TSector sector)
    {
        driftingObjects.Clear();
        if (sector.driftingObjects == null || LootSystem.instance == null) return;

        for (int i = 0; i < sector.driftingObjects.Count; i++)
        {
            DriftingObject d = sector.driftingObjects[i];
            Collectible c = LootSystem.instance.Spawn(d.itemType, d.itemID, d.rarity, new Vector3(d.posX, 0, d.posZ), d.qnt, 0, Vector3.zero, -1, null, false);
            if (c == null) continue;
            DriftingObjectControl doc = c.GetComponent<DriftingObjectControl>();
            if (doc == null) doc = c.gameObject.AddComponent<DriftingObjectControl>();
            doc.driftObj = d;
            c.SetDriftingObjectControl(doc);
            driftingObjects.Add(c.gameObject);
        }
    }

    /// <summary>
    /// Takes a drifting object out of the sector (it leaves with the player's tow).
    /// </summary>
    public void RemoveDriftingObject(DriftingObject driftingObject)
    {
        TSector sector = GameData.data != null ? GameData.data.GetCurrentSector() : null;
        if (sector != null && sector.driftingObjects != null)
        {
            sector.driftingObjects.Remove(driftingObject);
        }

        for (int i = driftingObjects.Count - 1; i >= 0; i--)
        {
            GameObject go = driftingObjects[i];
            if (go == null)
            {
                driftingObjects.RemoveAt(i);
                continue;
            }
            DriftingObjectControl doc = go.GetComponent<DriftingObjectControl>();
            if (doc != null && doc.driftObj == driftingObject)
            {
                doc.driftObj = null;
                driftingObjects.RemoveAt(i);
                Destroy(go);
            }
        }
    }

    // ===================== Update: timers =====================

    void Update()
    {
        if (checkLevelUpCount > 0)
        {
            checkLevelUpCount -= Time.deltaTime;
            if (checkLevelUpCount <= 0 && PChar.Char != null && PChar.Char.currXP >= PChar.nextLevelXP && PChar.nextLevelXP > 0)
            {
                PChar.LevelUp();
            }
        }

        if (!inGame) return;

        if (GameData.data != null)
        {
            GameData.data.totalTimePlayed += Time.deltaTime;
            GameData.timePlayed = GameData.data.totalTimePlayed;
        }

        secondCount -= Time.deltaTime;
        if (secondCount <= 0)
        {
            secondCount = 1f;
            EverySecond();
        }

        UpdateAutoSave();
        UpdateEnemySpawn();
    }

    /// <summary>
    /// Played-time checks: timed perks, quests given after a delay, quest time limits.
    /// </summary>
    void EverySecond()
    {
        if (PChar.Char == null || GameData.data == null) return;
        UpdateJumpgates();
        PChar.VerifyTimedUpdates();
        GameData.data.VerifyQuestTriggers();
        if (QuestControl.instance != null)
        {
            QuestControl.instance.VerifyQuestTimeouts();
        }
    }

    void UpdateAutoSave()
    {
        autoSaveCount -= Time.deltaTime;
        if (autoSaveCount > 0) return;
        autoSaveCount = timeBetweenAutoSave;

        if (gameData == null || !GameOptions.AutoSave() || PlayerControl.inst == null) return;
        // No saving while dead or inside a fight's death sequence.
        if (PlayerControl.inst.isDead) return;

        GameData.SetSaveType(1);
        gameData.SaveGame();
        GameData.SetSaveType(0);
    }

    void UpdateEnemySpawn()
    {
        TSector sector = GameData.data != null ? GameData.data.GetCurrentSector() : null;
        if (sector == null || PChar.Char == null) return;
        if (sector.factionControl < 0 || PChar.GetRepRank(sector.factionControl) > -3) return;

        spawnEnemyCount -= Time.deltaTime;
        if (spawnEnemyCount > 0) return;
        spawnEnemyCount = spawnEnemyTime;

        SpawnHostilePatrol(sector);
    }

    /// <summary>
    /// A ship of the sector's faction, of the sector's level, comes for the player.
    /// </summary>
    void SpawnHostilePatrol(TSector sector)
    {
        if (PlayerControl.inst == null) return;

        AICharacter c = NewShipChar(sector.factionControl, sector.level);
        if (sector.aiChars != null) sector.aiChars.Add(c);

        // Within the 300 units that even the smallest ship chases a target (AIControl.HasValidTarget), with room to spare.
        GameObject go = SpawnShip(c, RandomSectorPosition(PlayerControl.inst.transform.position, 250f));
        if (go != null)
        {
            go.GetComponent<AIControl>().SetNewTarget(PlayerControl.inst.transform, true);
        }
    }

    /// <summary>
    /// The pilot of a patrol ship (PatrolShip) of the faction and level (at least 1), named after
    /// its faction and ship, e.g. "Pirate Reaver", for its label.
    /// </summary>
    public AICharacter NewShipChar(int faction, int level)
    {
        AICharacter c = new AICharacter();
        c.factionIndex = faction;
        c.level = Mathf.Max(1, level);
        c.shipData = PatrolShip(c.factionIndex, c.level);
        ShipModelData model = ShipDB.GetModel(c.shipData.shipModelID);
        c.name = FactionDB.GetFaction(c.factionIndex).namePrefix + (model != null ? " " + model.modelName : "");
        return c;
    }

    /// <summary>
    /// A ship of the faction not above the level, with one weapon that fits it, gear fitted as the
    /// faction's, class's and level's piece of each kind (EquipmentDB.GetEquipmentByType: generator,
    /// drive, hull, shield, auto repair) and armour of its level, and a few goods in its hold.
    /// </summary>
    SpaceShipData PatrolShip(int faction, int level)
    {
        SpaceShipData sd = new SpaceShipData();
        System.Random rand = GameData.rand ?? new System.Random();
        ShipModelData model = ShipDB.GetRandomModel(1, 3, faction, level, true, false, true, rand);
        if (model == null) return sd;

        sd.shipModelID = model.id;
        sd.weaponSpace = model.weaponSpace;
        sd.equipmentSpace = model.equipSpace;
        AICharacter pilot = new AICharacter { factionIndex = faction, level = level };
        int[] kinds = { 9, 3, 5, 17, 16 };
        for (int i = 0; i < kinds.Length; i++)
        {
            Fit(sd, model, EquipmentDB.GetEquipmentByType(kinds[i], (ShipClassLevel)model.shipClass, pilot));
        }
        Fit(sd, model, EquipmentDB.GetRandomArmor(level - 3, level + 3, faction, DropLevel.Normal, 0, rand));
        // A generator and an impulse drive, as every ship needs to fly (and to power its weapon).
        ShipLoadout.AddBasicShipEquipment(sd, (int)model.shipClass);
        int goods = rand.Next(1, 4);
        for (int i = 0; i < goods; i++)
        {
            Item item = ItemDB.GetRandomItem(level, false, rand, 5, true);
            sd.cargo.Add(new CargoItem { itemType = ItemEntry.ENTRY_ITEM, itemID = item.id, rarity = item.rarity, qnt = rand.Next(1, 6) });
        }
        TWeapon w = GameData.data.GetRandomWeaponForAI(model.weaponSpace, 0, level, false, false, false, false, false, false, faction);
        if (w != null)
        {
            EquipedWeapon ew = new EquipedWeapon();
            ew.weaponIndex = GameData.data.weaponList.IndexOf(w);
            ew.slotIndex = 0;
            ew.rarity = 1;
            sd.weapons.Add(ew);
        }
        return sd;
    }

    static void Fit(SpaceShipData sd, ShipModelData model, Equipment e)
    {
        if (e == null || (int)e.minShipClass > (int)model.shipClass) return;
        if (sd.CheckEquipmentSpaceOcupied(model) + e.space > model.equipSpace) return;
        sd.equipments.Add(new InstalledEquipment { equipmentID = e.id, rarity = 1, qnt = 1, buttonCode = e.defaultKey });
    }

    /// <summary>
    /// Brings the next hostile patrol closer: it comes in at most the given seconds.
    /// </summary>
    public void SpeedUpSpawnEnemyCount(float seconds)
    {
        spawnEnemyCount = Mathf.Min(spawnEnemyCount, seconds);
    }

    public static void AdjustAutoSaveTime(int seconds)
    {
        timeBetweenAutoSave = Mathf.Max(60, seconds);
        if (instance != null && instance.autoSaveCount > timeBetweenAutoSave)
        {
            instance.autoSaveCount = timeBetweenAutoSave;
        }
    }

    // ===================== Player death =====================

    public float deathSequenceTime = 4f;

    /// <summary>
    /// After the player's ship is lost: a permadeath game is deleted and the menu loads; any
    /// other game goes back to its last save (or the menu when there is none).
    /// </summary>
    public void PlayerDied()
    {
        inGame = false;
        GameData.StopThreadFunctions();
        Invoke("EndDeathSequence", deathSequenceTime);
    }

    void EndDeathSequence()
    {
        bool loaded = false;
        if (GameData.data != null && GameData.data.permadeath)
        {
            DeleteSaveSlot();
        }
        else if (gameData != null)
        {
            GameData.SetSaveType(0);
            loaded = gameData.LoadGame();
            if (!loaded)
            {
                GameData.SetSaveType(1);
                loaded = gameData.LoadGame();
                GameData.SetSaveType(0);
            }
        }
        SceneManager.LoadScene(loaded ? gameSceneName : "Menu");
    }

    static void DeleteSaveSlot()
    {
        for (int mode = 0; mode < 2; mode++)
        {
            GameData.SetSaveType(mode);
            if (System.IO.File.Exists(GameData.fullSaveGamePath)) System.IO.File.Delete(GameData.fullSaveGamePath);
        }
        GameData.SetSaveType(0);
        if (System.IO.File.Exists(GameData.fullSaveInfoPath)) System.IO.File.Delete(GameData.fullSaveInfoPath);
        if (System.IO.File.Exists(GameData.fullSaveGameBackupPath)) System.IO.File.Delete(GameData.fullSaveGameBackupPath);
    }

    // ===================== Spawning effects and UI =====================

    /// <summary>
    /// An effect of the given kind at a point, from its pool. A kind with no pool gets one made from
    /// Resources/Effects/[kind]; with no prefab at all a bare timed object stands in.
    /// </summary>
    public Transform SpawnFX(ObjectType type, Vector3 point, bool soundEnabled)
    {
        FXPool pool = GetFXPool(type);
        GameObject fx = pool != null ? pool.GetPooledObject(point, soundEnabled) : null;
        if (fx == null)
        {
            fx = new GameObject(type.ToString());
            fx.transform.position = point;
            fx.AddComponent<FXControl>().Setup(null, soundEnabled);
        }
        return fx.transform;
    }

    FXPool GetFXPool(ObjectType type)
    {
        if (type == ObjectType.None) return null;
        for (int i = 0; i < fxPools.Count; i++)
        {
            if (fxPools[i].type == type) return fxPools[i];
        }

        GameObject prefab = ObjManager.GetObj("Effects/" + type.ToString());
        if (prefab == null || prefab.GetComponent<FXControl>() == null) return null;

        FXPool pool = new FXPool();
        pool.type = type;
        pool.objToSpawn = prefab;
        pool.Setup(fxGroup);
        fxPools.Add(pool);
        return pool;
    }

    public GameObject SpawnHPBar()
    {
        if (HPBarObjPool.objToSpawn == null) return null;
        return HPBarObjPool.GetPooledObject(Vector3.zero, Quaternion.identity);
    }

    public GameObject SpawnLabelBar()
    {
        if (LabelObjPool.objToSpawn == null) return null;
        return LabelObjPool.GetPooledObject(Vector3.zero, Quaternion.identity);
    }

    public GameObject SpawnFloatingText(Transform parent)
    {
        if (floatingTextPool.objToSpawn == null) return null;
        GameObject go = floatingTextPool.GetPooledObjectOnParent(parent.position, parent);
        if (go == null) return null;
        FloatingText ft = go.GetComponent<FloatingText>();
        if (ft != null) ft.pool = floatingTextPool;
        return go;
    }

    /// <summary>
    /// Index of the projectile pool for a projectile name, made on first use.
    /// </summary>
    public int GetProjectilePoolIndex(string projectileName)
    {
        for (int i = 0; i < projPools.Count; i++)
        {
            if (projPools[i].projectileName == projectileName) return i;
        }

        GameObject prefab = ObjManager.GetProj("Projectiles/" + projectileName);
        if (prefab == null) return -1;
        SetLights(prefab, projectileLights);
        projPools.Add(new ProjPool(projectileName, prefab, projectilesGroup));
        return projPools.Count - 1;
    }

    public ProjPool GetProjectilePool(int index)
    {
        if (index < 0 || index >= projPools.Count) return null;
        return projPools[index];
    }

    public static void AdjustProjectileLights(bool mode)
    {
        projectileLights = mode;
        if (instance == null) return;

        for (int i = 0; i < instance.projPools.Count; i++)
        {
            SetLights(instance.projPools[i].objToSpawn, mode);
        }
        ProjectileControl[] shots = FindObjectsOfType<ProjectileControl>();
        for (int i = 0; i < shots.Length; i++)
        {
            SetLights(shots[i].gameObject, mode);
        }
    }

    static void SetLights(GameObject go, bool mode)
    {
        if (go == null) return;
        Light[] lights = go.GetComponentsInChildren<Light>(true);
        for (int i = 0; i < lights.Length; i++)
        {
            lights[i].enabled = mode;
        }
    }

    public Transform GetDronesGroup()
    {
        if (dronesGroup == null)
        {
            dronesGroup = NewGroup("Drones");
        }
        return dronesGroup;
    }

    /// <summary>
    /// Drone glow takes the repair and attack drone colours and glow intensity of the options.
    /// </summary>
    public void UpdateDroneEmissiveColors()
    {
        ApplyDroneColor(repairDroneBaseObj, GameOptions.repairDroneColor);
        ApplyDroneColor(attackDroneBaseObj, GameOptions.attackDroneColor);

        Drone[] drones = FindObjectsOfType<Drone>();
        for (int i = 0; i < drones.Length; i++)
        {
            SetEmission(drones[i].gameObject, drones[i].isRepairDrone ? GameOptions.repairDroneColor : GameOptions.attackDroneColor);
        }
    }

    void ApplyDroneColor(GameObject[] objs, Color color)
    {
        if (objs == null) return;
        for (int i = 0; i < objs.Length; i++)
        {
            SetEmission(objs[i], color);
        }
    }

    void SetEmission(GameObject go, Color color)
    {
        if (go == null) return;
        Color emission = color * GameOptions.droneGlowIntensity;
        Renderer[] rends = go.GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < rends.Length; i++)
        {
            if (rends[i].material != null)
            {
                rends[i].material.SetColor("_EmissionColor", emission);
            }
        }
    }

    // ===================== Ships and stations in the scene =====================

    public void UpdateMinimapIcons(bool includeStations)
    {
        SpaceShip[] ships = FindObjectsOfType<SpaceShip>();
        for (int i = 0; i < ships.Length; i++)
        {
            if (ships[i].IsPlayer) continue;
            if (!includeStations && ships[i].CompareTag("Station")) continue;
            ships[i].UpdateMinimapSprite();
        }
    }

    /// <summary>
    /// Jump gates in the scene show when they are inside the player's sensor reach, widened by the
    /// scanner's jump gate bonus (checked every second as the player flies).
    /// </summary>
    public void UpdateJumpgates()
    {
        if (PlayerControl.inst == null || PlayerControl.inst.GetSpaceShip == null) return;
        ShipStats stats = PlayerControl.inst.GetSpaceShip.stats;
        float reach = 500f * stats.sensorPower + stats.scannerJumpGateBonus;
        Vector3 pos = PlayerControl.inst.transform.position;
        for (int i = 0; i < jumpGateObjects.Count; i++)
        {
            if (jumpGateObjects[i] == null) continue;
            jumpGateObjects[i].SetActive(Vector3.Distance(pos, jumpGateObjects[i].transform.position) <= reach);
        }
    }

    /// <summary>
    /// Names of the stations in the scene follow the current language.
    /// </summary>
    public void UpdateStationNames()
    {
        foreach (KeyValuePair<int, GameObject> pair in stationObjects)
        {
            Station st = StationSystem.GetStation(pair.Key, true);
            if (st == null) continue;
            if (pair.Value != null) pair.Value.name = st.stationName;
        }
    }

    /// <summary>
    /// The station is destroyed for good and leaves the scene's registry.
    /// </summary>
    public void DestroyStation(int stationID)
    {
        StationSystem.DestroyStation(stationID);
        stationObjects.Remove(stationID);

        DockingUI ui = GetDockingUI();
        if (ui != null && ui.station != null && ui.station.id == stationID)
        {
            ui.LeaveStationRange(ui.station);
        }
    }

    DockingUI GetDockingUI()
    {
        GameObject canvas = GameObject.FindGameObjectWithTag("MainCanvas");
        if (canvas == null || canvas.transform.Find("StationDocking") == null) return null;
        return canvas.transform.Find("StationDocking").GetComponent<DockingUI>();
    }

    /// <summary>
    /// True when one of the player's escorts is attacking this station.
    /// </summary>
    public bool StationIsFleetTarget(Station station)
    {
        GameObject stationObj;
        if (station == null || PlayerControl.inst == null || !stationObjects.TryGetValue(station.id, out stationObj) || stationObj == null)
        {
            return false;
        }
        List<GameObject> mercs = PlayerControl.inst.mercenaries;
        for (int i = 0; i < mercs.Count; i++)
        {
            if (mercs[i] == null) continue;
            AIControl ai = mercs[i].GetComponent<AIControl>();
            if (ai != null && ai.target == stationObj.transform) return true;
        }
        return false;
    }

    /// <summary>
    /// NPCs chasing the player lose track of it (the player docked or vanished).
    /// </summary>
    public void EnemiesForgetPlayer()
    {
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player == null) return;
        Transform pt = player.transform;

        AIControl[] ais = FindObjectsOfType<AIControl>();
        for (int i = 0; i < ais.Length; i++)
        {
            if (ais[i].aggro != null) ais[i].aggro.Remove(pt);
            if (ais[i].target == pt) ais[i].target = null;
            if (ais[i].mainTarget == pt) ais[i].mainTarget = null;
            if (ais[i].prevTarget == pt) ais[i].prevTarget = null;
        }
        AIStationControl[] stations = FindObjectsOfType<AIStationControl>();
        for (int i = 0; i < stations.Length; i++)
        {
            if (stations[i].aggro != null) stations[i].aggro.Remove(pt);
            if (stations[i].target == pt) stations[i].target = null;
        }
    }

    /// <summary>
    /// Fleet ship captains share the XP the player earns.
    /// </summary>
    public void AddXpToFleet(float xp)
    {
        if (PChar.Char == null || PChar.Char.mercenaries == null) return;
        for (int i = 0; i < PChar.Char.mercenaries.Count; i++)
        {
            PlayerFleetMember pfm = PChar.Char.mercenaries[i] as PlayerFleetMember;
            if (pfm == null || !pfm.alive || pfm.crewMemberID < 0) continue;
            CrewMember captain = CrewDB.GetCrewMember(pfm.crewMemberID);
            if (captain != null) captain.EarnXP(xp);
        }
    }

    /// <summary>
    /// Registers a crystal of an asteroid field as taken, so it is gone when the player returns;
    /// taking the last one clears the field (a deed).
    /// </summary>
    public void CollectCrystal(int asteroidFieldIndex, int crystalID)
    {
        TSector sector = GameData.data != null ? GameData.data.GetCurrentSector() : null;
        if (sector == null || sector.asteroidFields == null) return;
        if (asteroidFieldIndex < 0 || asteroidFieldIndex >= sector.asteroidFields.Count) return;
        AsteroidField field = sector.asteroidFields[asteroidFieldIndex];
        field.CollectCrystal(crystalID);
        if (field.collectedCrystals.Count == field.asteroidCount) GameData.data.AddDeed("ClearedAsteroidField");
    }

    // ===================== Key names =====================

    /// <summary>
    /// Name of the key bound to control action index (see KEY_*), or with equipment set, of the
    /// default key of that equipment id.
    /// </summary>
    public string GetKeyBound(int index, bool equipment = false)
    {
        KeyCode key = KeyCode.None;
        GameOptions.GetFloatingNumbers(); // loads the options and the key map

        if (equipment)
        {
            key = GameOptions.defaultKeys.GetKey(index);
        }
        else if (index == KEY_DOCK)
        {
            key = GameOptions.defaultKeys.dockShip;
        }
        else if (index == KEY_LAUNCH)
        {
            key = GameOptions.defaultKeys.launchShip;
        }
        else if (index >= 0 && index < controlKeys.Length)
        {
            key = controlKeys[index];
        }
        return PChar.ModifyKey(key);
    }

    public KeyCode GetControlKey(int index)
    {
        if (index == KEY_DOCK) return GameOptions.defaultKeys.dockShip;
        if (index == KEY_LAUNCH) return GameOptions.defaultKeys.launchShip;
        return index >= 0 && index < controlKeys.Length ? controlKeys[index] : KeyCode.None;
    }

    // ===================== Safe positions =====================

    /// <summary>
    /// Moves NPC ships and loose objects out of a circle around the point, so the player can
    /// appear there.
    /// </summary>
    public static void MakeSafePosition(Vector3 point, float radius)
    {
        Collider[] cols = Physics.OverlapSphere(point, radius);
        for (int i = 0; i < cols.Length; i++)
        {
            Transform t = cols[i].attachedRigidbody != null ? cols[i].attachedRigidbody.transform : cols[i].transform;
            if (t.CompareTag("Player") || t.CompareTag("Station") || cols[i].isTrigger) continue;

            Vector3 dir = t.position - point;
            dir.y = 0;
            if (dir.sqrMagnitude < 0.0001f) dir = Vector3.forward;
            t.position = point + dir.normalized * (radius + cols[i].bounds.extents.magnitude + 1f);
        }
    }

    /// <summary>
    /// The nearest free place to the point, searched on rings around it: no solid collider within
    /// radius (stations do not count with ignoreStationCollision).
    /// </summary>
    public static Vector3 GetSafePosition(Vector3 point, float radius, bool ignoreStationCollision)
    {
        if (IsFree(point, radius, ignoreStationCollision)) return point;

        float step = Mathf.Max(radius * 2f, 5f);
        for (int ring = 1; ring <= 20; ring++)
        {
            int tries = 8 * ring;
            for (int i = 0; i < tries; i++)
            {
                float angle = (360f / tries) * i * Mathf.Deg2Rad;
                Vector3 p = point + new Vector3(Mathf.Cos(angle), 0, Mathf.Sin(angle)) * step * ring;
                if (IsFree(p, radius, ignoreStationCollision)) return p;
            }
        }
        return point;
    }

    static bool IsFree(Vector3 point, float radius, bool ignoreStationCollision)
    {
        Collider[] cols = Physics.OverlapSphere(point, radius);
        for (int i = 0; i < cols.Length; i++)
        {
            if (!cols[i].enabled || cols[i].isTrigger) continue;
            Transform t = cols[i].attachedRigidbody != null ? cols[i].attachedRigidbody.transform : cols[i].transform;
            if (ignoreStationCollision && t.CompareTag("Station")) continue;
            if (Vector3.Distance(t.position, point) < 0.01f) continue; // the object itself
            return false;
        }
        return true;
    }
}

/// <summary>
/// Station prefabs of one faction, by Station.modelIndex.
/// </summary>
[Serializable]
public class StationModelSet
{
    public GameObject[] model;
}
