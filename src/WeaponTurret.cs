using UnityEngine;

/// <summary>
/// A weapon slot of a ship model (a child of its "WeaponSlots"). The weapons installed on the slot
/// shoot from here and aim within its arc; the turret model turns toward where they aim. The slot
/// can change the stats of its weapons (range) and limit how many and which weapons it takes.
/// </summary>
public class WeaponTurret : MonoBehaviour {

    [Tooltip("Point defense slot: takes the weapons that can hit projectiles")] public bool pointDefense;
    [Tooltip("Most weapons the slot takes, 0 = no limit")] public int maxInstalledWeapons;
    [Tooltip("Weapon space of the slot, shown on the ship tooltip")] public float totalSpace;
    [Tooltip("Facing of the slot in degrees around the ship's up axis, 0 = ship forward")] public float baseDegree;
    [Tooltip("Offset of the slot marker on the ship image")] public Vector2 iconTranslate;
    [Tooltip("How far in degrees the slot can aim to each side of its facing")] public float arc = 180f;
    [Tooltip("Degrees per second the turret model turns")] public float turnSpeed = 360f;
    [Tooltip("Extra stats the slot gives its weapons")] public WeaponStatsModifier statsModifier = new WeaponStatsModifier();
    [Tooltip("False while the turret models are hidden (cloak, docking)")] public bool active = true;

    Vector3 aimDirection;

    public bool IsPDTurret {
        get { return pointDefense; }
    }

    /// <summary>
    /// World direction the slot faces by default.
    /// </summary>
    public Vector3 Facing {
        get {
            Transform shipTf = transform.parent != null ? transform.parent.parent : null;
            Quaternion rot = shipTf != null ? Quaternion.Euler(0, shipTf.eulerAngles.y + baseDegree, 0) : Quaternion.Euler(0, baseDegree, 0);
            return rot * Vector3.forward;
        }
    }

    /// <summary>
    /// Passes the slot's modifiers to every weapon installed on it. Station turrets get the
    /// station weapon bonus.
    /// </summary>
    public void UpdateWeaponStatsModifier() {
        SpaceShip ss = GetComponentInParent<SpaceShip>();
        if (ss == null || ss.weaponTrans == null) return;
        if (statsModifier == null) statsModifier = new WeaponStatsModifier();
        if (ss.CompareTag("Station")) {
            StationSystem.GenerateWeaponMods(statsModifier);
        }
        int slot = transform.GetSiblingIndex();
        for (int i = 0; i < ss.weaponTrans.childCount; i++) {
            Weapon w = ss.weaponTrans.GetChild(i).GetComponent<Weapon>();
            if (w != null && w.weaponSlotIndex == slot) {
                w.statsModifier = statsModifier;
            }
        }
    }

    /// <summary>
    /// Clamps a wanted firing direction to the slot's arc and turns the model toward it.
    /// </summary>
    public Vector3 Aim(Vector3 wanted) {
        Vector3 facing = Facing;
        wanted.y = 0;
        if (wanted.sqrMagnitude < 0.0001f) wanted = facing;
        float angle = YawDelta(facing, wanted);
        if (Mathf.Abs(angle) > arc) {
            wanted = Quaternion.Euler(0, Mathf.Sign(angle) * arc, 0) * facing;
        }
        aimDirection = wanted.normalized;
        return aimDirection;
    }

    /// <summary>
    /// Signed turn in degrees around the up axis from one flat direction to another.
    /// </summary>
    public static float YawDelta(Vector3 from, Vector3 to) {
        return Mathf.DeltaAngle(Mathf.Atan2(from.x, from.z) * Mathf.Rad2Deg, Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg);
    }

    void Update() {
        if (!active || aimDirection == Vector3.zero) return;
        Quaternion look = Quaternion.LookRotation(aimDirection);
        for (int i = 0; i < transform.childCount; i++) {
            Transform model = transform.GetChild(i);
            model.rotation = Quaternion.RotateTowards(model.rotation, look, turnSpeed * Time.deltaTime);
        }
    }
}
