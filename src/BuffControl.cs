using UnityEngine;

/// <summary>
/// Root of a buff object: the object an AE_BuffBased equipment (or passive buff) puts on its target
/// (the buff's parent). The equipment drives it: Setup after placing it, Begin when switched on,
/// End when switched off, Terminate when the equipment is removed. The effect components on the
/// same object (BuffEnergyChange, BuffHPChange, BuffTimeLimit, BuffTowing, ...) work while it runs;
/// a limit that runs out calls Expire, which switches the equipment off the normal way. While it
/// runs it can hold status flags on its target ship (cloak buffs set Cloaked).
/// </summary>
public class BuffControl : MonoBehaviour {

    [HideInInspector] public SpaceShip owner;
    [System.NonSerialized] public AE_BuffBased activeEquipment;
    [Tooltip("True between Begin and End")] public bool running;
    [Tooltip("Status flags the buff puts on its target ship while it runs (e.g. Cloaked)")]
    public ShipStatusName[] statuses;
    [Tooltip("Status flags that stay lingerTime seconds after the buff ends (e.g. Ambushing after a cloak)")]
    public ShipStatusName[] lingeringStatuses;
    public float lingerTime = 3f;

    Entity targetEntity;
    SpaceShip statusShip; // ship holding the flags this buff set
    bool statusesOn;
    bool lingeringOn;

    /// <summary>
    /// The object the buff works on (its parent).
    /// </summary>
    public Transform Target {
        get { return transform.parent; }
    }

    public Entity TargetEntity {
        get {
            if (targetEntity == null || targetEntity.transform != Target) {
                targetEntity = Target != null ? Target.GetComponent<Entity>() : null;
            }
            return targetEntity;
        }
    }

    public bool OwnerIsPlayer {
        get { return owner != null && owner.CompareTag("Player"); }
    }

    /// <summary>
    /// Binds the buff to its (new) parent; it stays idle until Begin.
    /// </summary>
    public void Setup() {
        targetEntity = null;
        transform.localPosition = Vector3.zero;
        if (!running) {
            ShowVisuals(false);
        }
    }

    public void Begin() {
        if (!running) RequestOwnerUpdate();
        running = true;
        ShowVisuals(true);
        ApplyStatuses();
    }

    public void End() {
        if (running) RequestOwnerUpdate();
        running = false;
        ShowVisuals(false);
        RemoveStatuses();
    }

    // Equipment that changes ship stats while on (heatsink, cloak, stabilizer...) applies it in
    // AfterShipUpdate, so the player's ship is recalculated when such a buff starts or stops.
    void RequestOwnerUpdate() {
        if (activeEquipment == null || owner == null) return;
        PlayerControl pc = owner.GetComponent<PlayerControl>();
        if (pc != null) pc.calculateShipASAP = true;
    }

    /// <summary>
    /// Stops the buff for good; destroy removes the object as well.
    /// </summary>
    public void Terminate(bool destroy) {
        End();
        if (destroy) {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// A limit of the buff ran out (time, distance, energy...): switches the equipment off so its
    /// cooldown and icons follow, or just ends the buff when no equipment drives it.
    /// </summary>
    public void Expire() {
        if (!running) return;
        if (activeEquipment != null && activeEquipment.active) {
            if (activeEquipment.canTurnOff) {
                activeEquipment.ActivateDeactivate(false, null);
            } else {
                activeEquipment.active = false;
                activeEquipment.AfterDeactivate();
            }
        }
        End();
    }

    void ApplyStatuses() {
        SpaceShip ship = TargetEntity as SpaceShip;
        if (ship == null || ship.status == null) return;
        if (statusShip != null && statusShip != ship) {
            // Moved to another ship: the old one loses the flags now.
            CancelInvoke("EndLingering");
            EndLingering();
            RemoveStatuses();
        }
        statusShip = ship;
        if (!statusesOn && statuses != null) {
            for (int i = 0; i < statuses.Length; i++) ship.status.Set(statuses[i], true);
            statusesOn = true;
        }
        CancelInvoke("EndLingering");
        if (!lingeringOn && lingeringStatuses != null) {
            for (int i = 0; i < lingeringStatuses.Length; i++) ship.status.Set(lingeringStatuses[i], true);
            lingeringOn = true;
        }
    }

    void RemoveStatuses() {
        if (statusShip == null || statusShip.status == null) return;
        if (statusesOn && statuses != null) {
            for (int i = 0; i < statuses.Length; i++) statusShip.status.Set(statuses[i], false);
        }
        statusesOn = false;
        if (lingeringOn) {
            Invoke("EndLingering", lingerTime);
        }
    }

    void EndLingering() {
        if (lingeringOn && statusShip != null && statusShip.status != null && lingeringStatuses != null) {
            for (int i = 0; i < lingeringStatuses.Length; i++) statusShip.status.Set(lingeringStatuses[i], false);
        }
        lingeringOn = false;
    }

    void OnDestroy() {
        // A removed buff leaves no flags behind.
        if (statusShip == null || statusShip.status == null) return;
        if (statusesOn && statuses != null) {
            for (int i = 0; i < statuses.Length; i++) statusShip.status.Set(statuses[i], false);
        }
        statusesOn = false;
        EndLingering();
    }

    // The buff's effects (particles, models) are its children.
    void ShowVisuals(bool on) {
        for (int i = 0; i < transform.childCount; i++) {
            transform.GetChild(i).gameObject.SetActive(on);
        }
    }
}
