using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drives an NPC space ship: picks targets (threat table, signals from allies, scans for enemies),
/// flies and fights, uses its active equipment and drones, and warps away when told. It also
/// answers what the ship is worth (XP, reputation) and how it looks to the player.
/// The ship's SpaceShip reads Char in its Awake, so Char must be set before the object wakes
/// (instantiate inactive, set Char, then activate).
/// </summary>
public class AIControl : MonoBehaviour {

    [SerializeField] AICharacter aiCharacter;

    public Transform target;
    [Tooltip("Target before the current one")] public Transform prevTarget;
    [Tooltip("First target of the current fight")] public Transform mainTarget;
    [System.NonSerialized] public AggroSystem aggro;
    [Tooltip("The AI chose this fight itself instead of answering an attack")] public bool aiStartedFight;
    [Tooltip("Fights for the player (fleet ship or escort)")] public bool isPlayerFleet;
    [System.NonSerialized] public List<ActiveEquipment> repairDronesAE;
    [System.NonSerialized] public List<ActiveEquipment> attackDronesAE;

    protected SpaceShip ss;
    protected Vector3 homePosition;
    bool hasHome;
    protected bool warping;
    protected bool dead;

    const int shipLayerMask = 1 << 9;
    const float signalRange = 250f;

    Vector3 wanderPoint;
    bool hasWanderPoint;
    float thinkCount;
    float strafeDir = 1;
    float strafeCount;
    float warpCount;
    Dictionary<ActiveEquipment, float> lastEquipToggle = new Dictionary<ActiveEquipment, float>();

    public AICharacter Char {
        get { return aiCharacter; }
        set { aiCharacter = value; }
    }

    /// <summary>
    /// True for AIs that fight for the player; subclasses for escorts and fleet ships say so.
    /// </summary>
    protected virtual bool FightsForPlayer {
        get { return Char is PlayerFleetMember; }
    }

    /// <summary>
    /// Range at which the AI notices enemies by itself.
    /// </summary>
    protected virtual float DetectionRange {
        get { return 120f + 20f * (ss != null ? ss.shipClass : 1); }
    }

    public SpaceShip GetSS() {
        if (ss == null) {
            ss = GetComponent<SpaceShip>();
        }
        return ss;
    }

    /// <summary>
    /// Called by the ship while it loads its data (each refit too): binds the ship and settles
    /// which side the AI fights for.
    /// </summary>
    public virtual void ConfigureAI() {
        GetSS();
        isPlayerFleet = FightsForPlayer;
        if (!hasHome) {
            homePosition = transform.position;
            hasHome = true;
        }
        hasWanderPoint = false;
        thinkCount = Random.Range(0.1f, 0.5f); // spreads the thinking of ships spawned together
    }

    /// <summary>
    /// Builds the weapon objects from the character's ship data, then refreshes the ship's
    /// weapon caches.
    /// </summary>
    public void InstallWeapons() {
        GetSS();
        Transform weaponTrans = transform.Find("Weapons");
        // Old weapons are unparented first because Destroy only takes effect at the end of the frame.
        while (weaponTrans.childCount > 0) {
            Transform old = weaponTrans.GetChild(0);
            old.SetParent(null);
            Destroy(old.gameObject);
        }
        if (ss.shipData != null && ss.shipData.weapons != null && ss.weaponSlots.childCount > 0) {
            for (int i = 0; i < ss.shipData.weapons.Count; i++) {
                EquipedWeapon ew = ss.shipData.weapons[i];
                if (ew.weaponIndex < 0 || ew.weaponIndex >= GameData.data.weaponList.Count) {
                    continue;
                }
                sbyte slot = (sbyte)Mathf.Clamp(ew.slotIndex, 0, ss.weaponSlots.childCount - 1);
                // Weapons on one ship fire slightly apart instead of all in the same frame.
                WeaponCrafting.AddWeaponToShip(GameData.data.weaponList[ew.weaponIndex], slot, ew.rarity, ew.key, transform, i, false, (i % 4) * 0.07f, ss);
            }
        }
        ss.CacheWeaponObjects();
    }

    /// <summary>
    /// Sets a new target. aiInitiated is true when the AI picks the fight itself (not answering an
    /// attack); the first target of a fight is remembered as mainTarget.
    /// </summary>
    public void SetNewTarget(Transform newTarget, bool aiInitiated) {
        if (newTarget == target) {
            return;
        }
        if (target != null) {
            prevTarget = target;
        }
        target = newTarget;
        if (target == null) {
            return;
        }
        if (mainTarget == null || !mainTarget.gameObject.activeInHierarchy) {
            mainTarget = target;
            aiStartedFight = aiInitiated;
        }
    }

    /// <summary>
    /// Tells the AI ships and stations of the same faction nearby about something, e.g.
    /// "UnderAttack" with the attacker.
    /// </summary>
    public void BroadcastSignal(string signal, Transform about) {
        if (Char == null) {
            return;
        }
        SendSignal(transform.position, Char.factionIndex, isPlayerFleet, signal, about, this);
    }

    /// <summary>
    /// Delivers a signal to every AI ship and station of the faction within reach, except the sender.
    /// </summary>
    public static void SendSignal(Vector3 position, int factionIndex, bool playerFleet, string signal, Transform about, Component sender) {
        AIControl[] ais = FindObjectsOfType<AIControl>();
        for (int i = 0; i < ais.Length; i++) {
            AIControl ai = ais[i];
            if (ai == sender || ai.Char == null || ai.dead) continue;
            bool sameSide = playerFleet ? ai.isPlayerFleet : (!ai.isPlayerFleet && ai.Char.factionIndex == factionIndex);
            if (sameSide && Vector3.Distance(ai.transform.position, position) <= signalRange) {
                ai.ReceiveSignal(signal, about);
            }
        }
        if (playerFleet) return;
        AIStationControl[] stations = FindObjectsOfType<AIStationControl>();
        for (int i = 0; i < stations.Length; i++) {
            if (stations[i] == sender || stations[i].station == null) continue;
            if (stations[i].station.factionIndex == factionIndex && Vector3.Distance(stations[i].transform.position, position) <= signalRange * 2) {
                stations[i].ReceiveSignal(signal, about);
            }
        }
    }

    /// <summary>
    /// An ally under attack: join in against the attacker when not already fighting.
    /// </summary>
    public virtual void ReceiveSignal(string signal, Transform about) {
        if (signal != "UnderAttack" || about == null || about == transform || warping) {
            return;
        }
        SpaceShip other = about.GetComponent<SpaceShip>();
        if (GetSS() == null || ss.ffSys == null || (other != null && ss.ffSys.IsFriendly(other.ffSys))) {
            return;
        }
        if (aggro != null) {
            aggro.Add(about, 1f);
        }
        if (!HasValidTarget()) {
            SetNewTarget(about, false);
        }
    }

    /// <summary>
    /// Colour for this ship's name and minimap icon as the player sees it.
    /// </summary>
    public Color GetRelationColor() {
        int type;
        return GetRelationColor(out type);
    }

    /// <summary>
    /// type: 0 friendly, 1 neutral, 2 hostile, 3 allied (the player's fleet), the order of the
    /// name options in GameOptions.ShowShipName.
    /// </summary>
    public Color GetRelationColor(out int type) {
        if (isPlayerFleet) {
            type = 3;
            return GameOptions.alliedColor;
        }
        if (IsHostileToPlayer()) {
            type = 2;
            return GameOptions.hostileColor;
        }
        if (Char != null && Char.factionIndex > 0 && PChar.Char != null && PChar.GetRepRank(Char.factionIndex) >= 1) {
            type = 0;
            return GameOptions.friendlyColor;
        }
        type = 1;
        return GameOptions.neutralColor;
    }

    bool IsHostileToPlayer() {
        GetSS();
        if (ss == null || ss.ffSys == null) return false;
        if (PlayerControl.inst != null && PlayerControl.inst.GetSpaceShip != null && PlayerControl.inst.GetSpaceShip.ffSys != null) {
            return PlayerControl.inst.GetSpaceShip.ffSys.TargetIsEnemy(ss.ffSys);
        }
        if (Char == null) return false;
        if (Char.AIType == (sbyte)AIType.Pirate || Char.AIType == (sbyte)AIType.Boss) return true;
        return Char.factionIndex > 0 && PChar.Char != null && PChar.GetRepRank(Char.factionIndex) <= -2;
    }

    /// <summary>
    /// Reputation the ship's faction cares about when it dies: grows with level, rank and class.
    /// </summary>
    public int GetReputation() {
        if (Char == null) return 0;
        float rep = (10 + Char.level * 3) * (1f + Char.rank * 0.5f);
        rep *= 1f + (GetSS() != null ? (ss.shipClass - 1) * 0.25f : 0);
        if (Char.AIType == (sbyte)AIType.Boss) rep *= 3;
        return Mathf.RoundToInt(rep);
    }

    /// <summary>
    /// The XP a kill of that level is worth before ship class and boss bonuses; discovering a sector and
    /// salvaging a wreck there are worth the same.
    /// </summary>
    public static float BaseXPValue(int level) {
        return 20 + level * 10;
    }

    /// <summary>
    /// Base XP for destroying the ship, before the player's share and rank bonus.
    /// </summary>
    public float GetXPValue() {
        if (Char == null) return 0;
        float xp = BaseXPValue(Char.level);
        xp *= 1f + (GetSS() != null ? (ss.shipClass - 1) * 0.5f : 0);
        if (Char.AIType == (sbyte)AIType.Boss) xp *= 4;
        return xp;
    }

    /// <summary>
    /// Sets how fast the ship cruises with no target, as a share of its top speed: ships of the
    /// player's side keep up at full speed, bosses are slow, others vary a little.
    /// </summary>
    public float GetTravelSpeed() {
        float speed;
        if (isPlayerFleet) {
            speed = 1f;
        } else if (Char != null && Char.AIType == (sbyte)AIType.Boss) {
            speed = 0.5f;
        } else {
            speed = Random.Range(0.45f, 0.75f);
        }
        if (Char != null) {
            Char.travelSpeed = speed;
        }
        return speed;
    }

    /// <summary>
    /// The ship died. Weapons stop; when the player did a good share of the damage, allies nearby
    /// learn who did it. Targets are kept: the ship's death rewards read them afterwards.
    /// </summary>
    public virtual void Die(float hpRatioDealt) {
        dead = true;
        if (GameManager.instance != null) GameManager.instance.HideoutShipDestroyed(this);
        HoldFireAll();
        if (hpRatioDealt >= 0.2f && PlayerControl.inst != null && !isPlayerFleet) {
            BroadcastSignal("UnderAttack", PlayerControl.inst.transform);
        }
        enabled = false;
    }

    /// <summary>
    /// Leaves the sector by warp. With flyOffFirst the ship first turns away and flies off for a
    /// moment; otherwise it vanishes at once.
    /// </summary>
    public void WarpDisappear(bool flyOffFirst) {
        if (dead) return;
        warping = true;
        HoldFireAll();
        GetSS();
        if (ss != null) {
            ss.ForceRecallDrones();
        }
        if (flyOffFirst) {
            warpCount = 2f;
        } else {
            Vanish();
        }
    }

    void Vanish() {
        dead = true;
        if (ss != null) {
            ss.DisableHPBar();
        }
        GameManager.instance.SpawnFX(ObjectType.BigHitFX, transform.position + new Vector3(0, 2, 0), true);
        Destroy(gameObject);
    }

    protected void HoldFireAll() {
        if (GetSS() == null || ss.weapons == null) return;
        for (int i = 0; i < ss.weapons.Count; i++) {
            if (ss.weapons[i] != null) ss.weapons[i].HoldFire();
        }
    }

    // ================= Thinking =================
    protected virtual void Update() {
        if (dead || Char == null || GetSS() == null || ss.stats == null) return;

        if (warping) {
            warpCount -= Time.deltaTime;
            if (warpCount <= 0) Vanish();
            return;
        }

        thinkCount -= Time.deltaTime;
        if (thinkCount <= 0) {
            Think();
            thinkCount = 0.4f;
        }
        UpdateWeapons();
    }

    void Think() {
        // The side can change while alive (an escort gets or loses its guard target).
        isPlayerFleet = FightsForPlayer;
        if (ShouldFlee()) {
            WarpDisappear(true);
            return;
        }
        if (!HasValidTarget()) {
            Transform t = target;
            target = null;
            if (t != null) prevTarget = t;
            Transform newTarget = PickTarget();
            if (newTarget != null) {
                SetNewTarget(newTarget, aggro == null || !aggro.Contains(newTarget));
            } else {
                mainTarget = null;
            }
        } else if (aggro != null) {
            // Whoever is hurting the ship takes over from a target it picked itself.
            Transform top = aggro.GetTopTarget();
            if (top != null && top != target && !aggro.Contains(target)) {
                SetNewTarget(top, false);
            }
        }
        UseEquipment();
    }

    /// <summary>
    /// Badly hurt ships with a ready warp drive try to get away (tactics' flee fraction); ships of
    /// the player's side stay.
    /// </summary>
    bool ShouldFlee() {
        if (isPlayerFleet || target == null || Char.behavior == null || Char.behavior.fleeHPFraction <= 0) return false;
        if (ss.stats.warpDistance <= 0 || ss.warpCooldown > 0) return false;
        return ss.currHP < ss.baseHP * Char.behavior.fleeHPFraction;
    }

    /// <summary>
    /// Alive, visible, present and still worth fighting.
    /// </summary>
    protected bool HasValidTarget() {
        if (target == null || !target.gameObject.activeInHierarchy) return false;
        Entity e = target.GetComponent<Entity>();
        if (e == null || e.currHP <= 0) return false;
        SpaceShip tss = e as SpaceShip;
        if (tss != null) {
            if (tss.IsCloaked) return false;
            if (ss.ffSys != null && ss.ffSys.IsFriendly(tss.ffSys)) return false;
        }
        // Targets far away are given up, unless they hurt us.
        float giveUp = DetectionRange * 2.5f;
        if (Vector3.Distance(target.position, transform.position) > giveUp && (aggro == null || !aggro.Contains(target))) return false;
        return true;
    }

    /// <summary>
    /// Biggest threat first, then a hunt for enemies nearby (protectors do not hunt).
    /// </summary>
    protected virtual Transform PickTarget() {
        if (aggro != null) {
            Transform top = aggro.GetTopTarget();
            if (top != null) return top;
        }
        if (Char.behavior != null && Char.behavior.role == (sbyte)AIRole.Protector) return null;
        return ScanForEnemy(transform.position, DetectionRange);
    }

    /// <summary>
    /// The closest visible enemy ship within range of a point.
    /// </summary>
    protected Transform ScanForEnemy(Vector3 center, float range) {
        return NearestEnemy(ss, center, range);
    }

    /// <summary>
    /// The closest visible ship within range of a point that is hostile to ss.
    /// </summary>
    public static Transform NearestEnemy(SpaceShip ss, Vector3 center, float range) {
        if (ss.ffSys == null) return null;
        Collider[] hits = Physics.OverlapSphere(center, range, shipLayerMask);
        Transform best = null;
        float bestDist = float.MaxValue;
        for (int i = 0; i < hits.Length; i++) {
            SpaceShip other;
            if (hits[i].CompareTag("Collider")) {
                ColliderControl cc = hits[i].GetComponent<ColliderControl>();
                other = cc != null ? cc.ownerEntity as SpaceShip : null;
            } else {
                other = hits[i].GetComponent<SpaceShip>();
            }
            if (other == null || other == ss || other.currHP <= 0 || other.IsCloaked) continue;
            if (!ss.ffSys.TargetIsEnemy(other.ffSys)) continue;
            float d = Vector3.Distance(center, other.transform.position);
            if (d < bestDist) {
                bestDist = d;
                best = other.transform;
            }
        }
        return best;
    }

    /// <summary>
    /// Switches active equipment the way each one advises (ShouldBeActivated), with drones handled
    /// by target: attack drones go out with a target, repair drones when the hull is hurt.
    /// </summary>
    void UseEquipment() {
        if (ss.activeEquips == null) return;
        for (int i = 0; i < ss.activeEquips.Count; i++) {
            ActiveEquipment ae = ss.activeEquips[i];
            if (ae == null || ae is AE_Drone) continue;
            if (lastEquipToggle.ContainsKey(ae) && Time.time - lastEquipToggle[ae] < 5f) continue;
            bool want = ae.ShouldBeActivated(this);
            if (want == ae.active) continue;
            if (want) {
                AE_BuffBased bb = ae as AE_BuffBased;
                if (bb != null && bb.cooldownRemaining > 0) continue;
                // Keep a reserve so the start cost never fails.
                if (ss.stats.currEnergy < ss.stats.baseEnergy * 0.3f) continue;
                if (ae is AE_ChargeGenerator && !ss.fluxChargeSys.CanAddCharges()) continue;
            } else if (!ae.canTurnOff) {
                continue;
            }
            ae.ActivateDeactivate(false, target);
            lastEquipToggle[ae] = Time.time;
        }

        if (attackDronesAE != null) {
            for (int i = 0; i < attackDronesAE.Count; i++) {
                bool deployed = ss.GetDroneStatus(2, attackDronesAE[i]);
                if (target != null && !deployed) {
                    attackDronesAE[i].ActivateDeactivate(false, target);
                } else if (target == null && deployed) {
                    attackDronesAE[i].ActivateDeactivate(false, null);
                }
            }
        }
        if (repairDronesAE != null) {
            for (int i = 0; i < repairDronesAE.Count; i++) {
                bool deployed = ss.GetDroneStatus(1, repairDronesAE[i]);
                if (!deployed && ss.currHP < ss.baseHP * 0.7f) {
                    repairDronesAE[i].ActivateDeactivate(false, transform);
                }
            }
        }
    }

    /// <summary>
    /// Fires every weapon that reaches the target, holds the others.
    /// </summary>
    void UpdateWeapons() {
        if (ss.weapons == null) return;
        bool cloaked = ss.IsCloaked;
        float dist = target != null ? Vector3.Distance(target.position, transform.position) : 0;
        for (int i = 0; i < ss.weapons.Count; i++) {
            Weapon w = ss.weapons[i];
            if (w == null) continue;
            // Repair guns are not turned on enemies.
            bool usable = w.wRef != null && w.wRef.damageType != DamageType.Repair;
            if (usable && target != null && !cloaked && dist <= w.Range + target.localScale.x * 2) {
                w.Fire(target, false);
            } else if (w.IsFiring) {
                w.HoldFire();
            }
        }
    }

    /// <summary>
    /// Distance the ship tries to keep from its target: its tactics' engage distance, but inside
    /// the shortest weapon reach.
    /// </summary>
    protected float PreferredRange() {
        float range = 0;
        if (ss.weapons != null) {
            for (int i = 0; i < ss.weapons.Count; i++) {
                if (ss.weapons[i] == null) continue;
                float r = ss.weapons[i].Range;
                if (r > 0 && (range == 0 || r < range)) range = r;
            }
        }
        if (range == 0) range = 40;
        range *= 0.8f;
        if (Char.behavior != null && Char.behavior.engageDistance > 0 && Char.behavior.engageDistance < range) {
            range = Char.behavior.engageDistance;
        }
        return Mathf.Max(range, 15f + ss.stats.modelWidth);
    }

    // ================= Flying =================
    protected virtual void FixedUpdate() {
        if (dead || Char == null || GetSS() == null || ss.stats == null || ss.Rb == null) return;

        if (warping) {
            // Turn away from danger and run.
            Vector3 away = target != null ? transform.position - target.position : transform.forward;
            away.y = 0;
            if (away.sqrMagnitude > 0.01f) ss.Turn(Quaternion.LookRotation(away));
            ss.Accelerate(1);
            return;
        }

        if (target != null) {
            FlyToFight();
        } else {
            FlyIdle();
        }
    }

    void FlyToFight() {
        Vector3 dir = target.position - transform.position;
        dir.y = 0;
        float dist = dir.magnitude;
        if (dist > 0.01f) ss.Turn(Quaternion.LookRotation(dir));
        float preferred = PreferredRange();
        // Ships that keep their distance back off sooner instead of closing in.
        float tooClose = Char.behavior != null && Char.behavior.keepDistance ? 0.8f : 0.5f;
        if (dist > preferred * 1.2f) {
            ss.Accelerate(1);
        } else if (dist < preferred * tooClose) {
            ss.Accelerate(-1);
        } else {
            // In range: bleed off speed and circle the target.
            ss.Break(1);
            strafeCount -= Time.fixedDeltaTime;
            if (strafeCount <= 0) {
                strafeDir = Random.value < 0.5f ? -1 : 1;
                strafeCount = Random.Range(1.5f, 3.5f);
            }
            ss.Strafe(strafeDir);
        }
    }

    /// <summary>
    /// With no target: move to a place to be (a guard target or a wander point near home).
    /// </summary>
    protected virtual void FlyIdle() {
        if (!hasWanderPoint || Vector3.Distance(transform.position, wanderPoint) < 10 + ss.stats.modelWidth) {
            Vector2 r = Random.insideUnitCircle * 150f;
            wanderPoint = homePosition + new Vector3(r.x, 0, r.y);
            hasWanderPoint = true;
        }
        MoveTo(wanderPoint, 10f);
    }

    /// <summary>
    /// Turns to a point and flies there, braking when within stopDistance.
    /// </summary>
    protected void MoveTo(Vector3 point, float stopDistance) {
        Vector3 dir = point - transform.position;
        dir.y = 0;
        float dist = dir.magnitude;
        if (dist <= stopDistance) {
            ss.Break(1);
            return;
        }
        ss.Turn(Quaternion.LookRotation(dir));
        ss.Accelerate(1);
    }
}
