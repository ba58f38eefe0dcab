/*
 * Runs one ship-owned drone: Launch takes it out of the hangar by consuming one (3, 23) item from
 * the owner's cargo, and Update then steers it at its target each frame and fires or holds its
 * single installed weapon. Timed passes run SetActions every 0.5 s to leash, retarget or recall
 * it, and CheckIdealDistanceFromTarget every 0.15 s to tune its standoff distance. Recall sets
 * returning so Update flies it home, where Dock deactivates it and stores the item back; Die
 * resets it the same way and may drop loot, explode and relaunch. The shared state is
 * target/targetEntity, the three distances and the inHangar, returning and suiciding flags. The
 * static GetStats builds a tooltip from the same GetDroneWeapon and DroneModifiers formulas that
 * ApplyStats uses at runtime.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Drone : Entity {

    /// <summary>
    /// Overwritten by ApplyStats at Start and on every hangar launch, so the inspector value only
    /// matters before then.
    /// </summary>
    [Tooltip("1 == no change (100% damage)")]
    public float dmgMod = 1;

    [Tooltip("1 == Repair drone by default, 2 == Attack")]
    public int droneType = 1;
    [Tooltip("Mark (attack): 1, 2, 3 or type (mining): 4, 5")]

    public int droneVar = 1;

    /// <summary>
    /// Set by Launch, FindNewTarget or SearchForAsteroids and cleared by ClearTarget; a null target
    /// at the end of SetActions makes the drone recall itself.
    /// </summary>
    public Transform target;
    public Transform owner;
    /// <summary>
    /// Start, ApplyStats, Launch and Dock dereference this, so it must be assigned before Start;
    /// FindNewTarget fills it from owner if it is still null.
    /// </summary>
    public SpaceShip ownerSS;

    /// <summary>
    /// When nonzero, Die calls CreateExplosion, whose peak damage is baseHP times this value.
    /// </summary>
    public float explodeOnDestroyMod;
    [HideInInspector]
    public float baseSpeed;
    public bool partsRecovery;
    public bool autoTargeting;
    public AudioClip dockingAudio;

    [HideInInspector]
    public float energyCost = 2;

    /// <summary>
    /// Launch reads this to choose between a full launch from the cargo item and a plain retarget.
    /// </summary>
    public bool inHangar = true;

    public bool returning;
    public bool suiciding;

    /// <summary>
    /// Both timers start above zero, so the first position fix runs after 1 s and the first
    /// SetActions after 0.5 s.
    /// </summary>
    float fixPositionTime = 1;
    float setActionTime = 0.5f;
    /// <summary>
    /// Remembers whether HoldFire was already sent, so leaving firing range calls HoldFire once
    /// instead of every frame.
    /// </summary>
    bool standBy = true;
    /// <summary>
    /// Copied from the owner's AIControl in Awake and passed to EarnXP when a player kills the
    /// drone.
    /// </summary>
    int level = 1;
    public KeyCode key;

    public ActiveEquipment ae;

    Weapon weapon;
    Entity targetEntity;

    /// <summary>
    /// desiredDistance is the standoff range the drone steers toward; lockDistance is the edge of
    /// the firing window and the switch to full cruise speed; minDistance is the lower edge of the
    /// firing window.
    /// </summary>
    public float desiredDistance;
    public float lockDistance;
    public float minDistance;
    float targetDistance;
    /// <summary>
    /// Starts at 0, so the first distance check runs on the first frame that has a target.
    /// </summary>
    float checkDistanceTimer;
    /// <summary>
    /// Leash radius; Start replaces it with 250 + 5 × owner scale x (scale 4 gives 270), and
    /// SetActions recalls beyond it.
    /// </summary>
    float maxDistance = 250;
    public override int sizeClass { get { return 01; } }
    /// <summary>
    /// Mining variants require droneType 2, so isAttackDrone is also true for them and they fire
    /// without checking target HP.
    /// </summary>
    public bool isMiningDrone { get { return droneType == 02 && (droneVar == 04 || droneVar == 05); } }
    public bool isRepairDrone { get { return droneType == 01; } }
    public bool isAttackDrone { get { return droneType == 02; } }

    /// <summary>
    /// The collision ignore and the level copy run only if owner is already assigned when Awake
    /// runs; otherwise level stays 1.
    /// </summary>
    protected override void Awake () {
		base.Awake();
        if(owner != null){
            Physics.IgnoreCollision(owner.GetComponent<Collider>(), transform.GetComponent<Collider>());
            level = owner.GetComponent<AIControl>().Char.level;
        }
	}

    protected override void Start () {
        base.Start();
        // ApplyStats runs before currHP is filled, so a fresh drone starts at the modified baseHP.
        ApplyStats();
        currHP = baseHP;
        // InstallWeapon can lower minDistance to the weapon range minus 5; desired distances are
        // recomputed on later launches and retargets.
        InstallWeapon();
        maxDistance = 250 + (owner.localScale.x * 5);
        ffSys = ownerSS.ffSys;
    }

    /// <summary>
    /// Rebuilds the combat stats from the owner's current modifiers; it is called at Start and on
    /// each hangar launch.
    /// </summary>
    void ApplyStats () {
        DroneModifiers droneMods = ownerSS.stats.droneMods;
        // Without modifiers only dmgMod, HP and speed are reset, so partsRecovery, autoTargeting
        // and explodeOnDestroyMod keep their previous values.
        if(droneMods != null) {
            dmgMod = 1 + droneMods.dmgMod;
            baseSpeed = droneMods.GetFinalSpeed(droneVar, ae.rarity, ae.equipment.rarityMod);
            baseHP = droneMods.GetTotalHP(droneVar, ae.rarity, ae.equipment.rarityMod);
            partsRecovery = droneMods.partsRecovery;
            autoTargeting = droneMods.autoTargeting;
            explodeOnDestroyMod = droneMods.explodeOnDestroyMod;
        }
        else {
            dmgMod = 1;
            baseHP = DroneModifiers.GetBaseHP(droneVar, ae.rarity, ae.equipment.rarityMod);
            baseSpeed = DroneModifiers.GetBaseSpeed(droneVar, ae.rarity, ae.equipment.rarityMod);
        }
        // Example: mods.dmgMod 0.2 gives 1.2, then a general mod of 1.1 and a weapon-type mod of
        // 1.05 give about 1.386.
        dmgMod *= ownerSS.DamageMod(0); // gun type damage boost
        dmgMod *= ownerSS.DamageMod((int)GetDroneWeapon(droneType, droneVar).type);
        // Clamps currHP when new modifiers shrink baseHP, so a live drone cannot keep more HP than
        // its new maximum.
        if(currHP > baseHP) currHP = baseHP;
    }

    /// <summary>
    /// Formats the drone item's tooltip in rich text; if PlayerControl.inst is null, dmgMod stays 1
    /// and only base speed and HP are shown.
    /// </summary>
    public static string GetStats (Equipment equipment, int rarity) {
        if(equipment == null) return "";
        string s = "<size=13>";
        SpaceShip spaceShip = null;
        DroneModifiers droneMods = null;
        if(PlayerControl.inst != null){
            spaceShip = PlayerControl.inst.GetSpaceShip;
            droneMods = spaceShip.stats.droneMods;
        }
        // The first effect encodes the variant in its value; effect type 17 maps to droneType 1
        // and any other type to 2.
        int var = (int)equipment.effects[0].value;
        int type = equipment.effects[0].type;
        type = type == 17 ? 01 : 02;
        TWeapon wpn = GetDroneWeapon(type, var);
        float dmgMod = 1;
        if(droneMods != null) dmgMod = 1 + droneMods.dmgMod;
        if(spaceShip != null) {
            dmgMod *= spaceShip.DamageMod(0);
            dmgMod *= spaceShip.DamageMod((int)wpn.type);
        }
        s += "<size=14>";
        float b, d;
        // Beam weapons get only the DPS line, without a per-hit damage figure.
        if(wpn.compType != WeaponCompType.BeamWeaponObject) {
            b = wpn.Dmg(rarity);
            d = b * dmgMod;
            // A value is highlighted when boosted above base or when rarity exceeds 1; otherwise
            // it is shown in silver.
            s += ColorSys.gray + Lang.Get(5, 138) + ": </color><b>" +
                (d > b || rarity > 1 ? ColorSys.infoPos : ColorSys.silver) + d.ToString("0.#") + "</color></b>     ";
        } 
        b = wpn.DPS(rarity);
        d = b * dmgMod;
        s += ColorSys.gray + Lang.Get(5, 137) + ": </color><b>" +
            (d > b || rarity > 1 ? ColorSys.infoPos : ColorSys.silver) + d.ToString("0.#") + "</color></b>";

        s += ColorSys.gray + "\n" + Lang.Get(5, 236) + ": </color>" + wpn.GetNameModified(rarity, 1);
        s += "</size>";
        // stats other than dmg
        b = d = DroneModifiers.GetBaseSpeed(var, rarity, equipment.rarityMod);
        if(droneMods != null) d = droneMods.GetFinalSpeed(var, rarity, equipment.rarityMod);
        s += ColorSys.gray + "\n" + Lang.Get(0, 145) + ": </color><b>" +
            (d > b || rarity > 1 ? ColorSys.infoPos : ColorSys.silver) + d.ToString("0") + "</color> " + Lang.perSec + "</b>";
        b = d = DroneModifiers.GetBaseHP(var, rarity, equipment.rarityMod);
        if(droneMods != null) d = droneMods.GetTotalHP(var, rarity, equipment.rarityMod);
        s += ColorSys.gray + "\n" + Lang.Get(0, 399) + ": </color><b>" +
            (d > b || rarity > 1 ? ColorSys.infoPos : ColorSys.silver) + d.ToString("0") + "</color></b>";
        // Kept for the explosion line, so the preview equals explodeOnDestroyMod × total HP, the
        // same product CreateExplosion uses with the runtime baseHP; 0.5 × 40 gives 20.
        float hpTotal = d;
        // Cargo and required item, used for mining drones.
        if(equipment.requiredItemID >= 0 && equipment.addCargoSpaceForReqItem > 0) {
            string cargoSpaceStr = "</color><b>+" + equipment.addCargoSpaceForReqItem.ToString("0.#") + "</b>" + ColorSys.gray;
            string reqItemName = ItemDB.GetItemNameModified(equipment.requiredItemID, 1);
            s += ColorSys.gray + "\n" + Lang.Get(5, 436, cargoSpaceStr, "</color>" + reqItemName + ColorSys.gray) + "</color>";
        }
        // The auto-targeting line also appears for mining variants (type 2, var 4 or 5), because
        // SetActions makes them search for asteroids on their own.
        if((droneMods != null && droneMods.autoTargeting) || (type == 2 && (var == 4 || var == 5))) {
            s += "\n" + ColorSys.infoText2 + Lang.Get(0, 423) + "</color>";
        }
        if(droneMods != null) {
            if(droneMods.partsRecovery) s += "\n" + ColorSys.infoText2 + Lang.Get(0, 426, "<b>" + Lang.Get(3, 46) + "</b>") + "</color>";
            if(droneMods.explodeOnDestroyMod != 0) {
                string explosionDmgStr = "<b>" + (droneMods.explodeOnDestroyMod * hpTotal).ToString("0") + "</b>";
                s += "\n" + ColorSys.infoText2 + Lang.Get(0, 428, explosionDmgStr) + "</color>";
            }
        }

        s += "</size>";
        return s;
    }

    /// <summary>
    /// Returns false only when a hangar launch cannot consume the cargo item; the drone then stays
    /// inactive and the warning appears only for the player's ship.
    /// </summary>
    public bool Launch (Transform newTarget, bool allowFailSound = true) {
        if(inHangar) {
            if(!ownerSS.cs.ConsumeItemVerified(3, 23, 1)) {
                if(owner.CompareTag("Player")) {
                    InfoPanelControl.inst.ShowWarning(Lang.Get(23, 9, "<b>" + Lang.Get(3, 46) + "</b>"), 1, allowFailSound);
                }
                return false;
            }
            // Spawns at a random point within 3 units of the owner on the XZ plane.
            Vector2 spawnPosAdjust = Random.insideUnitCircle * 3;
            transform.position = owner.position + new Vector3(spawnPosAdjust.x, 0, spawnPosAdjust.y);
            target = newTarget;
            if(target != null)
                targetEntity = target.GetComponent<Entity>();

            gameObject.SetActive(true);
            inHangar = false;
            returning = false;
            suiciding = false;
            // Stats are reapplied on every launch so the owner's current modifiers take effect,
            // and GetDesiredDistance follows so it can use the new target.
            ApplyStats();
            GetDesiredDistance();
        }
        else {
            // An active drone just switches target and cancels any return or self-destruct.
            target = newTarget;
            targetEntity = target.GetComponent<Entity>();
            returning = false;
            suiciding = false;
            GetDesiredDistance();
        }
        if(target != null && isAttackDrone && target.CompareTag("Player")) {
            PChar.ShowTutorial(34);
        }
        return true;
    }

    /// <summary>
    /// Reverses a launch: resets HP, deactivates the drone, recalculates the owner's energy and
    /// returns the (3, 23) item to cargo.
    /// </summary>
    public void Dock (bool giveFeedback) {
        DisableHPBar();
        inHangar = true;
        returning = false;
        suiciding = false;
        currHP = baseHP;
        gameObject.SetActive(false);
        ownerSS.CalculateEnergy();
        ownerSS.cs.StoreItem(3, 23, 1);
        if(giveFeedback) {
            if(SoundSys.SFXvolume > 0) owner.GetComponent<AudioSource>().PlayOneShot(dockingAudio, SoundSys.SFXvolume);
            if(owner.CompareTag("Player")) ownerSS.hpBarControl.ShowFloatingText("Drone Parts", 3);
        }
        // Also switches off the linked active equipment so its state matches a docked drone.
        if(ae.active) {
            ae.active = false;
            ae.AfterDeactivate();
        }
    }

    /// <summary>
    /// Does nothing for an inactive drone; otherwise returning makes Update stop chasing the target
    /// and steer to the owner.
    /// </summary>
    public void Recall () {
        if(!gameObject.activeSelf) return;
        if(weapon != null) weapon.HoldFire();
        returning = true;
        suiciding = false;
        GetDesiredDistance();
    }

    void Update () {
        if(target != null && targetEntity == null) {
            targetEntity = target.GetComponent<Entity>();
        }
        // While approaching, the drone faces the target, so GetMovementSpeed's forward vector
        // points at it.
        if(target != null && !returning) {
            targetDistance = Vector3.Distance(target.position, transform.position);
            transform.LookAt(target);
            rb.velocity = GetMovementSpeed();
            // Firing window is [minDistance, lockDistance); a repair drone fires only at a damaged
            // target, while attack drones always fire.
            if(targetDistance >= minDistance && targetDistance < lockDistance) {
                if(targetEntity.currHP < targetEntity.baseHP || isAttackDrone) {
                    weapon.Fire(target, false);
                    standBy = false;
                }
                else {
                    weapon.HoldFire();
                    standBy = true;
                }
            }
            else if(!standBy) {
                weapon.HoldFire();
                standBy = true;
            }
            checkDistanceTimer -= Time.deltaTime;
            if(checkDistanceTimer <= 0) {
                CheckIdealDistanceFromTarget();
                checkDistanceTimer = 0.15f;
            }


        }
        // After Die, owner is null, so no relaunch happens before the object is destroyed.
        if(owner == null) { // Player could die, or be logged out.
            Die();
            Destroy(gameObject);
            return;
        }
        setActionTime -= Time.deltaTime; // updates every 0.5 seconds
        if(setActionTime <= 0) {
            SetActions();
            setActionTime = 0.5f;
        }
        if(returning) {
            targetDistance = Vector3.Distance(owner.position, transform.position);
            transform.LookAt(owner);
            rb.velocity = GetMovementSpeed();
            // Docks once it is within 2 units of the owner.
            if(targetDistance < 2) {
                Dock(true);
            }
        }
        fixPositionTime -= Time.deltaTime; // updates every 0.5 seconds
        if(fixPositionTime <= 0) {
            if(transform.position.y != 0) {
                Vector3 temp = transform.position;
                temp.y = 0;
                transform.position = temp; // Y is always zero.
            }
            fixPositionTime = 0.5f;
        }
    }

    /// <summary>
    /// Runs every 0.15 s from Update; only the suicide check runs while returning.
    /// </summary>
    void CheckIdealDistanceFromTarget () {
        // System to determine best distance from target. Some weapons have limited range. This system does that.
        if(suiciding && targetDistance < 6) {
            Die();
            return;
        }

        if(!returning && targetDistance > minDistance && targetDistance <= lockDistance) {
            // Casts against every layer except 14 and ignores triggers, so anything solid in front
            // of the drone can block the line of fire.
            int layerMask = ~(1 << 14);
            RaycastHit hit;
            Transform tHit;
            if(Physics.Raycast(transform.position, transform.forward * targetDistance, out hit, targetDistance, layerMask, QueryTriggerInteraction.Ignore)) {
                tHit = hit.transform;
                if(tHit.CompareTag("Collider")) {
                    // Ship parts tagged Collider are mapped to their owning entity so they count
                    // as hits on the target.
                    tHit = tHit.GetComponent<ColliderControl>().ownerEntity.transform;
                }
                if(tHit == target) { // Target in the line of fire?
                    if(suiciding) {
                        if(hit.distance <= 3) {
                            Die();
                            return;
                        }
                    }
                    else {
                        // Pulls in when the line of fire is clear but far: minDistance 5 and a hit
                        // at 15 lower desiredDistance by 15 − 5 + 3 = 13; closer than minDistance,
                        // it backs off by 2.
                        if(hit.distance >= minDistance + 6) desiredDistance -= hit.distance - (minDistance) + 3;
                        if(hit.distance < minDistance) desiredDistance += 2;
                    }
                }
            }
            else { // There is no obstacle in the lind of fire, the distance could increase.
                if(!suiciding) desiredDistance += 2;
            }
            // A suiciding drone may clamp down to 0, so it can close in to contact.
            desiredDistance = Mathf.Clamp(desiredDistance, suiciding ? 0 : minDistance, lockDistance);
        }
    }

    /// <summary>
    /// Example: target scale 4 gives desired 3 + 14 = 17, min 2 + 4 = 6 and lock 27; a mining drone
    /// then drops desired to 13.6 while lock stays 27.
    /// </summary>
    void GetDesiredDistance () {
        // System to determine best distance from target. Some weapons have limited range. This system does that.
        if(returning) {
            // When returning, the standoff comes from the owner's scale, but minDistance is still
            // taken from any current target.
            if(owner != null) desiredDistance = 3 + (3.5f * owner.localScale.x);
        }
        else if(target != null) {
            desiredDistance = 3 + (3.5f * target.localScale.x);
            minDistance = target.localScale.x;
        }

        if(target != null) minDistance = 2f + target.localScale.x;
        // With the 60 cap, lockDistance is at most 70, because it is set before the mining
        // reduction.
        if(desiredDistance > 60) desiredDistance = 60;
        lockDistance = desiredDistance + 10;
        if(isMiningDrone) desiredDistance *= 0.8f; // must be closer
    }

    /// <summary>
    /// Returns the velocity that Update assigns to the rigidbody.
    /// </summary>
    Vector3 GetMovementSpeed () {
        float spd;
        Vector3 vec;
        if(targetDistance < lockDistance) {
            if(returning) {
                // On the way home, speed grows with distance and adds the owner ship's velocity so
                // the drone can catch a moving ship.
                spd = 3 * targetDistance;
                vec = ownerSS.Rb.velocity + transform.forward * spd;
            }
            else {
                // A positive gap moves it forward and a negative gap backs it off: baseSpeed 40,
                // distance 20 and desired 17 give 9; distance 10 gives −21.
                spd = Mathf.Clamp(3 * (targetDistance - desiredDistance), baseSpeed * -1.5f, baseSpeed * 1.5f);
                // The constant sideways term of 9 keeps it strafing, and the target's velocity is
                // added so it keeps pace with a moving target.
                vec = transform.right * 9 + targetEntity.Rb.velocity + transform.forward * spd;
            }
        }
        else {
            // Outside the lock range it flies straight at full baseSpeed.
            spd = baseSpeed;
            vec = transform.forward * spd;
        }
        return vec;
    }

    void ClearTarget () {
        target = null;
        targetEntity = null;
    }

    /// <summary>
    /// Order matters: the leash check runs first, then retargeting, then a recall if no target was
    /// found, then the cloak check.
    /// </summary>
    void SetActions () {
        if(owner != null) {
            if(Vector3.Distance(owner.position, transform.position) > maxDistance) {
                Recall();
                return;
            }
        }
        // With autoTargeting, a repair drone whose target is at full HP looks for another damaged
        // ally; if none is found it keeps the target and Update holds fire.
        if(isRepairDrone && target != null && targetEntity.currHP >= targetEntity.baseHP && autoTargeting) {
            FindNewTarget(2);
        }
        if(target == null) { // When a target is found, the drone will attack/repair it until it's dead or away / full hp
            if(isMiningDrone) {
                SearchForAsteroids();
            }
            else if(autoTargeting) {
                if(isAttackDrone) FindNewTarget(1);
                if(isRepairDrone) FindNewTarget(2);
            }
        }
        if(target == null) {
            Recall();
            return;
        }
        // Dropping a cloaked target here leaves target null, so the next SetActions retargets or
        // recalls.
        VerifyTargetStatus();
    }

    void VerifyTargetStatus () {
        if(isAttackDrone && targetEntity != null && targetEntity is SpaceShip && ((SpaceShip)targetEntity).IsCloaked) {
            ClearTarget();
        }
    }

    /// <summary>
    /// Picks the nearest qualifying ship within 200 units on layer 9, counting each collider
    /// separately; if none qualifies, the current target is left unchanged.
    /// </summary>
    void FindNewTarget (int mode) { // mode == 1 enemy attack | mode == 2 own ship repair
        if(owner == null) return; // sometimes it called this on start before owner is set
        if(ownerSS == null) ownerSS = owner.GetComponent<SpaceShip>(); // sometimes ownerSS isnt set yet
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, 200, 1 << 09);
        Transform tHit;
        Transform transf = null;
        SpaceShip SS;
        float dist;
        float closest = 9999;
        for(int i = 0; i < hitColliders.Length; i++) {
            tHit = hitColliders[i].transform;
            if(tHit.CompareTag("Collider")) {
                SS = tHit.GetComponent<ColliderControl>().ownerEntity as SpaceShip;
                tHit = SS.transform;
            }
            else {
                SS = tHit.GetComponent<SpaceShip>();
            }
            if(SS) {
                // Mode 1 needs an uncloaked ship other than the owner that ffSys reports as an
                // enemy; mode 2 needs a ship with the owner's ffSys, the owner included, that is
                // below full HP.
                if(mode == 1 && SS != ownerSS && ownerSS.ffSys.TargetIsEnemy(SS.ffSys) && !SS.IsCloaked || 
                    mode == 2 && ownerSS.ffSys == SS.ffSys && SS.currHP < SS.baseHP) {
                    dist = Vector3.Distance(transform.position, tHit.position);
                    if(dist < closest) {
                        closest = dist;
                        transf = tHit;
                    }
                }
            }
        }
        if(transf != null) {
            target = transf;
            targetEntity = target.GetComponent<Entity>();
            GetDesiredDistance();
        }
    }

    /// <summary>
    /// Targets the nearest collider on layer 10 within 160 units; with none, the target is left as
    /// it was.
    /// </summary>
    public void SearchForAsteroids () {
        if(!isMiningDrone) return;
        int layerMask = 1 << 10; // this mask choose which layer to hit - 10: asteroids only
        Collider[] hitColliders = Physics.OverlapSphere(transform.position, 160, layerMask); // We're using sphere check instead line cast
        Transform transf;
        float dist;
        float closest = 9999;
        int objectIndex = -1;
        for(int i = 0; i < hitColliders.Length; i++) {
            transf = hitColliders[i].transform;
            dist = Vector3.Distance(transform.position, transf.position);
            if(dist < closest) {
                closest = dist;
                objectIndex = i;
            }
        }
        if(objectIndex >= 0) {
            target = hitColliders[objectIndex].transform;
            targetEntity = target.GetComponent<Entity>();
            GetDesiredDistance();
        }
    }
    public static TWeapon GetDroneWeapon (int droneType, int droneVar) { // use this to obtain wpn info from drone controller
        // Any droneType/droneVar pair not listed returns this default TWeapon.
        TWeapon w = new TWeapon(); // default

        // REPAIR ----------------------------------
        if(droneType == 1) { // repairing
            if(droneVar == 1) w = GameData.data.weaponList[21]; // repair beam
            if(droneVar == 2) w = GameData.data.weaponList[45]; // fungal repair beam
        }
        // ATTACK ----------------------------------
        if(droneType == 2) { // attack
            if(droneVar == 1) w = GameData.data.weaponList[22]; // anti-matter
            if(droneVar == 2) w = GameData.data.weaponList[00]; // P. Ion
            if(droneVar == 3) w = GameData.data.weaponList[03]; // P. Cannon
            if(droneVar == 4) w = GameData.data.weaponList[07]; // T. Beam
            if(droneVar == 5) w = GameData.data.weaponList[23]; // Particle
            if(droneVar == 6) w = GameData.data.weaponList[11]; // Rail
        }
        return w;
    }

    void InstallWeapon () {
        // Builds the weapon under the drone's own transform and then reads back the first child of
        // Weapons as the drone's only weapon.
        WeaponCrafting.AddWeaponToShip(GetDroneWeapon(droneType, droneVar), 00, ae.rarity, 0, transform);
        weapon = transform.Find("Weapons").GetChild(0).GetComponent<Weapon>();
        // Keeps the firing window inside weapon range: range 20 caps minDistance at 15.
        if(minDistance > weapon.wRef.range - 5) minDistance = weapon.wRef.range - 5;
    }

    protected override void CreateHPBar () {
        base.CreateHPBar();
        // Drones get a half-size HP bar.
        if(HPBar) HPBar.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
        if(hpBarControl != null) hpBarControl.ShowRank(0);
    }

    void FixedUpdate () {
        // Caps speed at 200 each physics step, whatever GetMovementSpeed requested.
        rb.velocity = Vector3.ClampMagnitude(rb.velocity, 200);
    }

    /// <summary>
    /// Setting desiredDistance to 0 makes the drone close in until CheckIdealDistanceFromTarget
    /// calls Die within 6 units, or at a ray hit of 3 or less.
    /// </summary>
    public void SelfDestruct () {
        suiciding = true;
        desiredDistance = 0;
    }

    /// <summary>
    /// Does not destroy the object: the drone is reset, deactivated and marked as in the hangar so
    /// it can be launched again.
    /// </summary>
    public override void Die () {
        GameManager.instance.SpawnFX(ObjectType.BigHitFX, transform.position + new Vector3(0, 2, 0), false).localScale = Vector3.one;
        inHangar = true;
        returning = false;
        currHP = baseHP;
        gameObject.SetActive(false);

        // XP is granted only when the player dealt more than 10% of baseHP; for baseHP 40 that
        // means more than 4.
        if(dmgByPlayer > (baseHP * 0.1f)) {
            PChar.EarnXP(50f, 1, level);
        }
        if(partsRecovery) {
            LootSystem.instance.InstantiateDrop(3, 23, 1, transform.position);
        }
        if(explodeOnDestroyMod != 0) {
            CreateExplosion(transform.position);
        }
        died = false; // prevent death routine
        DisableHPBar();
        // Relaunching goes through Launch, so it consumes another cargo item and passes false for
        // allowFailSound; a null target is accepted here.
        if(isRepairDrone || target != null) { // automatically launch new drone if the drone is of a type that doesn't need a target to be instantiated
            if(owner != null){
                Launch(target, false);
            }
        }
    }

    /// <summary>
    /// After the first contact, the collision pair is ignored for good, so drones pass through
    /// ships, asteroids and Communication objects.
    /// </summary>
    public override void OnCollisionEnter (Collision other) {
        string tag = other.gameObject.tag;
        // drone should not collide with those
        if(tag == "Player" || tag == "NPC" || tag == "Asteroid" || tag == "Communication") {
            Physics.IgnoreCollision(other.collider, transform.GetComponent<Collider>());
        }
        else if(tag == "Collider"){ // we must check for the ship each collider corresponds to
            Transform transf = other.transform.parent;
            // Climbs the hierarchy to the nearest Player or NPC ancestor; a Collider part with
            // neither above it keeps colliding.
            while(transf != null && !transf.CompareTag("Player") && !transf.CompareTag("NPC")) {
                transf = transf.parent;
            }
            if(transf != null) {
                Physics.IgnoreCollision(other.collider, transform.GetComponent<Collider>());
            }
        }
    }

    /// <summary>
    /// Makes drones immune to knockback, including from other drones' explosions.
    /// </summary>
    public override void PushAway (float damage, Vector3 direction) {
        // Default void.
    }

    void CreateExplosion (Vector3 pos) {
        GameManager.instance.SpawnFX(ObjectType.ExplodeSmallFX, transform.position + new Vector3(0, 2, 0), true).localScale = Vector3.one * 6;
        // pos sets the search sphere, while the effect and the falloff origin use the drone's
        // current position; Die passes that same position.
        int layerMask = (1 << 09 | 1 << 10 | 1 << 13); // this mask choose which layer to hit - 09: players, 10: asteroids, 13
        float range = 12;
        Collider[] hitColliders = Physics.OverlapSphere(pos, range, layerMask); // We're using sphere check instead line cast
        if(hitColliders.Length != 0) {
            // The list ensures an entity with several colliders is damaged only once.
            float maxDmg = baseHP * explodeOnDestroyMod;
            Entity ent;
            List<Entity> list = new List<Entity>();
            Vector3 closestPoint, drPos = transform.position;
            for(int i = 0; i < hitColliders.Length; i++) {
                if(hitColliders[i].CompareTag("Collider")) { // some hit objects will have the collider script, and we must refer to its main object
                    ent = hitColliders[i].GetComponent<ColliderControl>().ownerEntity;
                }
                else {
                    ent = hitColliders[i].GetComponent<Entity>();
                }
                if(ent != null && ent.currHP > 0 && !list.Contains(ent)) {
                    closestPoint = hitColliders[i].ClosestPointOnBounds(drPos);
                    // Falloff: distance up to 2.4 deals full damage, 6 deals 0.7 and 12 deals 0.2;
                    // with baseHP 40 and mod 0.5, a target 6 units away takes 14.
                    float distFactor = 1.2f - (Vector3.Distance(closestPoint, drPos) / range);
                    distFactor = Mathf.Clamp(distFactor, 0.1f, 1f);
                    // Damage is credited to the owner ship.
                    ent.Apply_Damage(maxDmg * distFactor, TDamage.baseNone, DamageType.Normal, closestPoint, ownerSS, WeaponImpact.normal);
                    if(ent.transform.position != drPos) ent.PushAway(maxDmg * distFactor, ent.transform.position - drPos);
                    list.Add(ent);
                }
            }
        }
    }

    void OnDestroy () { // for debug 
        // Warns when the object is destroyed while its HP bar object still exists.
        if(HPBar != null) Debug.Log("Drone being DESTROYED and HPBar not null!");
    }
}

/// <summary>
/// Holds the ship-level drone bonuses read from ownerSS.stats.droneMods, plus the HP and speed
/// formulas that runtime stats and tooltips share.
/// </summary>
[System.Serializable]
public class DroneModifiers {
    // BASE CLASS for drone modifiers
    // Stores the modifiers from drone skills and equipamentns, processes all HP and speed stats
    public float dmgMod;
    /// <summary>
    /// Flat HP and speed added on top of the base formulas by GetTotalHP and GetFinalSpeed.
    /// </summary>
    public float HPbonus;
    public float speedBonus;
    public bool partsRecovery;
    public bool autoTargeting;
    [Tooltip("When higher than 0, drones will explode when destroyed, causing damage "+
        "equal to this times its base HP.")]
    public float explodeOnDestroyMod;

    // Static - get stats from equipment item
    public static float GetBaseHP (int var, int rarity, float rarityMod) {
        // Example: var 2 gives 25, scaled by the rarity multiplier that ItemDB returns.
        return (15+var*5) * ItemDB.GetRarityMod(rarity, rarityMod);
    }
    public float GetTotalHP (int var, int rarity, float rarityMod) {
        return GetBaseHP(var, rarity, rarityMod) + HPbonus;
    }
    public static float GetBaseSpeed (int var, int rarity, float rarityMod) {
        // rarityMod is ignored here: var 2 and rarity 1 give 35 + 10 + 5 = 50.
        return 35+var*5+rarity*5; // rarity modifier doesn't make sense here since we won't show the base spd in an tooltip.
    }
    public float GetFinalSpeed (int var, int rarity, float rarityMod) {
        return GetBaseSpeed(var, rarity, rarityMod)+speedBonus;
    }
}
