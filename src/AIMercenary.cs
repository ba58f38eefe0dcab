using UnityEngine;

/// <summary>
/// Hired escort: follows and guards its guard target (usually the player), fights what threatens
/// it, and can save itself once by an emergency warp that brings it back repaired at the guard's
/// side. Its character (aiMercChar) keeps the ship state between sectors.
/// </summary>
public class AIMercenary : AIControl {

    public Transform guardTarget;
    [Tooltip("Inside an emergency warp: cannot die")] public bool eWarping;

    const float eWarpTime = 2f;
    const float followDistance = 25f;

    float eWarpCount;
    Vector3 followOffset;

    public AIMercenaryCharacter aiMercChar {
        get { return Char as AIMercenaryCharacter; }
    }

    public bool isGuardingPlayer {
        get { return guardTarget != null && guardTarget.CompareTag("Player"); }
    }

    protected override bool FightsForPlayer {
        get { return isGuardingPlayer || base.FightsForPlayer; }
    }

    public override void ConfigureAI() {
        base.ConfigureAI();
        if (followOffset == Vector3.zero) {
            ResetCharPositions();
        }
    }

    /// <summary>
    /// Starts the emergency warp if the character has one ready: the ship drops out of the fight
    /// and cannot die until it comes back repaired next to its guard target. True when started.
    /// </summary>
    public bool EmergencyWarp() {
        if (eWarping || aiMercChar == null || !aiMercChar.emergencyWarpReady || guardTarget == null) {
            return false;
        }
        aiMercChar.emergencyWarpReady = false;
        eWarping = true;
        eWarpCount = eWarpTime;
        HoldFireAll();
        GetSS().ForceRecallDrones();
        target = null;
        if (aggro != null) aggro.Clear();
        ShowShip(false);
        // Enemies lose track of the ship while it is away.
        AIControl[] ais = FindObjectsOfType<AIControl>();
        for (int i = 0; i < ais.Length; i++) {
            if (ais[i].aggro != null) ais[i].aggro.Remove(transform);
            if (ais[i].target == transform) ais[i].target = null;
        }
        return true;
    }

    void EndEmergencyWarp() {
        eWarping = false;
        ss.EWarpRepair();
        transform.position = guardTarget.position + followOffset;
        ss.Rb.velocity = Vector3.zero;
        ShowShip(true);
        ss.CallUpdateBar();
    }

    // Hides or shows the ship's model, turrets, colliders and minimap icon during a warp.
    void ShowShip(bool visible) {
        Transform model = transform.Find("ShipModel");
        if (model != null) model.gameObject.SetActive(visible);
        ss.ShowHideTurretModels(visible);
        foreach (Collider c in GetComponents<Collider>()) {
            c.enabled = visible;
        }
        ss.ShowHideMinimapIcon(visible);
    }

    /// <summary>
    /// Gives the escort a fresh place in the formation around its guard target and moves it there
    /// (used when the player is moved to another place).
    /// </summary>
    public void ResetCharPositions() {
        int index = 0;
        if (PlayerControl.inst != null && PlayerControl.inst.mercenaries != null) {
            for (int i = 0; i < PlayerControl.inst.mercenaries.Count; i++) {
                if (PlayerControl.inst.mercenaries[i] != null && PlayerControl.inst.mercenaries[i].GetComponent<AIMercenary>() == this) {
                    index = i;
                }
            }
        }
        // Escorts spread on a circle behind and beside the guard.
        float angle = 135f + index * 45f;
        followOffset = Quaternion.Euler(0, angle, 0) * Vector3.forward * followDistance;
        if (guardTarget != null) {
            transform.position = guardTarget.position + followOffset;
        }
    }

    /// <summary>
    /// Writes the ship's current state into the character's ship data, for saving or travel.
    /// </summary>
    public void SaveCharData() {
        if (Char == null || GetSS() == null || ss.shipData == null) return;
        Char.shipData = ss.shipData;
        ss.shipData.HPstatus = ss.currHP;
        ss.shipData.HPbase = ss.baseHP;
        ss.shipData.warpCooldown = ss.warpCooldown;
        if (ss.stats != null) {
            ss.shipData.energyStatus = ss.stats.currEnergy;
            ss.shipData.energyBase = ss.stats.baseEnergy;
            ss.shipData.shieldStatus = ss.stats.currShield;
            ss.shipData.shieldBase = ss.stats.baseShield;
        }
        if (ss.fluxChargeSys != null) {
            ss.shipData.powerChargeCount = ss.fluxChargeSys.GetCharges();
        }
        ss.SaveActiveEquipmentCooldowns();
        if (ss.cs != null) {
            Char.credits = ss.cs.credits;
        }
    }

    /// <summary>
    /// An escort that bumps into a station or its guard backs off and takes a new formation spot.
    /// </summary>
    public void VerifyDockingCollision(Entity otherEntity) {
        if (otherEntity == null || guardTarget == null) return;
        if (otherEntity.CompareTag("Station") || otherEntity.transform == guardTarget) {
            GetSS().Break(1);
            followOffset = Quaternion.Euler(0, 60f, 0) * followOffset;
        }
    }

    protected override void Update() {
        if (eWarping) {
            eWarpCount -= Time.deltaTime;
            if (eWarpCount <= 0) {
                if (guardTarget != null) {
                    EndEmergencyWarp();
                } else {
                    eWarping = false;
                }
            }
            return;
        }
        base.Update();
    }

    protected override void FixedUpdate() {
        if (eWarping) return;
        base.FixedUpdate();
    }

    /// <summary>
    /// Own attackers first, then whatever the guard target is fighting, then enemies near the guard.
    /// </summary>
    protected override Transform PickTarget() {
        if (aggro != null) {
            Transform top = aggro.GetTopTarget();
            if (top != null) return top;
        }
        if (guardTarget == null) return base.PickTarget();

        Transform guardsTarget = null;
        AIControl guardAI = guardTarget.GetComponent<AIControl>();
        if (guardAI != null) {
            guardsTarget = guardAI.target;
        } else if (PlayerControl.inst != null && guardTarget == PlayerControl.inst.transform) {
            guardsTarget = PlayerControl.inst.target;
        }
        if (guardsTarget != null) {
            SpaceShip t = guardsTarget.GetComponent<SpaceShip>();
            if (t != null && !t.IsCloaked && ss.ffSys.TargetIsEnemy(t.ffSys)) return guardsTarget;
        }
        return ScanForEnemy(guardTarget.position, DetectionRange);
    }

    /// <summary>
    /// Keeps formation around the guard target; wanders only without one.
    /// </summary>
    protected override void FlyIdle() {
        if (guardTarget == null) {
            base.FlyIdle();
            return;
        }
        MoveTo(guardTarget.position + followOffset, 8f);
    }
}
