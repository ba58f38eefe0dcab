/*
 * Runs one ship or station in the scene: it builds the stats, model, colliders, weapons and
 * equipment, runs energy, shields, heat and movement every frame, and settles damage and death.
 * Awake picks the station path or the ship path. For ships, ValidateSpaceShipData binds the save
 * data, and GetShipModel rebuilds the model and hands off to CalculateShipStats, which resets
 * ShipStats and reapplies equipment, perks, crew, fleet and character bonuses in a fixed order.
 * Update and FixedUpdate count down their own timers to pace regeneration, cooling and clamping.
 * Apply_Damage passes each hit through crits, mass, armor, the barrier, the absorb pool and the
 * shield before the Entity base takes the hull share. Die then uses the share of damage the player
 * dealt to give out reputation, deeds and XP.
 */
using System.Collections.Generic;
using UnityEngine;

// ========================================================= SPACE SHIP =================================================================

// This class is an abstraction for all space ships, including stations.
public class SpaceShip : Entity {

    /// <summary>
    /// Used here only as an on/off switch: when it is null, shield hits spawn no FX. When it is
    /// set, the spawned effect comes from shieldObjType through GameManager.SpawnFX, not from this
    /// object.
    /// </summary>
    public GameObject shieldHitFX;
	/// <summary>
	/// Instantiated at the hit point by ShowEnergyFX when ShieldsOnly damage overflows the shield
	/// and drains energy instead.
	/// </summary>
	public GameObject energyHitFX;
    /// <summary>
    /// The player binds this to GameData.data.spaceShipData. An AI binds it to aic.Char.shipData
    /// and creates a new one when the character has none. Equipment, weapons, enhancements and
    /// cooldown saves all read or write through it.
    /// </summary>
    public SpaceShipData shipData;
    [HideInInspector] public GameObject spotlightObj;
    /// <summary>
    /// Filled by InstantiateDrones. CalculateShipStats destroys and recreates these lists whenever
    /// active equipment is reinstalled. Drones whose GameObject is active add their energyCost in
    /// CalculateEnergy.
    /// </summary>
    public List<Drone> repairDrones;
    public List<Drone> attackDrones;

    /// <summary>
    /// Counted down in Update's timed block together with towWarpCooldown. The player ship starts
    /// with stats.warpCooldownTime in Awake.
    /// </summary>
    public float warpCooldown = 10;

    // Stats
    [Header("Ship Stats")]
    public ShipStats stats;
    /// <summary>
    /// Its level array is the same array object as shipData.energyLevels. In this class index 1
    /// scales shield values and index 2 scales movement values through valueMod. A level of -3
    /// turns shields or engines off in the checks below.
    /// </summary>
    public EnergyManagement energyMmt = new EnergyManagement();
    /// <summary>
    /// While true, Update drains boost energy each tick and FixedUpdate raises the speed cap.
    /// Update clears it as soon as the energy left cannot pay for a tick.
    /// </summary>
    public bool speedBoosting;
    public bool allowStabilizer;
    /// <summary>
    /// 0 when not rolling. Otherwise it holds the side passed to Roll and gives the direction of
    /// the lean. Roll resets it to 0 after a full 360 degree turn.
    /// </summary>
    public int rolling;
    /// <summary>
    /// One-based: every lookup uses GameDefinitions.shipClassDef[shipClass - 1], so it must stay at
    /// 1 or more. Ships copy it from the model in CalculateShipStats; stations keep whatever value
    /// they already have.
    /// </summary>
    public int shipClass = 1;
    /// <summary>
    /// One entry per weapon slot, sized in GetShipModel (ships) or Awake (stations). FixedUpdate
    /// cools it and triggers WeaponSlotOverheat once heat reaches slotHeatCap - 1.
    /// </summary>
    public float[] weaponSlotHeat; // Current heat for each weapon slot
    /// <summary>
    /// Filled from the class definition's weaponSlotHeat in CalculateShipStats. It must have the
    /// same length as weaponSlotHeat, because FixedUpdate indexes both with the same counter.
    /// </summary>
    public int[] slotHeatCap;
    public float towWarpCooldown;
    public float towWarpTime;

    // Status
    public List<ActiveEquipment> activeEquips;
    public List<PassiveBuff> passiveBuffs;
    /// <summary>
    /// Set back to 0 whenever active equipment or passive buffs are reinstalled in
    /// CalculateShipStats.
    /// </summary>
    public float tempEnergyExpend;
    public Status status;
    /// <summary>
    /// A fraction added on top of 1 by DamageMod. CalculateShipStats sets it from diminishing
    /// effect 13 and then adds the AI gunner bonus.
    /// </summary>
    public float dmgBonus;
    public List<TempDmgBonus> tempDmgBonus;
    /// <summary>
    /// ResetBaseStatsValues sets it to 0. CalculateShipStats and the bonuses it calls add to it,
    /// and at the end it is multiplied once by 1 + armorMod.
    /// </summary>
    public int armor;
    [Tooltip("Only used once every Ship Calculate Stats")] public float armorMod;
    /// <summary>
    /// Created empty in Awake. Apply_Damage runs every non-repair hit through it before the shield
    /// or hull sees the damage.
    /// </summary>
    public BufferSystem damageBarrier;

    /// <summary>
    /// -1 means no exhaust material chosen yet. GetShipModel resets it so that CalculateShipStats
    /// picks the manufacturer default for the new model. SetThrusterExhaustMat skips any index
    /// equal to the current one.
    /// </summary>
    public int thrusterMatIndex = -1;
    
    // Control
    PlayerUIControl playerUIControl;
    public Transform weaponSlots; // Empty holders for Weapon Turrets
    public Transform weaponTrans; // Transform holding instantiated weapon object
    public ShipCrew crew;
    /// <summary>
    /// When true, the next CalculateShipStats uninstalls and reinstalls every active equipment and
    /// rebuilds the drones, then clears the flag. changePassiveBuffs does the same for passive
    /// buffs.
    /// </summary>
    public bool changeActiveEquipment;
    public bool changePassiveBuffs;
    
    // Misc
    float timeCount = 0.2f;
    /// <summary>
    /// Interval of Update's timed block; Awake lowers it to 0.01 for the player ship. timeCount
    /// above counts down to the next run and starts at 0.2, so the first block fires after 0.2
    /// seconds.
    /// </summary>
    float updateTime = 0.1f;
    /// <summary>
    /// First run comes after 1 second; after that Update resets it to 0.33 seconds.
    /// </summary>
    float slowUpdateTime = 1.0f;
    /// <summary>
    /// Countdown for Per5SecondEffects; reset to 5 after each call.
    /// </summary>
    float fiveSecCount = 5f;
    private PlayerControl pc;
    private AudioSource audioS;
    private Transform tf;
    Transform shipModelGO;
    Transform thrusters;
    float thrusterZScale;
    GameObject minimapIcon;
    GameObject trailBaseObj;
    TrailRenderer[] trailObjs;
    Color shieldFXcolor; // Cache this for minor performance boosts
    int shipControlType = 1; // 0 = Player, 1 = AI Ship, 2 = Station
    int shieldMatType = -1; // -1: No shield 0: Impulse shield, 1: Venghi Shield
    /// <summary>
    /// Damage effect object, created in Update once HP falls to 40% or below, and torn down in
    /// GetShipModel.
    /// </summary>
    GameObject shipDmgGO;
    AIControl aic;
    public CargoSystem cs;
    Vector3 thrusterScale;
    float tempTime;
    float fixedTimeCount;
    /// <summary>
    /// Set to 5 seconds when a hit breaks the shield. While above zero it blocks both the per-tick
    /// shield recharge and the HP-based recharge.
    /// </summary>
    float shieldCooldown;
    /// <summary>
    /// Pool that soaks damage ahead of the shield. Update refills it up to stats.shieldAbsorb
    /// scaled by the shield energy level, and GetEffect fills it at once when the equipment is
    /// applied.
    /// </summary>
    float shieldAbsorb;
    /// <summary>
    /// Set to 1.5 seconds when a roll starts; counted down in Update's timed block.
    /// </summary>
    float rollCooldown;
    /// <summary>
    /// Z tilt of the ship model in degrees. Turning, strafing and rolling push it, and FixedUpdate
    /// eases it back toward 0 at leanCorretion degrees per second.
    /// </summary>
    float leanValue;
    float maxLeanValue = 30;
    float leanCorretion = 50;
    float lastYRotation;
    /// <summary>
    /// Set in Awake from the current sector type, before GetShipModel runs, so that
    /// CalculateShipStats can cut scanner power and loot detection range.
    /// </summary>
    bool nebula;
    List<MeleeWeaponControl> meleeControls;
    /// <summary>
    /// Upward offset added to shield hit positions, set from the class definition's FXScale.
    /// </summary>
    Vector3 fXUpVector;
    public List<SkillShipBonus> skillShipBonusList;
    /// <summary>
    /// Which pooled FX shield hits spawn. CalculateShipStats picks it from the first shield
    /// generator it finds.
    /// </summary>
    ObjectType shieldObjType;

    public float savedChargeCount;
    public float savedChargedFireCount;
    public float savedCooldown;
    public List<Weapon> weapons;
    [Tooltip("Only the weapon turrets, without fixed ones")] public List<WeaponTurret> weaponTurrets;
    /// <summary>
    /// With zero charges, TotalArmor adds stats.noFlux_Armor. With at least one charge,
    /// GetFluxBonus returns the flux multipliers.
    /// </summary>
    public ChargeSystem fluxChargeSys;
    /// <summary>
    /// Copy of the final turnSpeed taken near the end of CalculateShipStats.
    /// </summary>
    public float baseTurnSpeed;
    public bool lootfilter;
    public bool hasMelee;

    
    /// <summary>
    /// The base sizeClass reports shipClass.
    /// </summary>
    public override int sizeClass { get { return shipClass; } }

	public bool IsCloaked {
		get {
			return status.Get(ShipStatusName.Cloaked);
		}
	}

    public AIControl AIControl {
        get { return aic; }
    }

    public bool IsAI {
        get { return aic != null; }
    }

    public bool IsPlayer {
        get { return pc != null; }
    }

    /// <summary>
    /// Sums the permanent and the per-type temporary bonus on a base of 1. For example, dmgBonus
    /// 0.1 and a temporary 0.05 give 1.15.
    /// </summary>
    public float DamageMod(int type) {
        return 1f + dmgBonus + TempDmgBonus.GetTempDmgBonus(type, tempDmgBonus);
    }

    /// <summary>
    /// Each 100 points of effective armor multiply damage by 0.8 up to 400 armor, and by 0.9 above
    /// that. The +447 offset joins the two curves near 400: 0.8^4 = 0.4096, and 0.9^8.47 gives the
    /// same. armorPen scales the armor inside the power, but the branch is chosen on the unscaled
    /// total. For example, 200 armor at 0.5 pen gives 0.8^1 = 0.8.
    /// </summary>
    public float DamageTakenMod(int additionalArmor, float armorPen) {
        int totalArmor = TotalArmor + additionalArmor;

        if (totalArmor <= 400) {
            return Mathf.Pow(.8f, totalArmor * (1f - armorPen) / 100);
        }

        return Mathf.Pow(.9f, (totalArmor + 447) * (1f - armorPen) / 100);
    }

    /// <summary>
    /// The fraction of damage blocked. For example, 200 armor gives 1 - 0.64 = 0.36.
    /// </summary>
    public float DamageResist(int additionalArmor) {
        return 1 - DamageTakenMod(additionalArmor, 0f);
    }

    /// <summary>
    /// Percent with at most one decimal, so 0.36 prints "36" and 0.4096 blocked prints "41".
    /// </summary>
    public string DamageResistString(int additionalArmor) {
        return (DamageResist(additionalArmor) * 100).ToString("0.#");
    }

    /// <summary>
    /// The no-flux armor bonus counts only while the flux charge count is exactly zero.
    /// </summary>
    public int TotalArmor { get { return armor + (fluxChargeSys.charges == 0 ? stats.noFlux_Armor : 0); } }

    /// <summary>
    /// Always reads the player character's skill table, even for AI ships. playerShipOnly adds the
    /// condition that this ship holds the player character.
    /// </summary>
    public bool HasSkill(int skillID, bool playerShipOnly) {
        return (!playerShipOnly || shipData.isPlayerCharacter) && PChar.Char.SK[skillID] == 1;
    }

    /// <summary>
    /// Ships and stations take different setup paths. The steps that later code reads (the
    /// transforms, the nebula flag, status and stats) come first. An early return when
    /// GameData.data is null, or for a player with no ship data, also skips creating the flux and
    /// barrier systems.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        tf = transform;
        weaponTrans = tf.Find("Weapons");
        weaponSlots = tf.Find("WeaponSlots");

        // Must come before GetShipModel below, because CalculateShipStats reads nebula to cut
        // scanner power.
        if(GameData.data != null && GameData.data.GetCurrentSector() != null) {
            if(GameData.data.GetCurrentSector().type == SectorType.Nebula) {
                nebula = true;
            }
        }

        if (GameData.data == null) {
            return;
        }

        // GetShipModel instantiates the model under this transform and CalculateShipStats reads
        // it, so it must be found before either runs.
        shipModelGO = transform.Find("ShipModel");

        // Setup Ship Stats
        status = new Status(this);
        // Status and stats must exist before GetShipModel, because ResetBaseStatsValues copies
        // stats.currEnergy and currShield out of the old instance.
        stats = new ShipStats(this);
        tempDmgBonus = new List<TempDmgBonus>();

        // Stations never go through GetShipModel. The heat arrays are sized here from the
        // station's own WeaponSlots, and StationSystem supplies the stats.
        if (CompareTag("Station")) { // If setting up a Station
            AIStationControl aIStationControl = GetComponent<AIStationControl>();
            Station station = transform.Find("DockingControl").GetComponent<DockingControl>().station;
            weaponSlotHeat = new float[weaponSlots.childCount];
            slotHeatCap = new int[weaponSlots.childCount];

            // Get Stats
            stats = StationSystem.GetStationStats(station, this);
            
            baseHP = stats.baseHP;
            currHP = baseHP;
            
            // Runs before CacheWeaponObjects and UpdateWeaponTurretStats, so the caches and turret
            // modifiers read the weapons present after installation.
            aIStationControl.InstallWeapons();

            loots = LootSystem.GenerateStationLoot(station);
            
            UpdateWeaponTurretStats();
            CacheWeaponObjects();
            shieldMatType = 0;
            shieldObjType = ObjectType.ShieldHitFX;
            ffSys = new FriendlyFireSystem(null, null, aIStationControl);
        } else { // If setting up a ship
            // Template that InstantiateTrails copies onto each thruster.
            trailBaseObj = ObjManager.GetObj("TrailFX");

            // The tag decides which controller is fetched. Exactly one of pc or aic is set, and
            // IsPlayer and IsAI depend on that.
            if (CompareTag("Player")) { // If player ship
                pc = GetComponent<PlayerControl>();
            } else {
                aic = GetComponent<AIControl>();
            }
            
            audioS = GetComponent<AudioSource>();
            
            cs = GetComponent<CargoSystem>();
            meleeControls = new List<MeleeWeaponControl>();

            if (pc != null) {
                playerUIControl = GameObject.FindGameObjectWithTag("PlayerUI").GetComponent<PlayerUIControl>(); // Get HP Bar Control
                // Makes the timed block in Update run roughly every 0.01 seconds for the player
                // instead of every 0.1, so energy, shield and UI refresh more often.
                updateTime = 0.01f;
                // Must precede GetShipModel, which reads shipData.shipModelID and the equipment
                // list.
                ValidateSpaceShipData(1);
                if(shipData == null) {
                    return; // invalid ship for some reason. Halt forward iteration of this function.
                }
                GetShipModel();
                // Copied from the save data after GetShipModel has rebuilt the stats and cargo
                // bonuses.
                cs.credits = GameData.data.credits;
                LoadAllWeapons(true);
                warpCooldown = stats.warpCooldownTime;
                UpdateWeaponTurretStats();
            } else {
                ValidateSpaceShipData(2);
                GetShipModel();
                LoadAllWeapons(false);

                if (aic.Char is PlayerFleetMember) {
                    Invoke("UpdateWeaponTurretStats", 0.01f); // a bit of delay needed so player fleets can install their equipment before
                } else {
                    UpdateWeaponTurretStats();
                }
            }
            
            // Ships get controller-based friendly fire; stations got a station-based one above.
            ffSys = new FriendlyFireSystem(aic, pc, null);
        }

        // Only set by now when a station (0) or a shield generator applied in CalculateShipStats
        // picked a material; -1 leaves shieldFXcolor at its default.
        if(shieldMatType >= 0) {
            shieldFXcolor = ColorSys.colShieldFX[shieldMatType];
        }

        // Charge count comes from the ship data, or 0 when there is none (the station path).
        fluxChargeSys = new ChargeSystem(this, shipData != null? shipData.powerChargeCount : 0, ChargeType.Flux);
        damageBarrier = new BufferSystem(this, 0);

        // The delay of 0.11 seconds lands after the 0.01 second invokes above, so saved active
        // equipment states are applied once installation has settled.
        InvokeGetAESaveStates(.11f);
    }

    /// <summary>
    /// Settles shipControlType (0 player, 1 AI, 2 station), creates HP bars and the minimap icon,
    /// and loads weapon sounds. The player branch returns early when there is no current sector,
    /// which skips everything after it.
    /// </summary>
    protected override void Start() {
        base.Start();

        if (transform.CompareTag("Player")) { // If classic player ship
            if (GameData.data.GetCurrentSector() == null) {
                return;
            }

            if (playerUIControl != null) {
                playerUIControl.UpdateUI();
            }

            CreateHPBar();
            shipControlType = 0;
            AdjustSounds();
            // Delayed so that the equipment and weapons installed during Awake are in place before
            // the cargo and space check removes anything.
            Invoke("VerifyShipCargoAndEquipment", .1f);
        } else { // If is AI exclusive
            
            // A non-player ship without AIControl is treated as a station (type 2), which changes
            // VerifyAggro, CreateMinimapIcon and Die.
            if (aic != null) {
                shipControlType = 1;
                                
                if (HPBar == null) {
                    CreateHPBar();
                }
            } else {
                shipControlType = 2;

                if (HPBar == null) {
                    CreateHPBar();
                }
            }
            
            // Dark sectors switch spotlights on for AI ships. TurnSpotlightsOnOff does nothing
            // when no spotlight is fitted.
            if(GameData.data.GetCurrentSector() != null) {
                if (GameData.data.GetCurrentSector().type == SectorType.PitchBlack) {
                    TurnSpotlightsOnOff(1);
                }
            }

            // Only player fleet AI ships get the cargo check; other AI ships skip it.
            if (aic != null && (aic.Char is PlayerFleetMember)) {
                Invoke("VerifyShipCargoAndEquipment", .1f);
            }
        }

        if (minimapIcon == null) {
            CreateMinimapIcon();
        }

        // Every child of weaponTrans is expected to carry a Weapon component here.
        for (int i = 0; i < weaponTrans.childCount; i++) { // Load all weapon charging sounds
            weaponTrans.GetChild(i).GetComponent<Weapon>().Load();
        }

        CallUpdateBar();
    }

	/// <summary>
	/// Only the player ship and mercenary AI restore saved active equipment states; other ships
	/// never schedule it.
	/// </summary>
	public void InvokeGetAESaveStates(float time) {
		if(pc || (aic && aic.Char is AIMercenaryCharacter)) {
			Invoke("GetActiveEquipmentSavedStates", time);
		}
	}

    /// <summary>
    /// For each inactive equipment marked saveState whose saved state is true, it calls
    /// ActivateDeactivate(false, null). Equipment that is already active is left alone.
    /// </summary>
    void GetActiveEquipmentSavedStates() {
        if (activeEquips != null) {
            for (int i = 0; i < activeEquips.Count; i++) {
                Equipment e = activeEquips[i].equipment;
                if (!activeEquips[i].active && activeEquips[i].saveState) {
                    if (shipData.GetAEState(e)) {
                        activeEquips[i].ActivateDeactivate(false, null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes remaining cooldowns into shipData under each saveCooldownID. An ID below 0 means the
    /// item's cooldown is not saved. Only buff-based active equipment is considered.
    /// </summary>
    public void SaveActiveEquipmentCooldowns() {
        if (activeEquips != null) {
            for( int i = 0; i < activeEquips.Count; i++) {
                if( activeEquips[i] is AE_BuffBased && activeEquips[i].saveCooldownID >= 0) {
                    float cooldown = (activeEquips[i] as AE_BuffBased).cooldownRemaining;
                    shipData.SaveAECooldown(activeEquips[i].saveCooldownID, cooldown);
                }
            }
        }

        if (passiveBuffs != null) {
            for (int i = 0; i < passiveBuffs.Count; i++) {
                if (passiveBuffs[i].saveCooldownID >= 0) {
                    float cooldown = (passiveBuffs[i] as PassiveBuff).cooldownRemaining;
                    shipData.SaveAECooldown(passiveBuffs[i].saveCooldownID, cooldown);
                }
            }
        }
    }

    /// <summary>
    /// Scheduled 0.01 seconds after passive buffs are added. It creates the buff object only for
    /// buffs that have none, so repeated calls do not duplicate them.
    /// </summary>
    public void InitializePassiveBuffs() {
        if (passiveBuffs != null) {
            for (int i = 0; i < passiveBuffs.Count; i++) {
                if(passiveBuffs[i].GetCurrBuffGO == null) {
                    passiveBuffs[i].InstantiateBuffGO(this.transform);
                }
            }
        }
    }

    /// <summary>
    /// Returns null when no buff has that id, since List.Find returns the default value.
    /// </summary>
    public PassiveBuff GetPassiveBuff(int id) {
        return passiveBuffs.Find(pb => pb.id == id);
    }

    /// <summary>
    /// Rebuilds or re-seeds the friendly fire system from the current controllers, for use after
    /// aic or pc change.
    /// </summary>
    public void RefreshFriendlyFireSystem() {
        if(ffSys == null) {
            ffSys = new FriendlyFireSystem(aic, pc, null);
        } else {
            ffSys.Setup(aic, pc);
        }
    }

    /// <summary>
    /// Builds a rich text summary: hull with resistance, then shield with recharge, or "-" when
    /// there is no base shield. The absorb figure shows the current pool, not the maximum, so it is
    /// left out while the pool is empty.
    /// </summary>
    public string GetShipBaseStats() {
        string writeStr = "";
        writeStr += ColorSys.mediumGray + Lang.Get(0, 399) + ": </color><b>" + baseHP.ToString("0") + "</b>";
        writeStr += ColorSys.gray + " (" + Lang.Get(5, 237, DamageResistString(0))+ ")";
        if (stats.baseShield > 0) {
            writeStr += ColorSys.mediumGray + "\n" + Lang.Get(5, 13) + ": </color><b>" + ColorSys.infoText3 + stats.baseShield.ToString("0.#") + "</color></b> (" + ColorSys.infoText3 + "<b>+" + stats.shieldRecharge.ToString("0.#") + "</b> " + Lang.Get(5, 147) + "</color>)";
            if (shieldAbsorb > 0) {
                writeStr += " (" + ColorSys.infoText3 + Lang.Get(5, 14) + " <b>" + shieldAbsorb.ToString("0.#") + "</b> " + Lang.Get(5, 158) + "</color>)";
            }
        } else {
            writeStr += ColorSys.mediumGray + "\n" + Lang.Get(5, 13) + ": </color> -";
        }
        return writeStr;
    }
    
    // Get Ship Model
    public void ValidateSpaceShipData(int mode) {
        // Mode 1 binds the player's save data; any other value binds the AI character's.
        // energyMmt.level is pointed at the same int array as shipData.energyLevels, so energy
        // level changes are stored straight into the save data. Missing arrays are created with
        // three entries.
        if(mode == 1) { // Player ship load init
            shipData = GameData.data.spaceShipData;
            if(shipData.energyLevels == null) {
                shipData.energyLevels = new int[3];
            } 
            energyMmt.level = shipData.energyLevels; // Use the same array in all active scripts
            cs.cargo = shipData.cargo;
            shipData.VerifyWeaponSlots();
        } else { // AI load init
            if(aic.Char.shipData != null) {
                shipData = aic.Char.shipData;
                cs.cargo = shipData.cargo; // make sure the same pointer is being accessed
                shipData.VerifyWeaponSlots();
            } else {
                // A fresh SpaceShipData is stored back on the character, so later loads of this AI
                // reuse it. In this branch cs.cargo is not rebound and VerifyWeaponSlots is not
                // called.
                shipData = new SpaceShipData();
                aic.Char.shipData = shipData; // make sure the ships are assigned to the fleets
            }
            if (shipData.energyLevels == null) {
                shipData.energyLevels = new int[3];
            }
            energyMmt.level = shipData.energyLevels; // Use the same array in all active scripts
            
            // Runs after shipData is bound and before the credits copy.
            aic.ConfigureAI();
            cs.credits = aic.Char.credits; // Cargo System credits use the same pointer as the Base Character credits.
            
        }
    }

    /// <summary>
    /// Rebuilds the model and everything derived from it. It resets stats, removes the root
    /// colliders, destroys the old model, instantiates ShipModel prefab N (IDs of 0 or below become
    /// 1, and "D2" pads 7 to "07"), copies the model's collider to the root, then runs
    /// CalculateShipStats. Stats and colliders are only valid after this call.
    /// </summary>
    public void GetShipModel() {
        bool activateCollider = true;
        if(pc) {
            // The player ship's new collider starts disabled while the docking UI reports the
            // player as docked.
            activateCollider = !GameObject.FindGameObjectWithTag("MainCanvas").transform.Find("StationDocking").GetComponent<DockingUI>().playerDocked;
        }
        
        // Reset Base Stats Values
        ResetBaseStatsValues();

        // Destroy is deferred by Unity to the end of the frame, so old and new colliders coexist
        // until then.
        Collider[] colliders = GetComponents<Collider>();
        foreach (Collider c in colliders) {
            Destroy(c);
        }

        int id = shipData.shipModelID;
        if (id <= 0) {
            id = 1;
        }

        // Old model children are destroyed with the same deferral.
        for (int i = 0; i < shipModelGO.childCount; i++) {
            Destroy(shipModelGO.GetChild(i).gameObject);
        }

        hasMelee = false;

        // The low-HP damage effect belongs to the old model and is removed before the new one is
        // created.
        if(shipDmgGO) {
            shipDmgGO.GetComponent<EffectBuff>().DestroyGOs();
            Destroy(shipDmgGO);
        }

        GameObject model = Instantiate(ObjManager.GetShip("Ship Models/ShipModel" + id.ToString("D2")), shipModelGO);
        model.name = "ShipModel" + id.ToString("D2");

        model.transform.localScale = new Vector3(1, 1, 1);
        model.transform.localEulerAngles = new Vector3(0, 0, 0);
        
        // Get Thruster Scale;
        
        thrusterMatIndex = -1;

        // The first thruster's scale is the base that ShowThrusterFX stretches along z. A model
        // with no thrusters falls back to Vector3.one.
        thrusters = model.transform.Find("Thrusters");
        thrusterScale = thrusters.childCount > 0 ? thrusters.GetChild(0).localScale : Vector3.one;
        thrusterZScale = thrusterScale.z;
        
        // The heat arrays are recreated at the new slot count, which also resets all heat to 0.
        int numSlots = model.transform.Find("WeaponSlots").childCount;
        weaponSlotHeat = new float[numSlots];
        slotHeatCap = new int[numSlots];

        // Setup Weapon Trans
        Transform frontPos = model.transform.Find("FrontPos");

        // Weapons are anchored at FrontPos when the model has one, otherwise at the first weapon
        // slot's position.
        if(frontPos) {
            weaponTrans.localPosition = frontPos.localPosition;
        } else {
            weaponTrans.localPosition = model.transform.Find("WeaponSlots").GetChild(0).localPosition;
        }

        // Only MeshCollider, CapsuleCollider and BoxCollider are copied to the root. Each copy is
        // enabled according to activateCollider and the model's own collider is destroyed
        // (deferred).
        Collider col = model.GetComponent<Collider>();

        if (col.GetType() == typeof(MeshCollider)) {
            MeshCollider m = gameObject.AddComponent<MeshCollider>();
            MeshCollider cm = model.GetComponent<MeshCollider>();
            m.convex = cm.convex;
            m.sharedMesh = cm.sharedMesh;
            m.enabled = activateCollider;
            Destroy(cm);
        }

        if(col.GetType() == typeof(CapsuleCollider)) {
            CapsuleCollider c = gameObject.AddComponent<CapsuleCollider>();
            CapsuleCollider cc = model.GetComponent<CapsuleCollider>();
            c.center = cc.center;
            c.radius = cc.radius;
            c.height = cc.height;
            c.direction = cc.direction;
            c.enabled = activateCollider;
            Destroy(cc);
        }

        if (col.GetType() == typeof(BoxCollider)) {
            BoxCollider c = gameObject.AddComponent<BoxCollider>();
            BoxCollider cc = model.GetComponent<BoxCollider>();
            c.center = cc.center;
            c.size = cc.size;
            c.enabled = activateCollider;
            Destroy(cc);
        }

        // Moves the model's weapon slots under weaponSlots and recomputes every stat for the new
        // model.
        CalculateShipStats(model.GetComponent<ShipModel>());

        CarrierControl carrierControl = transform.GetComponent<CarrierControl>();
        if (carrierControl) {
            if (model.transform.Find("Hangar")) {
                carrierControl.hangar = model.transform.Find("Hangar");
            }
        }

        // save model width before changing rotation
        Vector3 rot = transform.eulerAngles;
        // col still refers to the model's collider, which stays usable this frame because Destroy
        // is deferred. Rotation is zeroed so the world bounds along x give the unrotated width.
        transform.eulerAngles = new Vector3(0, 0, 0);
        stats.modelWidth = col.bounds.size.x;
        transform.eulerAngles = rot;
    }

    /// <summary>
    /// Replaces the root collider with a copy of the collider on the first child of the third
    /// child, for mesh and capsule shapes only.
    /// </summary>
    private void GetStationModelCollider() {
        Collider col = transform.GetComponent<Collider>();
        if (col != null) {
            Destroy(col);
        }

        if (tf.GetChild(2).GetChild(0).GetComponent<Collider>().GetType() == typeof(MeshCollider)) {
            MeshCollider m = this.gameObject.AddComponent<MeshCollider>();
            MeshCollider cm = transform.GetChild(2).GetChild(0).GetComponent<MeshCollider>();
            m.convex = cm.convex;
            m.sharedMesh = cm.sharedMesh;
            Destroy(cm);
        }

        if (tf.GetChild(2).GetChild(0).GetComponent<Collider>().GetType() == typeof(CapsuleCollider)) {
            CapsuleCollider c = this.gameObject.AddComponent<CapsuleCollider>();
            CapsuleCollider cc = transform.GetChild(2).GetChild(0).GetComponent<CapsuleCollider>();
            c.center = cc.center;
            c.radius = cc.radius;
            c.height = cc.height;
            c.direction = cc.direction;
            Destroy(cc);
        }
    }

    // Equipment functions
    public sbyte GetLeastUsedWeaponSlot(float spaceNeeded, ShipModelData rawModelData, int pdTurretMode) {
        // Picks the slot with the least used space among the slots that still fit spaceNeeded. A
        // slot space of 0 counts as unlimited, and a maxInstalledWeapons of 0 means no count
        // limit. pdTurretMode -1 allows only non-PD slots, 0 allows any slot, and 1 allows only PD
        // slots.
        Transform wpSlots = weaponSlots;
        if (rawModelData != null && rawModelData.weaponSlotsGO != null) {
            wpSlots = rawModelData.weaponSlotsGO;
        }

        sbyte index = -1;
        float usedSpace;
        float modelSpace;
        // Start value 100: a slot already using 100 or more is never picked, and on a tie the
        // lower index wins. For example, used spaces 4, 2, 2 pick slot 1.
        float currSpace = 100f;
        
        for(sbyte i = 0; i < wpSlots.childCount; i++) {
            usedSpace = shipData.GetSpaceUsedOnWeaponSlot(i);
            modelSpace = (rawModelData != null ? rawModelData : stats.modelData).GetWeaponSlotSpace(i);

            if(modelSpace == 0 || modelSpace >= usedSpace + spaceNeeded) {
                WeaponTurret wt = wpSlots.GetChild(i).GetComponent<WeaponTurret>();
                bool isPdTurret = wt && wt.IsPDTurret;

                if (wt == null || wt.maxInstalledWeapons == 0 || shipData.GetQntInstalledWeaponsOnSlot(i) < wt.maxInstalledWeapons) {
                    if ((pdTurretMode == -1 && !isPdTurret) || (pdTurretMode == 0 || (pdTurretMode == 1 && isPdTurret))) {
                        if (usedSpace < currSpace) {
                            index = i;
                            currSpace = usedSpace;
                        }
                    }
                }
            }
        }

        // When no slot fits, slot 0 is returned, not -1.
        if (index == -1) {
            return 0;
        }

        return index;
    }
    
    /// <summary>
    /// Works on whatever weaponTurrets currently holds, so CacheWeaponObjects or an equivalent fill
    /// must come first.
    /// </summary>
    public void UpdateWeaponTurretStats() { // Recalculate all weapon Turret up mods
        for (int i = 0; i < weaponTurrets.Count; i++) {
            weaponTurrets[i].UpdateWeaponStatsModifier();
        }
    }

    public void LoadAllWeapons(bool playerControlled) {
        if (playerControlled) {
            pc.InstallWeapons(); // Loads the weapons from the Ship object to the prefab.
        } else {
            aic.InstallWeapons();
        }
    }

    /// <summary>
    /// weapons gets one entry per weaponTrans child. weaponTurrets keeps only the slots that have a
    /// WeaponTurret component.
    /// </summary>
    public void CacheWeaponObjects() {
        weapons = new List<Weapon>();
        Weapon w;
        // Caches weapon scripts for easier use later
        for (int i = 0; i < weaponTrans.childCount; i++) {
            w = weaponTrans.GetChild(i).GetComponent<Weapon>();
            weapons.Add(w);
        }

        weaponTurrets = new List<WeaponTurret>();
        WeaponTurret wt;
        // Caches weapon turret scripts for easier use later
        for (int i = 0; i < weaponSlots.childCount; i++) {
            wt = weaponSlots.GetChild(i).GetComponent<WeaponTurret>();
            if (wt != null) {
                weaponTurrets.Add(wt);
            }
        }
    }

    /// <summary>
    /// Retargets and alerts allies only when the aggro table reports a change and the dealer is not
    /// already the target. AI ships and stations each use their own controller.
    /// </summary>
    void VerifyAggro(Transform dmgDealer, float dmg) {
        if (aic) {
            if (aic.aggro.Add(dmgDealer, dmg)) {
                if (aic.target != dmgDealer) {
                    aic.SetNewTarget(dmgDealer, false);
                    aic.BroadcastSignal("UnderAttack", dmgDealer);
                }
            }
        }
        if (shipControlType == 2) {
            AIStationControl aisc = GetComponent<AIStationControl>();
            if (aisc.aggro.Add(dmgDealer, dmg)) {
                if (aisc.target != dmgDealer) {
                    aisc.SetTarget(dmgDealer);
                    aisc.BroadcastSignal("UnderAttack", dmgDealer);
                }
            }
        }
    }

    // Apply Damage
    public override void Apply_Damage(float dmg, TDamage tDmg, DamageType dmgType, Vector3 point, SpaceShip dmgDealer, WeaponImpact impact) {
        // Order matters: crit, mass, armor (or repair cost), player-level defense, barrier, then
        // either the hull or the absorb pool and shield. Each later step works on the output of
        // the earlier ones.
        if (HPBar == null) { CreateHPBar(); } // Failsafe in case the HP Bar didn't spawn last frame

        // Text size is reset on every hit and only raised by a crit.
        dmgTextSize = textDmgNormal;

        // Range(1, 101) returns 1 to 100, so critChance 25 crits on 25 rolls out of 100.
        if (tDmg.critChance > 0 && UnityEngine.Random.Range(1, 101) <= tDmg.critChance) {
            dmg *= tDmg.critDmgBonus;
            dmgTextSize = textDmgBig;
        }

        // Mass killer weapons use the stronger 0.055 factor. Mass supremacy on this ship uses 0.03
        // and does not apply to point defense hits.
        if (tDmg.massKiller || (stats.massSupremacy && !tDmg.pointDefense)) {
            dmg *= MassDamageMod(tDmg.massKiller ? 0.055f : 0.03f);
        }

        // Repairs skip armor and are divided by repairCost instead, so a repairCost of 2 halves
        // healing.
        if (dmgType != DamageType.Repair) {
            dmg *= DamageTakenMod(0, tDmg.armorPen);
        } else {
            dmg /= stats.repairCost;
        }

        // Extra defense applies only to non-player targets with an AIControl, level 10 or higher,
        // that outlevel the player. For example, AI level 30 against player level 20 gives 0.1, so
        // damage is multiplied by 0.9. The cap of 0.8 is reached at a gap of 80 levels.
        if (dmgDealer != null && dmgType != DamageType.Repair && !transform.CompareTag("Player")) {
            if (dmgDealer.pc != null && aic) { // Extra defense bonus if is hit by a player
                float extraDefense = 0;
                if (aic.Char.level >= 10) {
                    if (aic.Char.level > PChar.Char.level) {
                        extraDefense = (aic.Char.level - PChar.Char.level) * 0.01f;
                        if (extraDefense > 0.8f) {
                            extraDefense = 0.8f;
                        }
                    }
                }
                dmg *= 1f - extraDefense;
            }
            // Aggro gets the damage after armor and level defense, but before barrier and shields.
            VerifyAggro(dmgDealer.transform, dmg);
        }
        
        // The barrier soaks damage before shields and hull; repairs go past it.
        if (dmgType != DamageType.Repair) dmg = damageBarrier.Apply(dmg);

        // Because && binds tighter than ||, this reads as (IgnoreShields or no shield) and not
        // ShieldsOnly, or Repair. ShieldsOnly damage against an empty shield therefore continues
        // below and drains energy.
        if ((dmgType == DamageType.IgnoreShields || stats.currShield <= 0) && dmgType != DamageType.ShieldsOnly || dmgType == DamageType.Repair) {
            base.Apply_Damage(dmg, TDamage.baseNone, dmgType, point, dmgDealer, impact);
            // Add Screen Shake
            if (playerUIControl != null && dmgType != DamageType.Repair) {
                pc.ScreenShake(dmg);
            }

            return;
        }
        
        // Shield was hit by the damage ...
        if (stats.currShield > 0) {
            // The base hit FX also plays when ShowShieldFX reports true. Otherwise it plays only
            // for impact modes of 1 or below and mode 4.
            if (ShowShieldFX(point, impact.mode)) {
                ShowFX(point, impact.mode, false);
            } else {
                if (impact.mode <= 1 || impact.mode == 4) {
                    ShowFX(point, impact.mode, false);
                }
            }
            // For example, with a pool of 10: a 25 damage hit leaves 15 and empties the pool; a 6
            // damage hit leaves 4 in the pool and 0 damage, which returns just below.
            if (shieldAbsorb > 0) {
                if (dmg >= shieldAbsorb) {
                    dmg -= shieldAbsorb;
                    shieldAbsorb = 0;
                } else {
                    shieldAbsorb -= dmg;
                    dmg = 0;
                }
            }
        }

        if (dmg <= 0) {
            return;
        }

        // Hits by player mercenaries that guard the player count as player damage for kill
        // rewards; only the shield's part is counted here (Entity counts the hull's part).
        if (dmgDealer != null && dmgType != DamageType.Repair) {
            if (dmgDealer.IsAI && dmgDealer.AIControl is AIMercenary && (dmgDealer.AIControl as AIMercenary).isGuardingPlayer) {
                dmgByPlayer += Mathf.Min(dmg, stats.currShield);
            } else if (dmgDealer.IsPlayer) {
                dmgByPlayer += Mathf.Min(dmg, stats.currShield);
            }
        }

        // Add Screen Shake
        if (playerUIControl != null) {
            if (dmgType != DamageType.Repair) {
                pc.ScreenShake(dmg);
            }
        }

        // Below 5 damage the text uses "#.#", so 0.5 shows as ".5". From 5 up it is rounded to a
        // whole number.
        string dmgTextWriteType = "#.#";
        float extraDmg = 0;

        // The shield takes the whole hit; floating text type 2 is used for shield damage.
        if (dmg <= stats.currShield) {
            stats.currShield -= dmg;
            if (dmg >= 5) {
                dmgTextWriteType = "0";
            }
            if (hpBarControl != null) {
                if (impact.textMode == (int)ImpactTextMode.Persistent) {
                    hpBarControl.ShowPersistFloatingText(dmg, 2, dmgDealer, dmgTextSize);
                } else {
                    hpBarControl.ShowFloatingText("<size=" + dmgTextSize + ">" + dmg.ToString(dmgTextWriteType) + "</size>", 2);
                }
            }
        } else {
            if (stats.currShield > 0 && hpBarControl != null) {
                if (impact.textMode == (int)ImpactTextMode.Persistent) {
                    hpBarControl.ShowPersistFloatingText(stats.currShield, 2, dmgDealer, dmgTextSize);
                } else {
                    hpBarControl.ShowFloatingText("<size=" + dmgTextSize + ">" + stats.currShield.ToString(".#") + "</size>", 2);
                }
            }

            // For example, shield 30 and damage 50 show 30, leave 20 extra and empty the shield.
            // The 5 second shieldCooldown then blocks recharge.
            extraDmg = dmg - stats.currShield;
            stats.currShield = 0;
            shieldCooldown = 5f;
        }

        // Overflow reaches the hull through the base with TDamage.baseNone, so crit and armor data
        // are not passed a second time.
        if (extraDmg > 0 && dmgType != DamageType.ShieldsOnly) {
            base.Apply_Damage(extraDmg, TDamage.baseNone, dmgType, point, dmgDealer, impact);
        } else {
            // ShieldsOnly overflow drains energy instead of hull, clamped at 0, shown as text type
            // 8 with an energy hit effect.
            if (dmgType == DamageType.ShieldsOnly) {
                dmgTextWriteType = "#.#";
                if (extraDmg >= 2) {
                    dmgTextWriteType = "0";
                }
                stats.currEnergy -= extraDmg;
                if (stats.currEnergy < 0) {
                    stats.currEnergy = 0;
                }
                if (hpBarControl != null) {
                    if (impact.textMode == (int)ImpactTextMode.Persistent) {
                        hpBarControl.ShowPersistFloatingText(extraDmg, 8, dmgDealer, dmgTextSize);
                    } else {
                        hpBarControl.ShowFloatingText("<size=" + dmgTextSize + ">" + extraDmg.ToString(dmgTextWriteType) + "</size>", 8);
                    }
                }
                ShowEnergyFX(point);
            }
            // Only this branch refreshes the bar here; the hull branch relies on the base call.
            CallUpdateBar();
        }
    }

    /// <summary>
    /// Forwards the impact to every melee control collected from the model's Melee node in
    /// CalculateShipStats.
    /// </summary>
    protected override void VerifyMeleeDamage(Entity target, Vector3 point, float impactForce) {
        if (meleeControls == null) {
            return;
        }
        for (int i = 0; i < meleeControls.Count; i++) {
            meleeControls[i].VerifyImpactAttack(target, point, impactForce);
        }
    }

    /// <summary>
    /// Dealing impact damage breaks any active cloak.
    /// </summary>
    public override void AfterDealingImpactDamage() {
        RemoveCloak();
    }

    // Per frame
    void Update() {
        // shieldCooldown counts real time every frame, while the other timers below advance only
        // in the timed block.
        if (shieldCooldown > 0) {
            shieldCooldown -= Time.deltaTime;
        }

        // Updates Bars
        timeCount -= Time.deltaTime;
        if (timeCount <= 0) {
            // tempTime is the real time since the last run: the interval plus the overshoot. For
            // example, updateTime 0.1 with timeCount at -0.02 gives 0.12. All rates below are per
            // second and are multiplied by it.
            tempTime = updateTime + (timeCount * -1);

            // Consume energy if boosting
            if (speedBoosting) {
                // If the energy left cannot pay this tick's boost cost, boosting stops and no
                // energy is taken.
                if (stats.currEnergy > energyMmt.SpeedBoosterCost(stats) * tempTime) {
                    stats.currEnergy -= energyMmt.SpeedBoosterCost(stats) * tempTime;
                } else {
                    speedBoosting = false;
                }
            }

            // Generate Energy
            stats.currEnergy += EnergyBalance() * tempTime;
            if (stats.currEnergy > stats.baseEnergy) {
                stats.currEnergy = stats.baseEnergy;
            }
            if (stats.currEnergy < 0) {
                stats.currEnergy = 0;
            }

            // Recharge Shields
            float shield = stats.baseShield * energyMmt.valueMod(1);
            if (stats.shieldRecharge > 0 && stats.currShield < shield && shieldCooldown <= 0) {
                stats.currShield += stats.shieldRecharge * energyMmt.valueMod(1) * tempTime;
                CallUpdateBar(); // Updates shield bar while recharging
            }

            if (stats.currShield > shield) {
                stats.currShield = shield;
            }

            if (stats.currShield < 0) {
                stats.currShield = 0;
            }

            // Refills at stats.shieldAbsorb per second, scaled by the same energy modifier. For
            // example, an absorb of 10 at modifier 1 refills from empty in one second.
            if (stats.shieldAbsorb > 0 && shieldAbsorb < stats.shieldAbsorb * energyMmt.valueMod(1)) {
                shieldAbsorb += stats.shieldAbsorb * energyMmt.valueMod(1) * tempTime;
                if (shieldAbsorb > stats.shieldAbsorb * energyMmt.valueMod(1)) {
                    shieldAbsorb = stats.shieldAbsorb * energyMmt.valueMod(1);
                }
            }

            // The player warning fires once, on the tick where the last positive cooldown drops to
            // 0 or below, and only if the ship has warp distance.
            if (warpCooldown > 0 || towWarpCooldown > 0) {
                if (warpCooldown > 0) {
                    warpCooldown -= tempTime;
                }
                if (towWarpCooldown > 0) {
                    towWarpCooldown -= tempTime;
                }
                if(pc && warpCooldown <= 0 && towWarpCooldown <= 0 && stats.warpDistance > 0) {
                    string text = Lang.Get(0, 139) + " " + Lang.Get(0, 141) + "!";
                    InfoPanelControl.inst.ShowWarning(text, 5);
                }
            }

            if (rollCooldown > 0) {
                rollCooldown -= tempTime;
            }

            if (playerUIControl) {
                playerUIControl.UpdateUI(); // Updates Player UI
            }

            // Reset to the plain interval; the overshoot was already counted in tempTime.
            timeCount = updateTime;
        }

        // Ran at a slow frequency
        slowUpdateTime -= Time.deltaTime;
        if(slowUpdateTime <= 0) {
            // Movement is kept on the y = 0 plane.
            if(tf.position.y != 0) { // If ship is not "on the rails" ...
                Vector3 v = tf.position;
                v.y = 0;
                tf.position = v;
            }

            // Below 40% HP the damage effect strength rises from 0 to 1. For example, 20% HP gives
            // 1 - 0.5 = 0.5, and 0 HP gives 1. Above 40% an existing effect is told to end.
            float hpPerc = currHP / baseHP;

            if (hpPerc <= .4f) {
                if(shipDmgGO == null) {
                    shipDmgGO = Instantiate<GameObject>(ObjManager.GetObj("Buffs/ShipDamage"), transform);
                }

                shipDmgGO.GetComponent<EffectBuff>().Set(1f - (hpPerc / 0.4f));
                
            } else if(shipDmgGO != null) {
                shipDmgGO.GetComponent<EffectBuff>().End();
            }
            slowUpdateTime = 0.33f;
        }

        // Ran every 5 seconds
        fiveSecCount -= Time.deltaTime;
        if (fiveSecCount <= 0) {
            Per5SecondEffects();
            fiveSecCount = 5;
        }

        // An active roll advances every frame; Roll(0) never starts a new one.
        if (rolling != 0) {
            Roll(0);
        }

        transform.position = new Vector3(transform.position.x, 0, transform.position.z); // Make sure Y position is always 0 to avoid bugs.
    }

    // Per physics step
    void FixedUpdate() {
        // Keeps the forward velocity and scales the sideways part by 1 - 0.25 × stabilization.
        // Stabilization 1 keeps 75% of the sideways speed each physics step; the cap of 2 keeps at
        // least half.
        if (stats.stabilization > 0 && allowStabilizer && rolling == 0) {
            rb.velocity = ForwardVelocity() + RightVelocity() * (1f - (stats.stabilization * 0.25f));
        }
        
        // Lean from yaw changes is only applied while not rolling, since Roll drives the model's z
        // angle itself.
        if (rolling == 0 && shipModelGO != null) {
            if(tf.eulerAngles.y != lastYRotation) {
                float dif = lastYRotation - tf.eulerAngles.y;
                // Lean comes only from small yaw changes under 10 degrees, so a jump across 0/360
                // does not add a huge lean; the difference, clamped to 1 degree, adds twice its size.
                if (dif < 10 && dif > -10) {
                    if(dif > 1) {
                        dif = 1;
                    }
                    if(dif < -1) {
                        dif = -1;
                    }
                    leanValue += dif * 2;
                }
                if (leanValue > maxLeanValue) {
                    leanValue = maxLeanValue;
                }
                if (leanValue < -maxLeanValue) {
                    leanValue = -maxLeanValue;
                }
            }
            
            lastYRotation = tf.eulerAngles.y;

            // Lean eases back toward 0 at leanCorretion degrees per second: 50 for classes up to
            // 4, 500 above.
            if (leanValue > 0) {
                leanValue -= Time.deltaTime * leanCorretion;
                Vector3 modelAngles = shipModelGO.eulerAngles;
                modelAngles.z = leanValue;
                shipModelGO.eulerAngles = modelAngles;
            }

            if (leanValue < 0) {
                leanValue += Time.deltaTime * leanCorretion;
                Vector3 modelAngles = shipModelGO.eulerAngles;
                modelAngles.z = leanValue;
                shipModelGO.eulerAngles = modelAngles;
            }
        }

        // Weapon slots copy the model's tilt so turrets lean with it.
        if (shipModelGO != null) {
            weaponSlots.eulerAngles = shipModelGO.eulerAngles;
        }

        // fixedTimeCount starts at 0, so cooling runs on the first physics step and then every
        // second step.
        fixedTimeCount--;
        if(fixedTimeCount <= 0) {
            // Weapon Cooling
            for (int i = 0; i < weaponSlotHeat.Length; i++) {
                // The overheat check runs before this step's cooling. With a cap of 10, heat of 9
                // or more triggers it.
                if (weaponSlotHeat[i] >= slotHeatCap[i] - 1) {
                    WeaponSlotOverheat(i);
                }
                if (weaponSlotHeat[i] > 0) {
                    // Each cooling pass removes weaponCooling × 0.04 heat; heat is floored at 0.
                    weaponSlotHeat[i] -= stats.weaponCooling * .04f; // Base value 0.04
                }
                if (weaponSlotHeat[i] < 0) {
                    weaponSlotHeat[i] = 0;
                }
            }

            // Pitch and roll of the root are cleared, leaving only yaw.
            tf.eulerAngles = new Vector3(0, tf.eulerAngles.y, 0);
            fixedTimeCount = 2;
        }

        // Clamp the velocity with a smooth change.
        float maxSpeed = stats.maxSpeed * energyMmt.valueMod(2) * GetFluxBonus(0);
        float boostMultiplier = stats.speedBoost * GetFluxBonus(1);

        if (maxSpeed < stats.maxSpeed) {
            maxSpeed = stats.maxSpeed;
            boostMultiplier = 0;
        }

        // AI ships with no target cruise at their character's travel speed factor.
        if(aic && aic.target == null) {
            maxSpeed *= aic.Char.travelSpeed;
        }

        // Boosting raises the cap by 1 + boost. A roll allows 15% over the normal cap.
        if (speedBoosting) {
            rb.velocity = Vector3.ClampMagnitude(rb.velocity, (maxSpeed) * (1 + boostMultiplier));
        } else {
            rb.velocity = Vector3.ClampMagnitude(rb.velocity, maxSpeed * (rolling != 0 ? 1.15f : 1));
        }

        // When not boosting, trails shorten by 0.01 seconds per physics step and stop emitting
        // once at 0.02 or less.
        if (!speedBoosting && trailObjs != null && trailObjs.Length > 0 && trailObjs[0] != null) {
            for (int t = 0; t < trailObjs.Length; t++) {
                trailObjs[t].time -= 0.01f;
                if(trailObjs[t].time <= 0.02f) {
                    trailObjs[t].emitting = false;
                }
            }
        }
    }

    // Action every 5 seconds
    void Per5SecondEffects() {
        // The player counts as docked only while Inventory reports being in a station; this only
        // blocks the negative current-HP drain.
        bool playerDocked = false;
        if (pc != null  && Inventory.instance.inStation) {
            playerDocked = true;
        }
        
        // Regen health
        if(currHP < baseHP && stats.hpRegen != 0) {
            // Flat regen is a fraction of max HP divided by repairCost. For example, baseHP 1000,
            // hpRegen 0.01 and repairCost 1 give +10 every 5 seconds.
            float bonus = (baseHP * stats.hpRegen) / stats.repairCost;
            currHP += bonus;
            if(currHP > baseHP) {
                currHP = baseHP;
            }
            if(hpBarControl != null) {
                hpBarControl.ShowFloatingText("<size=16>" + bonus.ToString("0") + "</size>", 4);
                CallUpdateBar();
            }
        }
        // Current HP Based regeneration / damage (either positive or negative)
        if (stats.hpRegenCurrentBased > 0 || (!playerDocked && stats.hpRegenCurrentBased < 0)) {
            // Truncated to a whole number. For example, currHP 500 at -0.02 gives -10. Only gains
            // are capped at baseHP, and negative results are shown as positive numbers with text
            // type 1.
            float bonus = (int)((currHP * stats.hpRegenCurrentBased) / stats.repairCost);
            if(bonus != 0) {
                currHP += bonus;
                if (currHP > baseHP) {
                    currHP = baseHP;
                }
                int type = 4; // Green color (HP gain) by default
                if(stats.hpRegenCurrentBased < 0) {
                    type = 1;
                    bonus *= -1;
                }
                if (hpBarControl != null) {
                    hpBarControl.ShowFloatingText("<size=16>" + bonus.ToString("0") + "</size>", type);
                    CallUpdateBar();
                }
            }
        }
        // Current HP based Shield Recharge
        if (stats.shieldRechargeHPBased != 0 && shieldCooldown <= 0) {
            // Adds currHP × the factor to the shield, capped at the energy-scaled maximum, and
            // waits for the shield cooldown like normal recharge.
            float s = stats.baseShield * energyMmt.valueMod(1);
            if (stats.currShield < s) {
                float bonus = currHP * stats.shieldRechargeHPBased;
                stats.currShield += bonus;
                if (stats.currShield > s) {
                    stats.currShield = s;
                }
                if (hpBarControl != null) {
                    hpBarControl.ShowFloatingText("<size=16>" + bonus.ToString("0") + "</size>", 2);
                    CallUpdateBar();
                }
            }
        }
    }

    /// <summary>
    /// Every weapon mounted on the slot gets Overheat(3). The player also sees the slot blink, a
    /// tutorial, and a cursor lock of 3.
    /// </summary>
    void WeaponSlotOverheat(int slotIndex) {
        for (int i = 0; i < weapons.Count; i++) {
            if(weapons[i].weaponSlotIndex == slotIndex) {
                weapons[i].Overheat(3);
            }
        }

        if (playerUIControl) {
            playerUIControl.BlinkHeatSlot(slotIndex, 3);
            PChar.ShowTutorial(14);
        }
        if (pc) {
            pc.SetCursor(5);
            pc.lockCursorTime = 3;
        }
    }

    // ==================================================================================
    public Vector3 ForwardVelocity() {
        // The velocity projected on the ship's forward axis; RightVelocity does the same on the
        // right axis, and FixedUpdate's stabilizer uses both.
        return tf.forward * Vector3.Dot(rb.velocity, tf.forward);
    }

    public Vector3 RightVelocity() {
        return tf.right * Vector3.Dot(rb.velocity, tf.right);
    }

    /// <summary>
    /// mode is a signed throttle. Acceleration is floored at 1.5, and reverse uses a fifth of it.
    /// Forward thrust releases the brake. A reverse input under -0.9 brakes with drag while local
    /// forward speed is over 1, and otherwise reverses without drag.
    /// </summary>
    public void Accelerate(float mode) {
        if (rb == null) {
            return;
        }

        float accel = stats.acceleration * energyMmt.valueMod(2);
        if (accel <= 1.5f) { // Failsafe case ship Accel is below 1.5f for some reason
            accel = 1.5f;
        }

        if (mode < 0) {
            accel /= 5;
        }

        if (speedBoosting) {
            rb.AddForce(mode * tf.forward * accel * (1 + stats.speedBoost));
        } else {
            rb.AddForce(mode * tf.forward * accel);
        }

        if (mode > 0) {
            Break(0);
        }

        // break
        if (mode < -0.9f) {
            if (tf.InverseTransformDirection(rb.velocity).z > 1f) {
                Break(1);
            } else {
                Break(0);
            }
        }
    }

    /// <summary>
    /// Mode 1 sets drag to breakDragValue (2 to 4) scaled by the engine level; any other mode sets
    /// drag to 0.
    /// </summary>
    public void Break(int mode) {
        if (rb == null) {
            return;
        }
        
        if (mode == 1) { // enters break mode
            SetDrag(stats.breakDragValue * energyMmt.valueMod(2));
        } else {
            SetDrag(0);
        }
    }

    /// <summary>
    /// During a roll, strafing gets triple force with no engine check. Otherwise the engines must
    /// not be off (-3), and the ship leans against the strafe direction within maxLeanValue.
    /// </summary>
    public void Strafe(float mode) {
        if (rolling != 0) {
            rb.AddForce(tf.right * stats.strafeSpeed * 3f * mode * energyMmt.valueMod(2));
        } else {
            if (energyMmt.level[2] > -3) {
                rb.AddForce(tf.right * stats.strafeSpeed * mode * energyMmt.valueMod(2));
                if (maxLeanValue > 0) {
                    leanValue += Time.deltaTime * 10 * stats.strafeSpeed * energyMmt.valueMod(2) * -mode;
                    if (leanValue > maxLeanValue) {
                        leanValue = maxLeanValue;
                    }
                    if (leanValue < -maxLeanValue) {
                        leanValue = -maxLeanValue;
                    }
                }
            }
        }
    }

    public void Turn(Quaternion targetRotation) {
        // Degrees per frame are Δt × turnSpeed × 5 × crew efficiency 1, with a floor of 2 degrees
        // per second. For example, turnSpeed 4 at efficiency 1 turns 20 degrees per second.
        float turnMod = Time.deltaTime * stats.turnSpeed * 5 * crew.efficiency[1];
        if (turnMod < Time.deltaTime * 2) {
            turnMod = Time.deltaTime * 2;
        }
        tf.rotation = Quaternion.RotateTowards(tf.rotation, targetRotation, turnMod);
    }

    /// <summary>
    /// Starting a roll needs canRoll, no roll in progress, engines on, more than 8 energy and no
    /// cooldown. It costs 8 energy and sets a 1.5 second cooldown.
    /// </summary>
    public void Roll(int side) {
        if (!stats.canRoll) {
            return;
        }

        if (side != 0 && rolling == 0 && energyMmt.level[2] > -3) {
            if(stats.currEnergy <= 8 || rollCooldown > 0) {
                return;
            }
            
            rolling = side;
            stats.currEnergy -= 8;
            rollCooldown = 1.5f;
        }

        // With rolling at 1 the lean speed is 850 - 2 × lean degrees per second: 850 at the start,
        // 130 at 360. The roll ends once the lean passes ±360, and the lean resets to 0.
        leanValue += rolling * (850 - (leanValue * rolling * 2)) * Time.deltaTime;
        Vector3 v = shipModelGO.eulerAngles;

        v.z = leanValue;
        shipModelGO.eulerAngles = v;

        if ((rolling > 0 && leanValue > 360) || (rolling < 0 && leanValue < -360)) {
            rolling = 0;
            leanValue = 0;
        }
    }
    
    // ============ SIMPLE METHODS ===============
    // =========================================
    private bool ShowShieldFX(Vector3 point, int soundMode) {
        // Strong hits (sound modes 1 and 4) use alpha 0.6 and always play sound. Other hits use
        // alpha 0.16 and multiply playSoundCont by -1 after spawning. The return value reports
        // whether playSoundCont is 1 after that flip.
        if (shieldHitFX != null) {
            bool playSound = soundMode == 1 || soundMode == 4 || playSoundCont == 1;

            Transform impactFX = GameManager.instance.SpawnFX(
                shieldObjType,
                point + fXUpVector,
                playSound
            );

            impactFX.LookAt(transform);

            if (soundMode == 1 || soundMode == 4) {
                shieldFXcolor.a = .6f;
            } else {
                playSoundCont *= -1;
                shieldFXcolor.a = .16f;
            }

            var main = impactFX.GetComponent<ParticleSystem>().main;
            main.startSize = 1.6f + stats.modelData.sizeScale;
            main.startColor = shieldFXcolor;
            return playSoundCont == 1;
        }
        return false;
    }

    private void ShowEnergyFX(Vector3 point) {
        if (energyHitFX != null) {
            // Parented to the ship and pushed 1 unit along its local z, with size 2 + the model's
            // size scale.
            GameObject particlesObj = Instantiate(energyHitFX, point, new Quaternion(0f, 0f, 0f, 0f));
            particlesObj.transform.SetParent(tf);
            particlesObj.transform.Translate(0f, 0f, 1f);
            var main = particlesObj.GetComponent<ParticleSystem>().main;
            main.startSize = 2 + stats.modelData.sizeScale;
        }
    }

    /// <summary>
    /// AI ships also get their name and rank shown on the new bar.
    /// </summary>
    protected  override void CreateHPBar() {
        base.CreateHPBar();

        if (aic && hpBarControl != null) {
            hpBarControl.SetName();
            hpBarControl.ShowRank(aic.Char.rank);
        }
    }

    /// <summary>
    /// Does nothing while PlayerControl.inst is null. The bar hides when HP is full and the shield
    /// is within 0.01 of its energy-scaled cap; otherwise it shows the fractions, with the shield
    /// shown as 0 when empty or switched off.
    /// </summary>
    public override void CallUpdateBar() {
        if (PlayerControl.inst == null) {
            return;
        }

        if (hpBarControl == null) {
            CreateHPBar();
        }

        if (hpBarControl != null) {
            if (currHP >= baseHP && stats.currShield >= stats.baseShield * energyMmt.valueMod(1) - 0.01f) {
                hpBarControl.TurnOn(false);
            } else {
                hpBarControl.TurnOn(true);
                if(stats.currShield == 0 || energyMmt.level[1] == -3) {
                    hpBarControl.UpdateBar(currHP / baseHP, 0);
                } else {
                    hpBarControl.UpdateBar(currHP / baseHP, stats.currShield / (stats.baseShield * energyMmt.valueMod(1)));
                }
            }
            if (pc == null) {
                hpBarControl.SetName();
            }
        }
    }

    void CreateMinimapIcon() {
        // Stations get no icon, which leaves minimapIcon null; AdjustMinimapIcon then returns at
        // its null check.
        if(shipControlType == 2) { // station
            return;
        }
        bool makeVisible = false;
        string objStr = "Icons/MinimapIconShip";
        string name = "Minimap Icon AI";
        Color c = GameOptions.neutralColor;
        Vector3 s = new Vector3(30, 30, 1);
        Sprite sprite = null;

        if(aic == null) {
            aic = GetComponent<AIControl>();
        }

        if (aic) {
            c = aic.GetRelationColor();
            // Bosses use a larger icon and are drawn hostile. Other AI ships get the grayscale
            // model image. Pirates are drawn hostile whatever their relation color.
            if(aic.Char.AIType == (sbyte)AIType.Boss) {
                objStr = "Icons/MinimapIconBoss";
                c = GameOptions.hostileColor;
                s = new Vector3(50, 50, 1);
            } else {
                sprite = shipData.GetShipModelData().GrayScaleImage;
            }
            if (aic.Char.AIType == (sbyte)AIType.Pirate) { // Forced hostile
                c = GameOptions.hostileColor;
            }
        }
        // Only the player icon starts visible, drawn white at size 50 with the colored model
        // image.
        if (transform.CompareTag("Player")) {
            objStr = "Icons/MinimapIconPlayer";
            makeVisible = true;
            name = "Minimap Icon Player";
            c = Color.white;
            s = new Vector3(50, 50, 1);
            sprite = shipData.GetShipModelData().image;
        }

        minimapIcon = Instantiate<GameObject>(ObjManager.GetObj(objStr), transform.position, transform.rotation);
        minimapIcon.transform.SetParent(transform);
        minimapIcon.transform.GetChild(0).GetComponent<Renderer>().material.SetColor("_TintColor", c);
        // The model image replaces the icon texture unless generic icons are chosen in the options
        // or there is no sprite.
        if (!GameOptions.GetUseGenericShipIcon() && sprite != null) {
            minimapIcon.transform.GetChild(0).GetComponent<Renderer>().material.mainTexture = sprite.texture;
        }
        
        minimapIcon.transform.GetChild(0).localScale = s;
        minimapIcon.name = name;
        AdjustMinimapIcon(1f);

        minimapIcon.SetActive(makeVisible);
    }

    /// <summary>
    /// Bosses keep their boss icon. Otherwise the texture follows the generic-icon option, using
    /// the color image for the player character's ship and grayscale for others.
    /// </summary>
    public void UpdateMinimapSprite() {
        if (aic != null && aic.Char.AIType == (sbyte)AIType.Boss) { // Skip change for bosses. Would look bad.
            return;
        }
        if (minimapIcon != null && shipData != null){
            Sprite sprite;
            if(GameOptions.GetUseGenericShipIcon()) {
                sprite = GameManager.instance.genericShipIcon;
            } else {
                sprite = (shipData.isPlayerCharacter) ? shipData.GetShipModelData().image : shipData.GetShipModelData().GrayScaleImage;
            }

            if (sprite != null) {
                minimapIcon.transform.GetChild(0).GetComponent<Renderer>().material.mainTexture = sprite.texture;
            }
        }
    }

    /// <summary>
    /// Non-player icons are scaled by the class icon scale, and the result is divided by the ship's
    /// own scale so the icon does not grow with the model. For example, scale 1 on a ship scaled 2
    /// gives 0.5. The tint and name are refreshed as well.
    /// </summary>
    public void AdjustMinimapIcon(float scale) { // Used for the Minimap View mode adjustment
        if (minimapIcon == null && gameObject != null) {
            CreateMinimapIcon();
        }

        if (minimapIcon == null) { // still null? Problem may be related to ship being in a currently transparent object, like space mine.
            return;
        }

        Color c = GameOptions.neutralColor;
        if (aic) {
            c = aic.GetRelationColor();
        }
        minimapIcon.transform.GetChild(0).GetComponent<Renderer>().material.SetColor("_TintColor", c);

        if (hpBarControl != null) {
            hpBarControl.SetName();
        }

        if (pc == null) {
            scale *= GameDefinitions.shipClassDef[shipClass - 1].iconScale;
        }

        Vector3 s = new Vector3(scale, scale, scale);
        s.x /= transform.localScale.x;
        s.y /= transform.localScale.y;
        s.z /= transform.localScale.z;
        minimapIcon.transform.localScale = s;
    }

	public void ShowHideMinimapIcon(bool visible) {
		if (minimapIcon != null) {
			minimapIcon.SetActive(visible);
		}
	}

    /// <summary>
    /// Flame scale is 0.5 idle (mode 0), 0.9 for mode 1 and 1 for mode 2, or 0 with engines off. In
    /// that case the sound is left unchanged. Pitch rises with the fraction of top speed; for
    /// example, half speed in mode 1 gives 0.8 + 0.3 plus the energy sound modifier.
    /// </summary>
    public void SetThrusters(int mode) {
        if (thrusters != null) {
            float particle = 0.5f;
            if(energyMmt.level[2] == -3) {
                particle = 0;
            } else {
                float pitch = 0.8f;
                pitch += energyMmt.soundMod();
                switch (mode) {
                    case 1: // Stabilization
                    particle = 0.9f;
                    if (energyMmt.level[2] > -3) {
                        pitch = 0.8f + 0.6f*((rb.velocity.magnitude)/(stats.maxSpeed * energyMmt.valueMod(2))) + energyMmt.soundMod();
                    } else {
                        pitch = 0;
                    }
                    break;
                case 2: // Boosting
                    particle = 1;
                    if (energyMmt.level[2] > -3) {
                        pitch = 0.8f + 1f * ((rb.velocity.magnitude) / ((stats.maxSpeed * (1f + stats.speedBoost)) * energyMmt.valueMod(2))) + energyMmt.soundMod();
                    } else {
                        pitch = 0;
                    }
                    break;
                }
                // Sound is muted when pitch is 0 or the ship has no acceleration.
                if (pitch > 0 && stats.acceleration > 0) {
                    thrusters.GetComponentInChildren<AudioSource>(true).pitch = pitch;
                    thrusters.GetComponentInChildren<AudioSource>(true).volume = SoundSys.SFXvolume;
                } else {
                    thrusters.GetComponentInChildren<AudioSource>(true).volume = 0;
                }
            }
            ShowThrusterFX(particle);
        }
    }

    /// <summary>
    /// Every thruster gets the first thruster's scale with z multiplied by the given factor.
    /// </summary>
    public void ShowThrusterFX(float scale) {
        if (thrusters != null) {
            for (int i = 0; i < thrusters.childCount; i++) {
                thrusterScale.z = thrusterZScale * scale;
                thrusters.GetChild(i).localScale = thrusterScale;
            }
        }
    }

    /// <summary>
    /// Only reapplies materials when the index changes; the index is stored before the loop.
    /// </summary>
    public void SetThrusterExhaustMat (int newThrusterMatIndex) {
        if(thrusterMatIndex == newThrusterMatIndex) { // material already applied
            return;
        }

        if (thrusters == null) {
            Debug.Log("ERROR: thrusters no set.");
            return;
        }

        thrusterMatIndex = newThrusterMatIndex;
        ParticleSystem ps;
        for (int i = 0; i < thrusters.childCount; i++) {
            ps = thrusters.GetChild(i).GetComponent<ParticleSystem>();
            ps.GetComponent<Renderer>().material = EquipmentDB.GetThrusterExhaustMat(thrusterMatIndex);
        }
    }

    /// <summary>
    /// The first call creates one trail per thruster lasting (1 + boost) × 0.2 seconds. Later calls
    /// re-enable them at (1 + boost) × 0.4. For example, boost 0.5 gives 0.3 and then 0.6, while
    /// FixedUpdate shortens them when not boosting. The thrusters must already be set.
    /// </summary>
    public void InstantiateTrails() {
        int i;
        if(trailObjs != null && trailObjs[0] != null) { // Enable Trail Renderer
            for (i = 0; i < trailObjs.Length; i++) {
                trailObjs[i].time = (1f + stats.speedBoost) * .4f;
                trailObjs[i].emitting = true;
            }
            return;
        }
        trailObjs = new TrailRenderer[thrusters.childCount];
        int q = 0;
        for (i = 0; i < thrusters.childCount; i++) {
            Transform thruster = thrusters.GetChild(i);
            GameObject t = Instantiate<GameObject>(trailBaseObj, thruster.position, thruster.rotation);
            t.transform.SetParent(thruster);
            t.name = trailBaseObj.name;
            t.GetComponent<TrailRenderer>().time = (1f + stats.speedBoost) * .2f;
            t.GetComponent<TrailRenderer>().widthMultiplier = (0.6f + transform.localScale.x / 2f);
            trailObjs[q] = t.GetComponent<TrailRenderer>();
            trailObjs[q].material = EquipmentDB.GetThrusterTrailMat(thrusterMatIndex);
            q++;
        }
    }

    /// <summary>
    /// Replaces any existing spotlight. Its scale and light ranges grow with rarity through
    /// ItemDB.GetRarityMod, with a base range of 140 for the main light and 50 for the point light.
    /// </summary>
    private void InstantiateSpotlight(int rarity) {
        Destroy(spotlightObj);
        spotlightObj = Instantiate<GameObject>(ObjManager.GetObj("Effects/Spotlight"), tf, false);
        spotlightObj.transform.localPosition = weaponTrans.localPosition;
        spotlightObj.transform.localEulerAngles = new Vector3(0, 0, 0);
        float mod = ItemDB.GetRarityMod(rarity, 1.8f);
        Vector3 scale = new Vector3(mod, mod, mod);
        scale.x /= stats.modelData.sizeScale;
        scale.y /= stats.modelData.sizeScale;
        scale.z /= stats.modelData.sizeScale; // makes spotlights keep the same size regardless of model mod
        spotlightObj.transform.localScale = scale;
        mod = ItemDB.GetRarityMod(rarity, 1.2f);
        spotlightObj.transform.GetChild(0).GetComponent<Light>().range = 140 * mod;
        spotlightObj.transform.GetChild(0).Find("PointLight").GetComponent<Light>().range = 50 * mod;
    }

    /// <summary>
    /// Does nothing when no spotlight energy cost is set. Changing the light recalculates energy
    /// because a lit spotlight adds to expenditure. Only the player stores the state in GameData.
    /// </summary>
    public void TurnSpotlightsOnOff(int mode) { // 1 on, negative switch, otherwise off
        if (stats.spotlightEnergyCost == 0) {
            return;
        }
        bool on = false;
        if (mode == 1) {
            on = true;
        }
        if (mode < 0) {
            on = !spotlightObj.transform.GetChild(0).gameObject.activeSelf;
        }

        spotlightObj.transform.GetChild(0).gameObject.SetActive(on);
        CalculateEnergy();

        if (pc) {
            GameData.data.lightsOn = on;
        }
    }
    
    public void AdjustSounds() { // for using in options menu
        thrusters.GetComponentInChildren<AudioSource>(true).volume = SoundSys.SFXvolume * .8f;
    }

    /// <summary>
    /// Only caps from above. Type 2 caps acceleration at maxAcceleration × baseMass / 100, for
    /// example 20 × 1.5 = 30. Type 3 caps speed, type 4 strafe and type 7 turn speed. Any other
    /// type returns the value unchanged.
    /// </summary>
    float ClampValue(float value, int type) {
        float max = value;
        if(type == 2) {
            max = (GameDefinitions.shipClassDef[shipClass - 1].maxAcceleration) * (GameDefinitions.shipClassDef[shipClass - 1].baseMass / 100f);
        }
        if (type == 3) {
            max = GameDefinitions.shipClassDef[shipClass - 1].maxVelocity;
        }
        if (type == 4) {
            max = (GameDefinitions.shipClassDef[shipClass - 1].maxStrafe) * (GameDefinitions.shipClassDef[shipClass - 1].baseMass / 100f);
        }
        if (type == 7) {
            max = GameDefinitions.shipClassDef[shipClass - 1].maxTurnSpeed;
        }
        if(value > max) {
            value = max;
        }
        return value;
    }

    // Hides the turret models without actually destroying them.
    public void ShowHideTurretModels(bool mode) {
        // The turret flag is set inside the child loop, so a slot with no children keeps its flag
        // unchanged.
        for (int wp = 0; wp < weaponSlots.childCount; wp++) {
            for (int child = 0; child < weaponSlots.GetChild(wp).childCount; child++) {
                if (weaponSlots.GetChild(wp).GetComponent<WeaponTurret>()) {
                    weaponSlots.GetChild(wp).GetComponent<WeaponTurret>().active = mode;
                }
                weaponSlots.GetChild(wp).GetChild(child).gameObject.SetActive(mode);
            }
        }
    }

    public void HideShip() {
        // Turns off the third child and all root colliders, then makes enemies forget the player.
        transform.GetChild(2).gameObject.SetActive(false);
        ShowHideTurretModels(false);
        foreach (Collider c in GetComponents<Collider>()) {
            c.enabled = false;
        }
        GameManager.instance.EnemiesForgetPlayer();
    }

    public void ShowShip(bool ignoreStationCollision) {
        // Outside game mode 1, the player first leaves any station range. The player's
        // surroundings are then cleared within 4 × scale, while an AI ship is moved to a safe spot
        // within 3 × scale.
        if(GameData.data.gameMode != 1) { // Non Tutorial
            if (pc && pc.dockingUI != null && pc.dockingUI.station != null) {
                pc.dockingUI.station.dockingControl.LeaveStationRange(pc.dockingUI.station);
            }
            if (pc) {
                GameManager.MakeSafePosition(transform.position, 4 * transform.localScale.x);
            } else {
                transform.position = GameManager.GetSafePosition(transform.position, 3 * transform.localScale.x, ignoreStationCollision);
            }
        }
        
        ShowHideTurretModels(true);
        transform.GetChild(2).gameObject.SetActive(true);
        foreach(Collider c in GetComponents<Collider>()) {
            c.enabled = true;
        }
    }

    /// <summary>
    /// A mercenary cannot die while warping out. A mercenary guarding the player with a warp drive
    /// and a ready emergency warp escapes instead; EmergencyWarp is only called once the earlier
    /// conditions hold.
    /// </summary>
    public override bool CanDie() {
        if (aic != null && aic is AIMercenary) {
            AIMercenary aim = aic as AIMercenary;
            if (aim.eWarping) {
                return false;
            }
            if(stats.warpDistance > 0 && aim.aiMercChar.emergencyWarpReady && aim.guardTarget != null && aim.guardTarget.CompareTag("Player") && aim.EmergencyWarp()) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The player ship defers to PlayerControl. Other ships and stations give out rewards in
    /// proportion to the share of HP the player dealt, then all play the explosion and the base
    /// death.
    /// </summary>
    public override void Die() {
        if (transform.CompareTag("Player")) {
            pc.Die();
        } else {
            AIStationControl aisc = GetComponent<AIStationControl>();

            // dmgByPlayer over baseHP, capped at 1. For example, 600 damage on a 1000 HP ship
            // gives 0.6.
            float hpRatioDealt = dmgByPlayer / baseHP;
            if(hpRatioDealt > 1) {
                hpRatioDealt = 1;
            }
			if (aic) {
				aic.Die(hpRatioDealt);
			}
			// Rewards need more than 10 damage by the player and at least 20% of max HP.
			if (dmgByPlayer > 10 && hpRatioDealt >= .2f) {
				// If this AI was attacking another non-fleet AI, that AI's faction gains half this
				// ship's reputation value. The previous target is used when the current one has no
				// AIControl.
				if (aic != null && aic.target != null && aic.Char.behavior.role != (sbyte)AIRole.Protector) {
					AIControl playerAic = aic.target.GetComponent<AIControl>();

					if (playerAic == null && aic.prevTarget != null) {
						playerAic = aic.prevTarget.GetComponent<AIControl>();
					}

					if (playerAic != null && !playerAic.isPlayerFleet) {
						int rep = aic.GetReputation();

						PChar.AddRep(playerAic.Char.factionIndex, rep / 2); // Bonus reputation for saving ally

						if (playerAic.Char.factionIndex <= 2 && playerAic.Char.AIType == (sbyte)AIType.Normal) {
							GameData.data.AddDeed("SavedIndSyndPMCShip");
						}
					}
				}

				if (aic) {
					bool playerInvolved = false;
					if (aic.mainTarget != null) {
						playerInvolved = aic.mainTarget.CompareTag("Player");
					}

					// A reputation penalty applies when the AI did not start the fight, or is a
					// fleet member, or was mainly targeting the player. Faction 0 is exempt.
					if ((!aic.aiStartedFight || aic is AIFleetMember) || playerInvolved) {
						if (aic.Char.factionIndex > 0) {
							int rep = aic.GetReputation();
							PChar.AddRep(aic.Char.factionIndex, -rep, true);
						}
					}
				}

				// Destruction deeds need at least 50% of the HP dealt by the player. The XP below
				// scales with the full ratio.
				if (shipControlType == 1) {
					if (hpRatioDealt >= .5f) {
						GameData.data.AddDeed("DestroyedShip");
						if (aic.Char.level > PChar.Char.level) {
							GameData.data.AddDeed("DefeatedHigherLevelEnemy");
							if (aic.Char.AIType == (sbyte)AIType.Boss) GameData.data.AddDeed("DefeatedHigherLevelBoss");
						}
						if (aic.Char.factionIndex <= 2 && !aic.aiStartedFight) {
							if (aic.Char.AIType == (sbyte)AIType.Normal || aic.Char.AIType == (sbyte)AIType.Outlaw) {
								GameData.data.AddDeed("DestroyedIndSyndPMCShip");
							}
						}
						if (PChar.GetRepRank(aic.Char.factionIndex) <= -3 && GameManager.instance.inGame && GameData.data.GetCurrentSector().factionControl == aic.Char.factionIndex) {
							// Destroyed ship + negative rep + sector with checked faction = Faster spawn rates.
							GameManager.instance.SpeedUpSpawnEnemyCount(10);
						}
						PChar.VerifyCombatKnowledgeUp(aic.Char);
					}
					// XP is the ratio times the XP value, with a 50% bonus per rank. For example,
					// ratio 0.5, value 100 and rank 1 give 50 × 1.5 = 75.
					float xpEarning = hpRatioDealt * aic.GetXPValue();
					if(aic.Char.rank > 0) { // Bonus XP for higher class mobs spawned
						xpEarning = Mathf.RoundToInt(xpEarning * (1 + aic.Char.rank * 0.5f));
					}
					PChar.EarnXP(xpEarning, 1, aic.Char.level + aic.Char.rank);
					
					if (!transform.CompareTag("Player")) {
						cs.DropCargo(true);
					}
				}

				// Station kills cost reputation or grant a perk depending on the faction, then
				// give a deed and XP.
				if (shipControlType == 2) {
					if (aisc.station.factionIndex <= 2) {
						if (!PChar.HasPerk(300)) { // Not "Better Late than Never" yet
							PerkDB.AcquirePerk(300);
						}
						else {
							PChar.AddRep(1, -3000);
							PChar.AddRep(2, -3000);
						}
					}

					if (aisc.station.factionIndex == 3) {
						PChar.AddRep(3, -2000);
					}

					if (aisc.station.factionIndex == 4) {
						if (!PChar.HasPerk(302)) { // Not "Closed Tourism" yet
							PerkDB.AcquirePerk(302);
						}
						else {
							PChar.AddRep(4, -3000);
						}
					}

					if (aisc.station.factionIndex == 5) {
						if (!PChar.HasPerk(303)) { // Not "Heavy Repercussion" yet
							PerkDB.AcquirePerk(303);
						}
						else {
							PChar.AddRep(5, -3000);
						}
					}

					if(GameManager.instance.StationIsFleetTarget(aisc.station) && aisc.station.level >= PChar.Char.level) {
						PerkDB.AcquirePerk(313);
					}

					GameData.data.AddDeed("DestroyedSpaceStation");

					// For example, level 10 with military level 2 gives 1500 + 1500 + 1000 = 4000
					// XP at a reward level of 14.
					int deathLvl = aisc.station.level + (aisc.station.militaryLevel * 2);
					PChar.EarnXP(1500 + aisc.station.level * 150 + aisc.station.militaryLevel * 500, 1, deathLvl);
				}
			}

            // Stations are removed through GameManager whether or not rewards were given.
            if (aisc) {
                GameManager.instance.DestroyStation(aisc.station.id);
            }
        }
        
        // The explosion is raised 2 units, scaled by the class FX scale, with a light of 3 + that
        // scale.
        float scale = GameDefinitions.shipClassDef[shipClass - 1].FXScale;
        Transform bigExplode = GameManager.instance.SpawnFX(ObjectType.ExplodeLargeFX, transform.position + new Vector3(0, 2f, 0), true);
        bigExplode.localScale = new Vector3(1, 1, 1) * scale;
        if(bigExplode.GetComponent<ExplodingLight>()) {
            bigExplode.GetComponent<ExplodingLight>().Setup(3 + scale);
        }

        base.Die();
    }

    // Drone methods
    public void InstantiateDrones(int droneType, int qnt, int droneVar, float energyCost, KeyCode key, ActiveEquipment ae) {
        // Creates qnt drones from the prefab for the model's manufacturer; type 1 goes to
        // repairDrones and type 2 to attackDrones. Each starts inactive and is tied to its
        // ActiveEquipment and key, which DeployRecallDrones and GetDroneStatus match on.
        if(qnt == 0) {
            return;
        }
        GameManager gm = GameManager.instance;
        int manufacturerIndex = (int)stats.modelData.manufacturer;
        Drone drone;
        if (droneType == 1) {
            for(int i = 0; i < qnt; i++) {
                GameObject o = Instantiate<GameObject>(gm.repairDroneBaseObj[manufacturerIndex], tf.position, tf.rotation);
                o.transform.SetParent(GameManager.instance.GetDronesGroup());
                o.name = tf.name + "'s Repair Drone";
                drone = o.GetComponent<Drone>();
                drone.owner = tf;
                drone.ownerSS = this;
                drone.droneType = 1;
                drone.droneVar = droneVar;
                drone.energyCost = energyCost;
                drone.ae = ae;
                drone.key = key;
                o.SetActive(false);
                repairDrones.Add(drone);
            }
        }
        if (droneType == 2) {
            for (int i = 0; i < qnt; i++) {
                GameObject o = Instantiate<GameObject>(gm.attackDroneBaseObj[manufacturerIndex], tf.position, tf.rotation);
                o.transform.SetParent(GameManager.instance.GetDronesGroup());
                o.name = tf.name + "'s Attack Drone";
                drone = o.GetComponent<Drone>();
                drone.owner = tf;
                drone.ownerSS = this;
                drone.droneType = 2;
                drone.droneVar = droneVar;
                drone.energyCost = energyCost;
                drone.ae = ae;
                drone.key = key;
                o.SetActive(false);
                attackDrones.Add(drone);
            }
        }
    }

    /// <summary>
    /// Docks every drone that is not in the hangar.
    /// </summary>
    public void ForceRecallDrones() {
        for (int i = 0; i < repairDrones.Count; i++) {
            if (!repairDrones[i].inHangar) {
                repairDrones[i].Dock(false);
            }
        }
        for (int i = 0; i < attackDrones.Count; i++) {
            if (!attackDrones[i].inHangar) {
                attackDrones[i].Dock(false);
            }
        }
    }

    /// <summary>
    /// Reports on the first drone tied to ae: true while it is out and not returning. No match logs
    /// an error and returns false.
    /// </summary>
    public bool GetDroneStatus(int droneType, ActiveEquipment ae) {
        if (droneType == 1) {
            for (int i = 0; i < repairDrones.Count; i++) {
                if (repairDrones[i].ae == ae) {
                    return !repairDrones[i].inHangar && !repairDrones[i].returning;
                }
            }
        }
        if (droneType == 2) {
            for (int i = 0; i < attackDrones.Count; i++) {
                if (attackDrones[i].ae == ae) {
                    return !attackDrones[i].inHangar && !attackDrones[i].returning;
                }
            }
        }
        // Reached only when no drone of that type is tied to ae.
        Debug.Log("ERROR: No drones for ActiveEquipment " + ae + " and type " + droneType+ " found. Repair drones: " + repairDrones.Count + "   Attack drones: " + attackDrones.Count);
        return false;
    }

    /// <summary>
    /// Turns off every active cloaking device and debris camouflage buff.
    /// </summary>
    public void RemoveCloak() {
        if (IsCloaked) {
            for (int i = 0; i < activeEquips.Count; i++) {
                if (activeEquips[i] is AE_CloakingDevice) {
                    if (activeEquips[i].active) {
                        activeEquips[i].ActivateDeactivate(false);
                    }
                }
            }
            for (int i = 0; i < passiveBuffs.Count; i++) {
                if (passiveBuffs[i] is PB_DebrisCamouflage) {
                    if (passiveBuffs[i].active) {
                        passiveBuffs[i].ActivateDeactivate(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Toggles the drones tied to ae: if the first is out they are all recalled, otherwise they are
    /// all launched. Repair drones target the ship itself when there is no target or selftarget is
    /// set. Attack drones need a target. A failed launch stops the loop early, and energy is
    /// recalculated either way.
    /// </summary>
    public void DeployRecallDrones(int droneType, bool selftarget, ActiveEquipment ae) { // Launches from 1 - 3 drones.
        Transform t;
        if (pc != null) {
            t = pc.target;
        } else {
            t = aic.target;
        }

        bool recall = GetDroneStatus(droneType, ae);

        if (droneType == 1) {
            if (t == null || selftarget) {
                t = transform;
            }
            for (int i = 0; i < repairDrones.Count; i++) {
                if (repairDrones[i].ae == ae) {
                    if (!recall) {
                        if (!repairDrones[i].Launch(t)) {
                            CalculateEnergy();
                            return;
                        }
                    } else {
                        repairDrones[i].Recall();
                    }
                }
            }
        }
        if (droneType == 2) {
            for (int i = 0; i < attackDrones.Count; i++) {
                if(attackDrones[i].ae == ae) {
                    if (!recall) {
                        if (t == null || !attackDrones[i].Launch(t)) {
                            CalculateEnergy();
                            return;
                        }
                    } else {
                        attackDrones[i].Recall();
                    }
                }
            }
        }
        CalculateEnergy();
    }

    private void ResetBaseStatsValues() {
        // Preserve energy and shield amounts
        float eng = stats.currEnergy;
        // Energy and shield values survive the new ShipStats; impact, armor, loot filter and extra
        // cargo slots start over.
        float shield = stats.currShield;

        stats = new ShipStats(this);

        stats.currEnergy = eng;
        stats.currShield = shield;
        impactOffense = 0;
        impactDefense = 0;
        armor = 0;
        armorMod = 0;
        lootfilter = false;

        cs.extraItemSpace = new List<ExtraItemCargoSpace>();
    }

    /// <summary>
    /// Also clears dmgByPlayer, so later kill rewards count only damage dealt after this repair.
    /// </summary>
    public void Repair(float amount) {
        currHP += amount;
        if (currHP > baseHP) {
            currHP = baseHP;
        }
        dmgByPlayer = 0;
        PlaySoundOnShip(ObjManager.GetAudio("Audio/repair"));
        CallUpdateBar();
    }

    public void PlaySoundOnShip(AudioClip audio) {
        audioS.PlayOneShot(audio, SoundSys.SFXvolume);
    }

    /// <summary>
    /// Refills energy and shield; HP only when fullHealth is set.
    /// </summary>
    public void Regenerate(bool fullHealth) {
        stats.currEnergy = stats.baseEnergy;
        stats.currShield = stats.baseShield * energyMmt.valueMod(1);
        dmgByPlayer = 0;
        if (fullHealth) {
            currHP = baseHP;
        }
        CallUpdateBar();
    }

    /// <summary>
    /// Defers the energy recalculation by 0.1 seconds through Invoke.
    /// </summary>
    public void CalculateEnergyASAP() {
        Invoke("CalculateEnergy", 0.1f);
    }

    /// <summary>
    /// Replaces the generation and expenditure totals instead of adding to them, so values built up
    /// earlier in CalculateShipStats are superseded when it calls this at the end.
    /// </summary>
    public void CalculateEnergy() {
        // Work on gear bonuses
        stats.energyGenerated = EquipmentDB.GetEffect(shipData.equipments, 0);

        // For example, effect 10 plus flat 2 gives 12, × 1.25 gives 15, and engineer efficiency
        // 0.9 gives 13.5, before the final multiplier.
        stats.energyGenerated += stats.rawFlatEnergyBonus;
        stats.energyGenerated *= 1f + stats.rawEnergyBonus;
        stats.energyGenerated *= crew.efficiency[(int)CrewType.Engineer];
        stats.energyGenerated *= stats.energyGenerationMultiplier;

        // Expenditure is equipment upkeep plus every active drone plus a lit spotlight.
        stats.energyExpend = EquipmentDB.GetEnergyExpend(shipData.equipments);
        for (int i = 0; i < repairDrones.Count; i++) {
            if (repairDrones[i].gameObject.activeSelf) {
                stats.energyExpend += repairDrones[i].energyCost;
            }
        }
        for (int i = 0; i < attackDrones.Count; i++) {
            if (attackDrones[i].gameObject.activeSelf) {
                stats.energyExpend += attackDrones[i].energyCost;
            }
        }
        if (spotlightObj != null && spotlightObj.transform.GetChild(0).gameObject.activeSelf) {
            stats.energyExpend += stats.spotlightEnergyCost;
        }
    }

    /// <summary>
    /// Net energy per second that Update multiplies by tempTime. Impulse, shield and strafe costs
    /// come from energyMmt at the current levels.
    /// </summary>
    public float EnergyBalance() {
        return stats.energyGenerated - stats.energyExpend - energyMmt.ImpulseCost(stats) - energyMmt.ShieldCost(stats) - energyMmt.StrafeCost(stats);
    }

    /// <summary>
    /// Runs in order: excess weapons go into cargo, equipment below its minimum ship class goes
    /// into cargo, excess equipment goes into cargo one unit at a time, and overflowing cargo is
    /// airlocked. Weapons and equipment stored earlier are counted by the cargo pass that follows.
    /// </summary>
    public void VerifyShipCargoAndEquipment() { // triple checks ship cargo and equipment for invalid goods/weapon.
        bool shipHasInvalidItem = false;
        int n = 0;

        float space = shipData.weaponSpace;
        
        n = shipData.weapons.Count - 1;
        // Weapons are removed from the end of the list until the used space fits.
        while (shipData.CheckWeaponSpaceOcupied() > space && n >= 0) { // removes weaponry to fit in bounds
            EquipedWeapon w = shipData.weapons[n];
            cs.StoreItem(1, w.weaponIndex, w.rarity, 1, 0, -1, -1);
            shipData.weapons.RemoveAt(n);
            shipHasInvalidItem = true;
            n--;
        }

        if (shipHasInvalidItem && pc) {
            pc.InstallWeapons();
        }

        // i is stepped back after RemoveAt so the next item is not skipped.
        for (int i = 0; i < shipData.equipments.Count; i++) {
            InstalledEquipment e = shipData.equipments[i];
            Equipment equip = EquipmentDB.GetEquipment(e.equipmentID);
            if (shipClass < (int)equip.minShipClass) {
                cs.StoreItem(2, e.equipmentID, e.rarity, e.qnt, 0, -1, -1);
                shipData.equipments.RemoveAt(i);
                shipHasInvalidItem = true;
                i--;
            }
        }

        space = shipData.equipmentSpace;

        n = shipData.equipments.Count - 1;
        // Scanning from the end, equipment that takes no space is skipped; others lose one unit at
        // a time until the space fits.
        while (shipData.CheckEquipmentSpaceOcupied(stats.modelData) > space && n >= 0) { // removes uninstalled equipments to fit in bounds
            InstalledEquipment e = shipData.equipments[n];
            if (EquipmentDB.GetEquipment(e.equipmentID).space == 0) {
                n--;
                continue;
            }
            cs.StoreItem(2, e.equipmentID, e.rarity, 1, 0, -1, -1);
            if (e.qnt > 1) {
                e.qnt--;
            } else {
                shipData.equipments.RemoveAt(n);
                n--;
            }
            shipHasInvalidItem = true;
        }

        space = cs.cargoSpace;
        n = cs.cargo.Count - 1;
        while (cs.GetUsedCargoSpace() > space && n >= 0) { // removes cargo to fit in bounds
            CargoItem c = cs.cargo[n];
            GenericCargoItem gci = new GenericCargoItem(c.itemType, c.itemID, c.rarity, null, null, null, c.extraData);
            // Zero-space items and items linked to a station stock are skipped.
            if(gci.space == 0 || c.stockStationID != -1) {
                n--;
                continue;
            }

            // One whole unit of space per step. For example, space 0.25 ejects 4 units; space 2
            // gives 0, which is clamped to 1.
            int minQnt = (int)(1f / gci.space);
            minQnt = Mathf.Clamp(minQnt, 1, c.qnt);
            
            cs.AirlockItem(c.itemType, c.itemID, c.rarity, minQnt, c.pricePaid, 20f, c.shipLoadoutID, c.extraData);

            c.qnt -= minQnt;
            if (c.qnt <= 0) {
                cs.cargo.RemoveAt(n);
                n--;
            }
            shipHasInvalidItem = true;
        }

        if (shipHasInvalidItem) {
            InfoPanelControl.inst.ShowWarning(Lang.Get(6, 49), 2); // part of your stuff got removed from the ship because it didn't fit anymore
        }
    }

    /// <summary>
    /// Applies one equipment effect using the rarity modifier m. Most cases add value × m × qnt.
    /// Scanner power, impact defense and impact offense overwrite instead of adding, and the
    /// scanner ignores qnt. Unlisted types do nothing here.
    /// </summary>
    private void GetEffect(Effect effect, int rarity, int qnt, Equipment equip, KeyCode key) {
        float m = ItemDB.GetRarityMod(rarity, equip.rarityMod, effect.mod);
        switch (effect.type) {
            case 0: //Energy
                stats.energyGenerated += effect.value * m * qnt;
                break;
            case 1: //Max Energy
                stats.baseEnergy += effect.value * m * qnt;
                break;
            case 2: //Hull
                stats.armorName = equip.GetNameModified(rarity, 1);
                break;
            case 3: //Thruster
                stats.acceleration += effect.value * m * qnt;
                break;
            case 4: //Max Speed
                stats.maxSpeed += effect.value * m * qnt;
                break;
            case 6: //Warp Drive
                stats.warpDistance += effect.value * m * qnt;
                // Cost grows with the square of the model's class value plus 1. For example, a
                // value of 2 gives 9 / 10 = 0.9.
                stats.warpCostPerSector = Mathf.Pow((int)stats.modelData.shipClass + 1, 2) / 10f;
                break;
            case 8: // Shield
                stats.baseShield += effect.value * m * qnt;
                break;
            case 9: // Shield Boost
                stats.shieldRecharge += effect.value * m * qnt;
                break;
            case 10: // Shield Absorb
                stats.shieldAbsorb += effect.value * m * qnt;
                // The current absorb pool is filled at once.
                shieldAbsorb = stats.shieldAbsorb;
                break;
            case 11: // Scanner
                stats.scannerPower = (int)(effect.value * m);
                break;
            case 15:
                stats.hasAimObj = true;
                break;
            case 20: // Impact Defense
                impactDefense = effect.value * m * qnt / 100f;
                break;
            case 21: // Impact Offense
                impactOffense = effect.value * m * qnt / 100f;
                break;

            case 58: // Loot detection
                stats.lootDetectionRange += (int)(effect.value * m * qnt);
                break;
            case 59: // Loot sound warning
                stats.AddVarStat(VariableStatType.LootSoundWarning);
                break;

            case 61: // repair cost
                // Multiplies rather than adds. For example, 0.9 with qnt 2 gives × 0.81.
                stats.repairCost *= Mathf.Pow(effect.value * m, qnt);
                break;

            case 63: // drone explosion on destroy
                // ValidateDroneMods runs before each drone modifier is written.
                stats.ValidateDroneMods();
                stats.droneMods.explodeOnDestroyMod += effect.value * m * qnt;
                break;

            case 65:
                stats.ValidateDroneMods();
                stats.droneMods.dmgMod += effect.value * m * qnt;
                break;
            case 66:
                stats.ValidateDroneMods();
                stats.droneMods.HPbonus += effect.value * m * qnt;
                break;
            case 67:
                stats.ValidateDroneMods();
                stats.droneMods.autoTargeting = true;
                break;
            case 68:
                stats.ValidateDroneMods();
                stats.droneMods.partsRecovery = true;
                break;
        }
    }

    /// <summary>
    /// Recalls drones, then rebinds the AI data and rebuilds the model and stats.
    /// </summary>
    public void UpdateShipForAI() {
        ForceRecallDrones();
        ValidateSpaceShipData(2);
        GetShipModel();
    }

    /// <summary>
    /// Builds every stat from scratch in a fixed order: weapon slots, crew, pre-ship and character
    /// bonuses, equipment effects, derived movement, warp, boost and cooling values, player or AI
    /// extras, crew efficiency, then final clamps and energy. Later steps depend on values set by
    /// earlier ones, so moving a step changes results.
    /// </summary>
    private void CalculateShipStats(ShipModel shipModel) {
        int i;
        float m, massFactor, coolingBonus, accMod, spdMod, diminishFactor;
        int wpSlotsCount = weaponSlots.childCount;
        for (i = 0; i < wpSlotsCount; i++) {
            // Destroy is deferred, so the slot is also unparented at once; otherwise GetChild(0)
            // would return the same object on every pass.
            Destroy(weaponSlots.GetChild(0).gameObject);
            weaponSlots.GetChild(0).SetParent(null);
        }
        tempDmgBonus = new List<TempDmgBonus>();

        bool isPlayer = shipData.isPlayerCharacter;

        Transform wps = shipModel.transform.Find("WeaponSlots");
        int wpCount = wps.childCount;
        // Reparenting shrinks the model's list, so GetChild(0) walks it.
        for (i = 0; i < wpCount; i++) {
            wps.GetChild(0).SetParent(weaponSlots, false);
        }

        stats.modelData = shipModel.data;
        // The crew is rebuilt from the saved members and its list is stored back.
        crew = new ShipCrew(this, shipData.members);
        shipData.members = crew.members;
        List<InstalledEquipment> equips = shipData.equipments;
        Transform melee = shipModel.transform.Find("Melee");
        meleeControls = new List<MeleeWeaponControl>();
        if (melee) {
            for (int child = 0; child < melee.childCount; child++) {
                meleeControls.Add(melee.GetChild(child).GetComponent<MeleeWeaponControl>());
            }
        }

        skillShipBonusList = crew.GetCrewSkillShipBonusList();

        // Get Ship Bonus from Character (if player controller. If it's an AI, use the AIControl character)
        if (pc != null) {
            // The character's base values are reset before pre-ship bonuses, mode 2 perks and crew
            // bonuses are reapplied, so they do not stack across recalculations.
            PChar.Char.ResetCharacterBaseValues();
            ApplyPreShipBonus(equips, PChar.Char);
            ApplyPerks(2);
            stats.rawEnergyBonus += PChar.SKMod((int)Skill.ElectronicsEngineering);
            crew.ApplyCharacterBonuses(skillShipBonusList, PChar.Char);
            ApplyCharacterShipBonus(PChar.Char);
        } else {
            aic.Char.ResetCharacterBaseValues();
            ApplyPreShipBonus(equips, aic.Char);
            ApplyPerks(2);
            crew.ApplyCharacterBonuses(skillShipBonusList, aic.Char);
            ApplyCharacterShipBonus(aic.Char);
        }
        
        List<int> builtInEquipmentIDs;
        List<int> passiveEquipIDs;
        if (pc != null) {
            builtInEquipmentIDs = PChar.Char.builtInEquipment;
            passiveEquipIDs = PChar.Char.passiveBuff;
        } else {
            builtInEquipmentIDs = aic.Char.builtInEquipment;
            passiveEquipIDs = aic.Char.passiveBuff;
        }

        // Stations keep their shipClass; ships take it from the model.
        if (shipControlType != 2) {
            shipClass = (int)shipModel.data.shipClass;
        }
        if(shipClass > 4) {
            leanCorretion = 500f;
        } else {
            leanCorretion = 50;
        }
        // Model agility and speed are divided by 10, then character values are added. For example,
        // model 10 plus character 2 gives 1.2.
        accMod = shipModel.data.agility / 10f;
        spdMod = shipModel.data.speed / 10f;

        bool friendlyAi = false;
        
        if (pc != null) {
            if (PChar.Char.SK[(int)Skill.PilotAcceleration] == 1) { // Special skill gives a major acceleration bonus
                if (isPlayer) {
                    accMod += .1f;
                    spdMod += .1f;
                }
            }

            accMod += PChar.Char.agility / 10f;
            spdMod += PChar.Char.speed / 10f;
        } else {
            accMod += aic.Char.agility / 10f;
            spdMod += aic.Char.speed / 10f;

            AIMercenary merc = aic as AIMercenary;
            if (merc && merc.guardTarget != null && merc.guardTarget.CompareTag("Player")) {
                friendlyAi = true;
            }

            if (friendlyAi && PChar.Char.SK[(int)Skill.DroneDesign] == 1) { // when player has done his skill, it also improves follower's stats
                accMod += .1f;
            }
        }

        stats.warpCooldownTime = 5 + shipClass * 6; // from 11 to 35 sec

        bool singleGen = false;
        stats.hasAimObj = false;

        // Active equipment is reinstalled when flagged, on the first run, or while the player is
        // docked. The old equipment is uninstalled and all drones are destroyed.
        if (changeActiveEquipment || activeEquips == null || (pc != null && pc.dockingUI.playerDocked)) {
            changeActiveEquipment = true;
            if (activeEquips != null) {
                for (i = 0; i < activeEquips.Count; i++) {
                    activeEquips[i].Uninstall();
                }
            }
            activeEquips = new List<ActiveEquipment>();
            tempEnergyExpend = 0;

            ForceRecallDrones();
            if (repairDrones != null) {
                for (i = 0; i < repairDrones.Count; i++) {
                    repairDrones[i].DisableHPBar();
                    Destroy(repairDrones[i].gameObject);
                }
            }
            if (attackDrones != null) {
                for (i = 0; i < attackDrones.Count; i++) {
                    attackDrones[i].DisableHPBar();
                    Destroy(attackDrones[i].gameObject);
                }
            }
            repairDrones = new List<Drone>();
            attackDrones = new List<Drone>();
        }
        if(changePassiveBuffs || passiveBuffs == null || (pc != null && pc.dockingUI.playerDocked)) {
            changePassiveBuffs = true;
            if (passiveBuffs != null) {
                for (i = 0; i < passiveBuffs.Count; i++) {
                    passiveBuffs[i].Uninstall();
                }
            }
            passiveBuffs = new List<PassiveBuff>();
            tempEnergyExpend = 0; 
        }
        
        // Reseting variables
        stats.baseEnergy = 5;
        // baseEnergy is reset to 5 just above, before equipment adds to it.
        stats.weaponCooling = GameDefinitions.shipClassDef[shipClass - 1].baseWeaponCooling; // before AfterShipUpdate (heatsink)
        stats.mass = shipModel.data.mass;
        // Venghi or Tecnomancers models use exhaust 1, Pirates 2, and others 0. This is only
        // applied when no exhaust is chosen yet.
        int matTypeThruster = (stats.modelData.manufacturer == TFaction.Venghi || stats.modelData.manufacturer == TFaction.Tecnomancers) ? 1 : (stats.modelData.manufacturer == TFaction.Pirates) ? 2 : 0;

        if (thrusterMatIndex == -1) {
            thrusterMatIndex = matTypeThruster;
        }

        int tempMatIndex = thrusterMatIndex;

        shieldMatType = -1; // none
        shieldObjType = ObjectType.ShieldHitFX;
        // Applying effects
        Effect effect;
        Equipment equipment;
        int targetEffectType;
        // The first effect's type classifies each equipment for cost and FX; every effect is still
        // applied.
        for (int k = 0; k < equips.Count; k++) {
            equipment = EquipmentDB.GetEquipment(equips[k].equipmentID);
            targetEffectType = equipment.effects[0].type;
            for (int j = 0; j < equipment.effects.Count; j++) {
                effect = equipment.effects[j];
                GetEffect(effect, equips[k].rarity, equips[k].qnt, equipment, equips[k].buttonCode);
                // Any effect of type 2 switches the hull to the multiplier formula below.
                if (effect.type == 2) {
                    singleGen = true;
                }
            }

            // Passive upkeep is charged for everything except thruster, speed, shield (8 to 10)
            // and strafe equipment, whose costs are kept separately.
            if (!equipment.activated && targetEffectType != 3 && targetEffectType != 4 && targetEffectType != 8 && targetEffectType != 9 && targetEffectType != 10 && targetEffectType != 27) {
                stats.energyExpend += equipment.EnergyCost(shipClass, equips[k].rarity) * equips[k].qnt;
            }

            // Get skin material for shield and thruster exhausts
            if (targetEffectType == 3) { // thruster
                stats.impulseEnergyCost = equipment.EnergyCost(shipClass, equips[k].rarity);

                // Faction 3 thrusters use exhaust 2; others use the manufacturer default.
                if (equipment.repReq.factionIndex == 3) {
                    tempMatIndex = 2;
                } else {
                    tempMatIndex = matTypeThruster;
                }
            }

            if(targetEffectType == 27) { // Strafe
                stats.strafeEnergyCost += equipment.EnergyCost(shipClass, equips[k].rarity) * equips[k].qnt;
            }

            if (targetEffectType >= 8 && targetEffectType <= 10) {
                stats.shieldEnergyCost += equipment.EnergyCost(shipClass, equips[k].rarity) * equips[k].qnt;
                // The first shield generator (type 8) picks the hit FX: faction 4 gets the Venghi
                // effect.
                if (shieldMatType < 0 && targetEffectType == 8) {
                    if (equipment.repReq.factionIndex == 4) { // Venghi
                        shieldMatType = 1;
                        shieldObjType = ObjectType.VenghiShieldHitFX;
                    } else {
                        shieldMatType = 0;
                        shieldObjType = ObjectType.ShieldHitFX;
                    }
                }
            }
            // install activated equipment
            if (changeActiveEquipment && equipment.activated && equipment.activeEquipmentIndex >= 0) {
                // Activated equipment is only added when reinstalling, so refreshes do not
                // duplicate it.
                ActiveEquipment.AddActivatedEquipment(equipment, this, equips[k].buttonCode, equips[k].rarity, equips[k].qnt);
            }
            if (equipment.addCargoSpaceForReqItem != 0f && equipment.requiredItemID != -1) {
                cs.AddExtraCargoSpace(equipment.requiredItemID, equipment.addCargoSpaceForReqItem * equips[k].qnt);
            }

            if (equipment.massFlat != 0) {
                stats.mass += equipment.MassFlat(equips[k].rarity) * equips[k].qnt;
            }
        }

        // Percent mass modifiers apply after flat mass. For example, 20 gives × 1.2.
        stats.mass *= 1f + EquipmentDB.GetMass(equips) * .01f;

        if (pc != null) {
            stats.mass *= 1f - PChar.SKMod((int)Skill.PilotMassReduction); // Skill mass reduction affects both ships
        }

        // massFactor is mass / 100, floored at 1; it dampens boost and sets the minimum acceleration.
        massFactor = stats.mass / 100f;
        // massFactor sets the acceleration failsafe at the end and damps the speed boost.
        if (massFactor < 1) {
            massFactor = 1f;
        }

        // Built-in equipment is skipped when the same unique item is already installed.
        if (changeActiveEquipment && builtInEquipmentIDs.Count > 0) {
            Equipment equip;
            BuiltInEquipmentData builtInEquip;
            for(i = 0; i < builtInEquipmentIDs.Count; i++) {
                builtInEquip = shipData.GetBuiltInEquipmentData(builtInEquipmentIDs[i]);
                equip = EquipmentDB.GetEquipment(builtInEquipmentIDs[i]); // get equipment from BuiltInEquipment list

                if (shipData.GetUniqueEquipmentInstalled(equip) == null) {
                    ActiveEquipment.AddActivatedEquipment(equip, this, builtInEquip.key, builtInEquip.rarity);
                }
            }
        }

        // Without a reinstall, existing active equipment only gets AfterShipUpdate.
        if (!changeActiveEquipment) {
            for (i = 0; i < activeEquips.Count; i++) {
                activeEquips[i].AfterShipUpdate();
            }
        }

        changeActiveEquipment = false;
        
        // Passive buffs are added, plus buff 3 when gear charges exist; their objects are created
        // 0.01 seconds later.
        if(changePassiveBuffs && (passiveEquipIDs.Count > 0 || shipData.gearChargeCount > 0)) {
            for(i = 0; i < passiveEquipIDs.Count; i++) {
                PassiveBuff.AddPassiveBuff(passiveEquipIDs[i], this);
            }
            if(shipData.gearChargeCount > 0) {
                PassiveBuff.AddPassiveBuff(3, this);
            }
            Invoke("InitializePassiveBuffs", 0.01f);
        }
        if (!changePassiveBuffs) {
            for (i = 0; i < passiveBuffs.Count; i++) {
                passiveBuffs[i].AfterShipUpdate();
            }
        }
        changePassiveBuffs = false;

        if (!singleGen) {
            stats.baseHP = stats.modelData.hullPoints;
        } else {
            // For example, a modifier of 1.5 on 400 hull points gives 600 before plating.
            float hullModifier = EquipmentDB.GetEffect(equips, 2);
            stats.baseHP = hullModifier * stats.modelData.hullPoints;
        }

        // Plating bonus (always flat)
        stats.baseHP += EquipmentDB.GetEffect(equips, (int)EffectType.HullExtra);

        // Armor Bonus (always flat)
        armor += Mathf.RoundToInt(EquipmentDB.GetEffect(equips, (int)EffectType.ArmorPower));

        // Acceleration is multiplied by the average of accMod and spdMod, then capped. Brake drag
        // is a tenth of it, held between 2 and 4. For example, 25 gives 2.5.
        if (stats.acceleration > 0) {
            stats.acceleration *= (accMod + spdMod) / 2f;
        }
        stats.acceleration = ClampValue(stats.acceleration, 2);
        stats.breakDragValue = stats.acceleration / 10f;
        stats.breakDragValue = Mathf.Clamp(stats.breakDragValue, 2f, 4f);

        if (stats.maxSpeed > 0) {
            stats.maxSpeed *= spdMod;
        }
        stats.maxSpeed = ClampValue(stats.maxSpeed, 3);

        // Strafe is 1 plus accMod times effect 27.
        stats.strafeSpeed = 1f + accMod * EquipmentDB.GetEffect(equips, 27);
        stats.strafeSpeed = ClampValue(stats.strafeSpeed, 4);

        // Rolling needs strafe equipment and a class below 3.
        if (EquipmentDB.GetQuantity(equips, 27) > 0 && shipClass < 3) {
            stats.canRoll = true;
        }

        // For example, effect 5, accMod 1 and mass 200 give (3 + 5) / 2 = 4.
        stats.turnSpeed = (3f + accMod * EquipmentDB.GetEffect(equips, 7)) / (stats.mass / 100f);
        stats.turnSpeed = ClampValue(stats.turnSpeed, 7);

        // Flat and percent warp bonuses apply only when a warp drive gave some distance.
        if (stats.warpDistance > 0) {
            stats.warpDistance += EquipmentDB.GetEffect(equips, 35);
            m = EquipmentDB.GetEffect(equips, 39);
            if(m != 0) {
                stats.warpDistance *= m;
            }
        }

        stats.warpTowageCapacity += (int)EquipmentDB.GetEffect(equips, 47);

        // For example, 40 gives × 0.6.
        m = EquipmentDB.GetEffect(equips, 36) / 100f;
        if (m > 0.95f) {
            m = 0.95f; // Capping at 95% energy reduction
        }
        if (m != 0) {
            stats.warpCostPerSector *= 1f - m;
        }

        stats.scannerJumpGateBonus = (int)EquipmentDB.GetEffect(equips, 37);

        diminishFactor = GameDefinitions.shipClassDef[shipClass - 1].diminishReturns;

        // The acceleration skill halves the diminishing factor for boosters.
        if (pc != null && PChar.Char.SK[(int)Skill.PilotAcceleration] == 1) {
            m = EquipmentDB.GetDiminishingEffect(equips, 5, diminishFactor / 2f); // Half negative for the acceleration skill
        } else {
            m = EquipmentDB.GetDiminishingEffect(equips, 5, diminishFactor); // Speed boosters
        }
        // For example, m 30, massFactor 1.5 and maxSpeed 30 give 20 / 40 × 0.9 = 0.45.
        stats.speedBoost = (m / massFactor) / (stats.maxSpeed + 10) * 0.9f; // M / massFactor = M to be adjusted based on ship mass. Ship Velocity + 10 to ensure maintained added speed on higher velocities
        stats.speedBoostCost = (int)(EquipmentDB.GetActiveEnergyCost(equips, 5, shipClass) * (1f + m / 100f));
        
        if (pc != null && PChar.Char.SK[(int)Skill.PilotEnergyMan] == 1 && isPlayer) {
            stats.speedBoostCost *= .8f; // Pilot ENergy Management lowers boost cost in -20%
        }

        // accMod is reused here as mass / 80, floored at 1. For example, base 50 plus effect 10 on
        // mass 160 gives 0.6 / 2 = 0.3.
        accMod = stats.mass / 80f; // Divided by 80 to make it even less sensitive than mass/100
        if(accMod < 1) {
            accMod = 1;
        }
        stats.stabilization = (GameDefinitions.shipClassDef[shipClass - 1].baseStabilization + EquipmentDB.GetEffect(equips, 12)) / 100f / (accMod); // unstabilization

        if (stats.stabilization > 2) {
            stats.stabilization = 2;
        }

        // A nebula divides scanner power by 3; for the player, the Navigation skill then restores
        // part of it.
        if (nebula) {
            stats.scannerPower /= 3;
            if (pc != null) {
                stats.scannerPower = (int)(stats.scannerPower * (1 + PChar.SKMod((int)Skill.Navigation)));
            }
        }

        stats.sensorPower = 1f + EquipmentDB.GetDiminishingEffect(equips, 44, .2f); // maximum doubled power

        InstalledEquipment sp = GetInstalledEquipment(30); // Spotlight
        if (sp != null) {
            InstantiateSpotlight(sp.rarity);
            // The spotlight cost is stored before the player's saved light state turns it on.
            stats.spotlightEnergyCost = EquipmentDB.GetEnergyExpend(equips, 16, true);
            if (pc && GameData.data.lightsOn) {
                TurnSpotlightsOnOff(1);
            }
        } else {
            stats.spotlightEnergyCost = 0;
            if (spotlightObj != null) {
                Destroy(spotlightObj);
            }
        }

        // Held until near the end so the heat cooling multiplier applies after class base cooling
        // and equipment updates.
        coolingBonus = EquipmentDB.GetEffect(equips, 19) / 100f;

        // Every slot gets the class heat cap.
        for (i = 0; i < slotHeatCap.Length; i++) {
            slotHeatCap[i] = GameDefinitions.shipClassDef[shipClass - 1].weaponSlotHeat;
        }

        // For example, class 3 gives 0.10.
        diminishFactor = .04f + shipClass * 0.02f;

        dmgBonus = EquipmentDB.GetDiminishingEffect(equips, 13, diminishFactor) / 100f;

        stats.maxFluxCharges = Mathf.RoundToInt(EquipmentDB.GetEffect(equips, 51));

        stats.miningSpeedBonus = EquipmentDB.GetEffect(equips, 22) / 100f;
        stats.miningLootBonus = EquipmentDB.GetEffect(equips, 34) / 100f;
        stats.scavengeLootBonus = EquipmentDB.GetEffect(equips, 32) / 100f;
        stats.scavengeTLBonus = (int)EquipmentDB.GetEffect(equips, 33);

        // Space values come from the model each run, so skill and difficulty bonuses below are not
        // compounded.
        shipData.weaponSpace = shipModel.data.weaponSpace;
        shipData.equipmentSpace = shipModel.data.equipSpace;
        cs.cargoSpace = shipModel.data.cargoSpace;
        cs.cargoSpace = Mathf.RoundToInt(cs.cargoSpace * (1f + EquipmentDB.GetEffect(equips, 45) / 100f));
        cs.passengerSpace = shipModel.data.passengers;
        if (pc != null) {
            if (shipData.isPlayerCharacter) {
                shipData.equipmentSpace = Mathf.CeilToInt(shipData.equipmentSpace * (1 + PChar.SKMod((int)Skill.Astronavigation)));
                cs.cargoSpace = Mathf.CeilToInt(cs.cargoSpace * (1 + PChar.SKMod((int)Skill.Organization)));
            }
            // Difficulty -1 raises cargo space by 50% for the player.
            if (GameData.data.difficulty == -1) { // Cargo capacity +50% in cadet difficulty
                cs.cargoSpace = Mathf.CeilToInt(cs.cargoSpace * 1.5f);
            }
        }

        // The model's size scale becomes the root scale; rigidbody mass is mass / 100.
        tf.localScale = new Vector3(shipModel.data.sizeScale, shipModel.data.sizeScale, shipModel.data.sizeScale);
        GetComponent<Rigidbody>().mass = stats.mass / 100f;

        // A ship at full HP stays full after baseHP changes below.
        bool changeToMaxHP = false;
        if (currHP == baseHP) {
            changeToMaxHP = true;
        }

        fXUpVector = new Vector3(0, GameDefinitions.shipClassDef[shipClass - 1].FXScale, 0);

        // Player extras: weapon space bonuses, trade and analyzer values, ship bonuses, mode 1
        // perks, fleet bonuses, camera, and the checks that switch off shields or engines.
        if (pc != null) { // Player ship extra: apply character bonuses when Player ship
            if (shipData.weaponSpace > 0 && shipData.isPlayerCharacter) {
                if(PChar.Char.SK[(int)Skill.SpecializeOutlaw] == 1) {
                    shipData.weaponSpace += shipClass;
                }
                if (shipClass <= 3 && PChar.HasPerk(309)) {
                    shipData.weaponSpace++;
                }
            }

            PChar.Char.SetTradeCodex((int)EquipmentDB.GetEffectRaw(equips, 23));
            PChar.Char.asteroidAnalyzer = (int)EquipmentDB.GetEffectRaw(equips, 41);
            ApplyShipBonus();

            stats.ApplyCharacter();
            ApplyPerks(1);
            ApplyFleetBonuses();

            GameObject.FindGameObjectWithTag("MainCamera").GetComponent<CameraControl>().AdjustCamera(shipClass);

            // With no shield, no energy capacity or no generation, shields or engines are forced
            // to level -3.
            if(stats.baseShield <= 0) {
                stats.currShield = 0;
                energyMmt.level[1] = -3;
            }
            if(stats.baseEnergy < 1) {
                stats.currShield = 0;
                energyMmt.level[1] = -3;
                energyMmt.level[2] = -3;
            }
            if (stats.energyGenerated <= 0) {
                stats.currShield = 0;
                energyMmt.level[1] = -3;
                energyMmt.level[2] = -3;
            }

            pc.GetMainWeaponSpeed();
            AdjustSounds();
            SetThrusters(0);
            if (GameData.data.gameMode != 1) {
                GenData.UnlockShip(stats.modelData.id);
                if (GameData.data.permadeath) {
                    GenData.FlushTempStuff();
                }
            }

            // A change in sensor power refreshes the galaxy map and jumpgates.
            if(pc.lastSensorPower != stats.sensorPower) {
                if (GalaxyMap.instance != null) {
                    GalaxyMap.instance.ApplyCharacterChanges();
                }
                GameManager.instance.UpdateJumpgates();
            }
            pc.lastSensorPower = stats.sensorPower;
            if (isPlayer) {
                stats.globalEfficiencyBonus += PChar.Char.SK[(int)Skill.SkillID.OutstandingPilot] * 0.01f; // Outstanding Pilot

                PChar.Char.techLevelXpMod += EquipmentDB.GetEffect(equips, 71);
                PChar.Char.spacePilotXpMod += EquipmentDB.GetEffect(equips, 72);
                PChar.Char.fleetCommanderXpMod += EquipmentDB.GetEffect(equips, 73);
                PChar.Char.geologyXpMod += EquipmentDB.GetEffect(equips, 74);
                PChar.Char.explorerXpMod += EquipmentDB.GetEffect(equips, 75);
            }
            if (PChar.Char.SK[(int)Skill.Leadership] == 1) { // leadership
                stats.globalEfficiencyBonus += 0.05f;
            }
        } else { // AI
            // AI extras: ship bonuses, perks, fleet bonuses, then leader bonuses for fleet members
            // or AI bonuses and HP scaling for others.
            int shipLevel = aic.Char.level;

            ApplyShipBonus(); // AI extra: apply Ship bonuses even if not Player (only Perks, fleet role and mods)
            ApplyPerks(1);
            ApplyFleetBonuses();

            if (aic.Char is PlayerFleetMember) {
                CrewMember leader = CrewDB.GetCrewMember((aic.Char as PlayerFleetMember).crewMemberID);
                if (leader != null) {
                    crew.ApplyShipBonuses(leader.GetAllSkillShipBonus(), this);
                }
            } else {
                stats.ApplyAIBonus(aic.Char);

                // Non-fleet AI HP shrinks when the model's level exceeds the character's, floored
                // at 26% + 4% per class. For example, 1000 HP at model level 20 and character
                // level 10 gives 500; at level 5 it gives 250, raised to the class 3 floor of 380.
                float minHp = stats.baseHP * (0.26f + 0.04f * shipClass);

                if (stats.modelData.level > aic.Char.level) {
                    stats.baseHP *= (float)shipLevel / stats.modelData.level;
                }

                if (stats.baseHP < minHp) {
                    stats.baseHP = minHp;
                }

                baseHP = stats.baseHP;
            }

            // Each gunner level adds 2% damage.
            dmgBonus += aic.Char.gunnerLevel * 0.02f;

            // Fast Escort
            if (aic is AIMercenary && (aic as AIMercenary).guardTarget != null && (aic as AIMercenary).guardTarget.CompareTag("Player")) {
                // Mercenaries guarding the player get faster acceleration, speed and boost.
                stats.acceleration *= 1.3f;
                stats.maxSpeed += 20f;
                stats.speedBoost *= 1.3f;
            }

            // Destroy audio in thrusters (AI ships don't need deactivation)
            Destroy(thrusters.GetComponentInChildren<AudioSource>());

            // Tactics and travel speed are set from the final stats.
            aic.Char.DefineTactics(stats.modelData.shipClass, this);
            aic.GetTravelSpeed();

            // Reseting/Generating the Aggro System in case of "phoenix" ship versions or even faction change
            if (aic.aggro == null) {
                // The aggro table is created only if missing.
                aic.aggro = new AggroSystem(this, aic.Char.factionIndex);
            }

            // Get quantity of drone types
            if (activeEquips.Count > 0) {
                // Repair and attack drone bays are sorted by first effect type 17 or 18.
                aic.repairDronesAE = new List<ActiveEquipment>();
                aic.attackDronesAE = new List<ActiveEquipment>();
                for (i = 0; i < activeEquips.Count; i++) {
                    if (activeEquips[i].equipment.effects[0].type == 17) { // Repair Drone Bay
                        aic.repairDronesAE.Add( activeEquips[i] );
                    }
                    if (activeEquips[i].equipment.effects[0].type == 18) { // Attack Drone Bay
                        aic.attackDronesAE.Add( activeEquips[i] );
                    }
                }
            }
            if(friendlyAi && PChar.Char.SK[(int)Skill.Leadership] == 1) { // same as player
                stats.globalEfficiencyBonus += 0.05f;
            }
        }

        // Crew skill bonuses apply after ship, perk and fleet bonuses.
        crew.ApplyShipBonuses(skillShipBonusList, this);

        // Apply crew trait bonuses on ship
        BaseCharacter baseChar;
        if (pc != null) {
            baseChar = PChar.Char;
        } else {
            baseChar = aic.Char;
        }
        crew.ApplyTraitShipBonuses(this, aic, baseChar);

        if (pc != null) {
            PChar.ApplySoloFlyingBonuses();
        }

        if (weaponSlots.childCount == 0) { // make sure to turn off weapons when the ship has no weapon holder mounting point
            shipData.weaponSpace = 0;
        }

        if(shipData.gearChargeCount > 0) {
            if(GetPassiveBuff(2) != null) { // gear overdrive
                // Each gear charge adds 0.4% efficiency. For example, 5 charges give 0.02.
                stats.globalEfficiencyBonus += 0.004f * shipData.gearChargeCount;
            }
        }

        // Efficiency is updated before the crew multipliers below read it.
        crew.UpdateEfficiency();
        
        stats.weaponCooling *= 1f + coolingBonus;
        
        SetCarrierControl(stats.modelData);
        // The energy modifiers are refreshed after all bonuses and before clamping to valueMod.
        energyMmt.SetModifier(this);
        if (pc != null) {
            playerUIControl.UpdateEnergyPanel();
        }
        

        // Scanner power is floored at 100 after scientist efficiency.
        stats.baseEnergy *= crew.efficiency[(int)CrewType.Engineer];
        stats.scannerPower = (int)(stats.scannerPower * crew.efficiency[(int)CrewType.Scientist]);
        if(stats.scannerPower < 100) {
            stats.scannerPower = 100;
        }
        stats.sensorPower *= crew.efficiency[(int)CrewType.Scientist];
        if(stats.sensorPower < 0) {
            stats.sensorPower = 0; // only 0 if nebula ship / -2 was used
        }
        stats.warpDistance *= crew.efficiency[(int)CrewType.Scientist];
        stats.warpCostPerSector /= crew.efficiency[(int)CrewType.Scientist];

        // Use trader mod for specialized fleet role
        m = crew.efficiency[(int)CrewType.Trader];
        // Trader efficiency scales mining, scavenging and trade fully. Cargo is floored at 0.75;
        // for example, 0.6 gives × 0.6 and cargo × 0.75.
        stats.miningSpeedBonus *= m;
        stats.miningLootBonus *= m;
        stats.scavengeLootBonus *= m;
        stats.tradeMod *= m;
        if (m < 0.75f) {
            m = 0.75f;
        }
        cs.cargoSpace = Mathf.RoundToInt(cs.cargoSpace * m);

        // The final baseHP is stored, then HP, energy and shield are clamped to their new
        // maximums.
        baseHP = stats.baseHP;
        if (changeToMaxHP) {
            currHP = baseHP;
        }
        if (stats.currEnergy > stats.baseEnergy) {
            stats.currEnergy = stats.baseEnergy;
        }
        if (stats.currShield > stats.baseShield * energyMmt.valueMod(1)) {
            stats.currShield = stats.baseShield * energyMmt.valueMod(1);
        }
        if(currHP > baseHP) {
            currHP = baseHP;
        }

        // armorMod applies once here, after all flat armor. For example, 100 at 0.2 gives 120.
        armor = Mathf.RoundToInt(armor * (1f + armorMod));

        // Extra stabilization shenanigans
        maxLeanValue = GameDefinitions.shipClassDef[shipClass - 1].maxLeanValue;
        // Lean is switched off for classes above 4.
        if (shipClass > 4 && maxLeanValue > 0) {
            maxLeanValue = 0;
        }

        // Recalculated last so generation uses the final crew efficiency and the spotlight state.
        CalculateEnergy();

        // Remining failsafes to make sure the player can control/warp out.
        if (stats.acceleration <= 3) {
            // Minimum acceleration scales with massFactor: mass 300 gives 9.
            stats.acceleration = 3 * massFactor;
        }
        if (stats.maxSpeed <= 4) {
            stats.maxSpeed = 4;
        }
        

        // Turn speed is stored after all changes.
        baseTurnSpeed = stats.turnSpeed;
        AdjustMinimapIcon(1f);
        SetThrusterExhaustMat(tempMatIndex);

        // The player's explorer values raise loot range (halved in a nebula) and cut warp cooldown
        // and cost.
        if (pc != null && isPlayer) {
            stats.lootDetectionRange += Mathf.RoundToInt(PChar.Explorer(true) * 10 * (1 + PChar.SKMod((int)Skill.Explorer) * 2));
            if(nebula) {
                stats.lootDetectionRange /= 2;
            }
            stats.warpCooldownTime *= 1f - PChar.Explorer(true) * 0.0075f;
            stats.warpCostPerSector *= 1f - PChar.Explorer(true) * 0.005f;
        }
        if(pc != null) {
            pc.AdjustScannerRadius(stats.scannerPower);
        }
		// Saved active equipment states are applied again after the rebuild.
		InvokeGetAESaveStates(.11f);
    }

    void SetCarrierControl(ShipModelData shipData) {
        CarrierControl cc;
        // Models with hangar space get or reuse a carrier control; others lose it.
        if (shipData.hangarShipSpace > 0) {
            cc = transform.GetComponent<CarrierControl>();
            bool newCC = false;
            if (cc == null) {
                cc = gameObject.AddComponent<CarrierControl>();
                newCC = true;
            }
            cc.Setup(this, shipData, newCC);
        } else {
            cc = transform.GetComponent<CarrierControl>();
            if(cc != null) {
                Destroy(cc);
            }
        }
    }

    void ApplyFleetBonuses() {
        if (aic != null) {
            // A mercenary with a guard target copies that ship's model, enhancement, role and crew
            // bonuses. If the target is the player ship, the player's NavCom skill and perk fleet
            // effects are added too.
            if (aic is AIMercenary && (aic as AIMercenary).guardTarget != null) {
                SpaceShip ss = (aic as AIMercenary).guardTarget.GetComponent<SpaceShip>();
                ShipModelData m = ss.stats.modelData;

                for (int i = 0; i < m.modelBonus.Length; i++) {
                    m.modelBonus[i].ApplyFleetShipBonus(this, 1);
                }
                if (ss.shipData.enhancements != null) {
                    for (int i = 0; i < ss.shipData.enhancements.Count; i++) {
                        ShipBonusDB.Get(ss.shipData.enhancements[i]).ApplyFleetShipBonus(this, 1);
                    }
                }
                GameDefinitions.shipRoleDef[(int)m.shipRole].ApplyFleetShipBonuses(this);
                if (ss.skillShipBonusList != null) {
                    ss.crew.ApplyFleetShipBonuses(ss.skillShipBonusList, this);
                }
                ss.crew.ApplyTraitFleetShipBonuses(this);
            
                if (ss.pc != null) {
                    if (PChar.Char.SK[(int)Skill.SkillID.NavCom] == 1) { // NavCom display in fleet view
                        armor += 90;
                    }

                    for (int i = 0; i < PChar.Char.perks.Count; i++) {
                        PerkDB.Get(PChar.Char.perks[i].perkID).ApplyFleetEffects(this, 1);
                    }
                }
            }
        } else if (!shipData.isPlayerCharacter) { // if fleet ship
            // A non-AI ship that is not the player character's ship gets the NavCom armor and perk
            // fleet effects directly.
            if (PChar.Char.SK[(int)Skill.SkillID.NavCom] == 1) { // NavCom display in fleet view
                armor += 90;
            }

            for (int i = 0; i < PChar.Char.perks.Count; i++) {
                PerkDB.Get(PChar.Char.perks[i].perkID).ApplyFleetEffects(this, 1);
            }
        }
    }

    /// <summary>
    /// Returns the first installed entry with that ID, or null.
    /// </summary>
    InstalledEquipment GetInstalledEquipment(int equipmentID) {
        List<InstalledEquipment> ie = shipData.equipments;
        for (int i = 0; i < ie.Count; i++) {
            if (ie[i].equipmentID == equipmentID) {
                return ie[i];
            }
        }
        return null;
    }

    public void EWarpRepair() {
        // The repair is rounded to whole HP and capped at max HP.
        currHP += Mathf.RoundToInt(baseHP * stats.eWarpRepair);
        if (currHP > baseHP) {
            currHP = baseHP;
        }
    }

    public void ApplyPreShipBonus(List<InstalledEquipment> equips, BaseCharacter character) {
        // Order: role, faction, model, enhancements, perks. The effect 69 bonus is added last, and
        // the later bonus calls multiply enhancements by 1 + that value, so this must run first.
        GameDefinitions.shipRoleDef[(int)stats.modelData.shipRole].ApplyPreShipBonuses(this);
        ShipBonus[] b = FactionDB.GetFaction((int)stats.modelData.manufacturer).shipBonuses;
        if (b != null) {
            for (int i = 0; i < b.Length; i++) {
                b[i].ApplyPreBonus(this, 1);
            }
        }
        b = stats.modelData.modelBonus;
        if (b != null) {
            for (int i = 0; i < b.Length; i++) {
                b[i].ApplyPreBonus(this, 1);
            }
        }
        if (shipData.enhancements != null) {
            for (int i = 0; i < shipData.enhancements.Count; i++) {
                ShipBonusDB.Get(shipData.enhancements[i]).ApplyPreBonus(this, 1);
            }
        }
        List<CharPerk> perks = character.perks;
        if (perks != null) {
            for (int i = 0; i < perks.Count; i++) {
                PerkDB.Get(perks[i].perkID).ApplyPreEffects(this, perks[i].level);
            }
        }
        stats.enhancementModBonus += EquipmentDB.GetEffect(equips, 69);
    }

    // To be used by tooltips
    public void ApplyCharacterShipBonus(BaseCharacter baseCharacter) {
        GameDefinitions.shipRoleDef[(int)stats.modelData.shipRole].ApplyCharacterBonuses(baseCharacter);
        ShipBonus[] b = FactionDB.GetFaction((int)stats.modelData.manufacturer).shipBonuses;
        if (b != null) {
            for (int i = 0; i < b.Length; i++) {
                b[i].ApplyBonus(baseCharacter, 1);
            }
        }
        b = stats.modelData.modelBonus;
        if (b != null) {
            for (int i = 0; i < b.Length; i++) {
                b[i].ApplyBonus(baseCharacter, 1);
            }
        }
        if (shipData.enhancements != null) {
            for (int i = 0; i < shipData.enhancements.Count; i++) {
                ShipBonusDB.Get(shipData.enhancements[i]).ApplyBonus(baseCharacter, 1, 1 + stats.enhancementModBonus);
            }
        }
    }

    // To be used by tooltips
    public void ApplyShipBonus() {
        GameDefinitions.shipRoleDef[(int)stats.modelData.shipRole].ApplyShipBonuses(this);
        ShipBonus[] b = FactionDB.GetFaction((int)stats.modelData.manufacturer).shipBonuses;
        if (b != null) {
            for (int i = 0; i < b.Length; i++) {
                b[i].ApplyBonus(this, 1);
            }
        }
        b = stats.modelData.modelBonus;
        if (b != null) {
            for (int i = 0; i < b.Length; i++) {
                b[i].ApplyBonus(this, 1);
            }
        }
        if (shipData.enhancements != null) {
            for (int i = 0; i < shipData.enhancements.Count; i++) {
                ShipBonusDB.Get(shipData.enhancements[i]).ApplyBonus(this, 1, 1 + stats.enhancementModBonus);
            }
        }
    }

    /// <summary>
    /// Player perks apply only on the player character's ship, at 60% in game mode 2. An AI's perks
    /// replace the player's when aic is set. Mode 1 applies ship effects, and mode 2 applies
    /// character effects.
    /// </summary>
    public void ApplyPerks(int mode) {
        float mod = 1;
        List<CharPerk> perks = null;
        if (pc) {
            if (!shipData.isPlayerCharacter) {
                return;
            }
            perks = PChar.Char.perks; // perks to Player Character
            if(GameData.data.gameMode == 2) {
                mod = 0.6f;
            }
        }
        if (aic) {
            perks = aic.Char.perks; // perks to AI character
        }
        if (perks == null || perks.Count == 0) {
            return;
        }

        Perk perk;
        if (mode == 1) {
            for (int i = 0; i < perks.Count; i++) {
                perk = PerkDB.Get(perks[i].perkID);
                perk.ApplyEffects(this, perks[i].level, mod);
            }
        }
        if (mode == 2) {
            for (int i = 0; i < perks.Count; i++) {
                perk = PerkDB.Get(perks[i].perkID);
                if (pc) {
                    perk.ApplyCharEffects(PChar.Char, mod);
                } else {
                    perk.ApplyCharEffects(aic.Char, mod);
                }
            }
        }

    }

    // ===============================================================
    public override void VerifyShipCollision(Entity otherEntity) {
        // Only mercenaries check docking on collision.
        if (aic && aic is AIMercenary) {
            (aic as AIMercenary).VerifyDockingCollision(otherEntity);
        }
    }
    // ==============================================================
    // FLUX
    public float GetFluxBonus(int mode) {
        // Without charges every mode returns 1. For example, a flux speed bonus of 0.2 gives 1.2
        // for mode 0. Modes 1 to 3 give boost, crit chance and crit damage.
        if(fluxChargeSys.charges <= 0) {
            return 1;
        }
        if(mode == 0) { // Speed
            return 1 + stats.flux_maxSpeedBonus;
        }
        if(mode == 1) { // Speed Booster
            return 1 + stats.flux_speedBoostBonus;
        }
        if(mode == 2) { // Crit Chance
            return 1 + stats.flux_critChanceBonus;
        }
        if(mode == 3) { // Crit Damage
            return 1 + stats.flux_critDamageBonus;
        }

        return 1;
    }
}
