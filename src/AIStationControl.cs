using UnityEngine;

/// <summary>
/// The guns of a space station: installs the station's turret weapons, keeps a threat table,
/// picks hostile ships in reach and fires every weapon that reaches the target.
/// </summary>
public class AIStationControl : MonoBehaviour {

    public Transform target;
    [System.NonSerialized] public AggroSystem aggro;

    SpaceShip ss;
    Station stationRef;
    float thinkCount;

    /// <summary>
    /// The station record, read from the station's docking control.
    /// </summary>
    public Station station {
        get {
            if (stationRef == null) {
                Transform dc = transform.Find("DockingControl");
                if (dc != null && dc.GetComponent<DockingControl>() != null) {
                    stationRef = dc.GetComponent<DockingControl>().station;
                }
            }
            return stationRef;
        }
    }

    SpaceShip SS {
        get {
            if (ss == null) ss = GetComponent<SpaceShip>();
            return ss;
        }
    }

    // Reach of the station's guns when it looks for targets.
    float Range {
        get {
            float range = 0;
            if (SS != null && ss.weapons != null) {
                for (int i = 0; i < ss.weapons.Count; i++) {
                    if (ss.weapons[i] != null && ss.weapons[i].Range > range) range = ss.weapons[i].Range;
                }
            }
            return range + 20f;
        }
    }

    /// <summary>
    /// Puts the station's weapons on its turrets, one weapon per recorded slot.
    /// </summary>
    public void InstallWeapons() {
        Transform weaponTrans = transform.Find("Weapons");
        while (weaponTrans.childCount > 0) {
            Transform old = weaponTrans.GetChild(0);
            old.SetParent(null);
            Destroy(old.gameObject);
        }
        Station st = station;
        if (st != null && st.weapons != null && SS.weaponSlots.childCount > 0) {
            for (int i = 0; i < st.weapons.Count; i++) {
                EquipedWeapon ew = st.weapons[i];
                if (ew.weaponIndex < 0 || ew.weaponIndex >= GameData.data.weaponList.Count) continue;
                sbyte slot = (sbyte)Mathf.Clamp(ew.slotIndex, 0, ss.weaponSlots.childCount - 1);
                WeaponCrafting.AddWeaponToShip(GameData.data.weaponList[ew.weaponIndex], slot, ew.rarity, ew.key, transform, i, false, (i % 4) * 0.1f, ss);
            }
        }
        ss.CacheWeaponObjects();
    }

    public void SetTarget(Transform newTarget) {
        target = newTarget;
    }

    public void BroadcastSignal(string signal, Transform about) {
        if (station == null) return;
        AIControl.SendSignal(transform.position, station.factionIndex, false, signal, about, this);
    }

    /// <summary>
    /// An ally under attack nearby: the station remembers the attacker.
    /// </summary>
    public void ReceiveSignal(string signal, Transform about) {
        if (signal != "UnderAttack" || about == null) return;
        if (aggro == null && SS != null && station != null) aggro = new AggroSystem(ss, station.factionIndex);
        if (aggro != null) aggro.Add(about, 1f);
    }

    void Start() {
        if (aggro == null && SS != null && station != null) {
            aggro = new AggroSystem(ss, station.factionIndex);
        }
        thinkCount = Random.Range(0.1f, 0.5f);
    }

    void Update() {
        if (SS == null || ss.currHP <= 0 || ss.weapons == null) return;
        thinkCount -= Time.deltaTime;
        if (thinkCount <= 0) {
            if (!TargetValid()) {
                target = aggro != null ? aggro.GetTopTarget() : null;
                if (target == null) target = Scan();
            }
            thinkCount = 0.5f;
        }
        float dist = target != null ? Vector3.Distance(target.position, transform.position) : 0;
        for (int i = 0; i < ss.weapons.Count; i++) {
            Weapon w = ss.weapons[i];
            if (w == null) continue;
            bool usable = w.wRef != null && w.wRef.damageType != DamageType.Repair;
            if (usable && target != null && dist <= w.Range + target.localScale.x * 2) {
                w.Fire(target, false);
            } else if (w.IsFiring) {
                w.HoldFire();
            }
        }
    }

    bool TargetValid() {
        if (target == null || !target.gameObject.activeInHierarchy) return false;
        Entity e = target.GetComponent<Entity>();
        if (e == null || e.currHP <= 0) return false;
        SpaceShip t = e as SpaceShip;
        if (t != null && t.IsCloaked) return false;
        return Vector3.Distance(target.position, transform.position) <= Range * 1.5f;
    }

    // Closest visible ship in reach that is hostile to the station.
    Transform Scan() {
        return AIControl.NearestEnemy(ss, transform.position, Range);
    }
}
