using UnityEngine;

/// <summary>
/// A weapon at run time, built by WeaponCrafting.AddWeaponToShip under a ship's (or drone's)
/// "Weapons" child from its TWeapon data. While told to fire it shoots pooled projectiles at its
/// target from its turret slot, at the weapon's rate, spending energy and ammunition and heating
/// its slot; it stops on HoldFire and while overheated. Charged weapons must charge before firing.
/// </summary>
public class Weapon : MonoBehaviour {

    public TWeapon wRef;
    public int rarity = 1;
    [Tooltip("Index of the weapon in the ship data's weapon list")] public int equipedWeaponDataIndex = -1;
    public GameObject projectileRef;
    public int projectileIndex = -1;
    public AudioClip audioToPlay;
    [Tooltip("Scale of the shots (beam width for beams)")] public Vector3 size = Vector3.one;
    public KeyCode key;
    [Tooltip("Delay before the first shot after the trigger is pulled")] public float delayTime;
    public sbyte weaponSlotIndex;

    [Tooltip("Extra stats from the weapon's turret slot, set by WeaponTurret.UpdateWeaponStatsModifier")]
    [HideInInspector] public WeaponStatsModifier statsModifier;

    protected SpaceShip ownerSS;
    protected Drone ownerDrone;
    protected Entity ownerEntity;
    protected Transform target;
    protected bool firing;
    protected bool fixedAim;
    protected float cooldown;
    protected float overheatTime;
    protected AudioSource audioS;

    float chargeCount;
    float chargedFireCount;
    int burstLeft;
    float burstCount;

    public bool IsFiring {
        get { return firing; }
    }

    /// <summary>
    /// Reach of the weapon, with the ship class bonus and the turret's modifier (flat, then percent,
    /// as the weapon tooltip counts it).
    /// </summary>
    public float Range {
        get {
            if (wRef == null) return 0;
            float range = wRef.range;
            if (ownerDrone == null && ownerSS != null && ownerSS.shipClass >= 1 && GameDefinitions.shipClassDef != null && ownerSS.shipClass <= GameDefinitions.shipClassDef.Length) {
                range += GameDefinitions.shipClassDef[ownerSS.shipClass - 1].weaponRangeBonus;
            }
            if (statsModifier != null) {
                range = (range + statsModifier.rangeBonus) * (1f + statsModifier.rangeBonusPerc);
            }
            return range;
        }
    }

    protected float ShotSpeed {
        get { return Mathf.Max(1f, wRef.speed); }
    }

    protected virtual float FireInterval {
        get { return 1f / Mathf.Max(0.05f, wRef.rateOfFire); }
    }

    /// <summary>
    /// Energy one shot costs: a tenth of its base damage, scaled by the weapon's energy modifier.
    /// </summary>
    protected float EnergyPerShot {
        get { return wRef.damage * 0.1f * wRef.energyCostMod; }
    }

    /// <summary>
    /// Heat one shot adds to the slot: heatMod * (damage * 0.75 + 1), the crafting heat model.
    /// </summary>
    protected float HeatPerShot {
        get { return wRef.heatGenMod * (wRef.damage * 0.75f + 1f); }
    }

    /// <summary>
    /// How far a gun on a plain slot (no turret) aims off its facing: a little on ships and drones
    /// (they turn to aim), all around on stations, whose guns cover every side.
    /// </summary>
    float FixedArc {
        get { return ownerDrone == null && ownerSS.CompareTag("Station") ? 180f : 30f; }
    }

    protected bool UsesAmmo {
        get { return wRef.ammo != null && wRef.ammo.itemID >= 0 && wRef.ammo.qnt > 0; }
    }

    protected WeaponTurret Turret {
        get {
            if (ownerDrone != null || ownerSS == null || ownerSS.weaponSlots == null) return null;
            if (weaponSlotIndex < 0 || weaponSlotIndex >= ownerSS.weaponSlots.childCount) return null;
            return ownerSS.weaponSlots.GetChild(weaponSlotIndex).GetComponent<WeaponTurret>();
        }
    }

    /// <summary>
    /// Finds the owner and gets the sound source ready; full also resets the firing state (a new
    /// weapon). Safe to call again.
    /// </summary>
    public void Load(bool full = false) {
        ownerDrone = GetComponentInParent<Drone>();
        if (ownerDrone != null) {
            ownerSS = ownerDrone.ownerSS;
            ownerEntity = ownerDrone;
        } else {
            ownerSS = GetComponentInParent<SpaceShip>();
            ownerEntity = ownerSS;
        }
        if (audioS == null) {
            audioS = GetComponent<AudioSource>();
            if (audioS == null) audioS = gameObject.AddComponent<AudioSource>();
        }
        audioS.volume = SoundSys.SFXvolume;
        if (full) {
            firing = false;
            cooldown = 0;
            overheatTime = 0;
            chargeCount = 0;
            chargedFireCount = 0;
            burstLeft = 0;
        }
    }

    /// <summary>
    /// Keeps firing at newTarget until HoldFire. fixedAim shoots straight ahead of the slot
    /// instead of aiming at the target.
    /// </summary>
    public void Fire(Transform newTarget, bool fixedAim) {
        target = newTarget;
        this.fixedAim = fixedAim;
        if (!firing) {
            firing = true;
            if (cooldown < delayTime) cooldown = delayTime;
        }
    }

    public virtual void HoldFire() {
        firing = false;
        chargeCount = 0;
        burstLeft = 0;
    }

    /// <summary>
    /// The slot overheated: no shots for the given seconds.
    /// </summary>
    public virtual void Overheat(float time) {
        if (overheatTime < time) overheatTime = time;
        burstLeft = 0;
    }

    protected virtual void Update() {
        if (wRef == null) return;
        if (cooldown > 0) cooldown -= Time.deltaTime;
        if (overheatTime > 0) overheatTime -= Time.deltaTime;
        if (chargedFireCount > 0) {
            chargedFireCount -= Time.deltaTime;
            if (chargedFireCount <= 0 && wRef.chargedFireCooldown > 0) {
                cooldown = Mathf.Max(cooldown, wRef.chargedFireCooldown);
            }
        }
        if (ownerSS == null) {
            if (firing) Load();
            return;
        }
        if (!firing || overheatTime > 0 || ownerEntity == null || ownerEntity.currHP <= 0) {
            return;
        }
        if (ownerDrone == null && ownerSS.IsCloaked) {
            return;
        }

        // Rest of a burst: extra shots a short moment apart.
        if (burstLeft > 0) {
            burstCount -= Time.deltaTime;
            if (burstCount <= 0) {
                burstLeft = Shoot() ? burstLeft - 1 : 0;
                burstCount = BurstSpacing();
            }
            return;
        }

        bool charged = wRef.chargeTime > 0;
        if (charged && chargedFireCount <= 0 && chargeCount < wRef.chargeTime) {
            chargeCount += Time.deltaTime;
            return;
        }
        if (cooldown > 0) {
            return;
        }
        // The cooldown is set before the shot so that a failing hit never turns into a shot every frame.
        float lastCooldown = cooldown;
        cooldown = FireInterval;
        if (!Shoot()) {
            cooldown = lastCooldown;
            return;
        }
        if (wRef.burst > 1) {
            burstLeft = wRef.burst - 1;
            burstCount = BurstSpacing();
        }
        if (charged && chargedFireCount <= 0) {
            // The charge is used up; a charged-fire window lets the weapon keep firing for a while.
            chargeCount = 0;
            if (wRef.chargedFireTime > 0) chargedFireCount = wRef.chargedFireTime;
        }
    }

    float BurstSpacing() {
        return wRef.shortCooldown > 0 ? wRef.shortCooldown : Mathf.Min(0.08f, FireInterval / Mathf.Max(2, wRef.burst));
    }

    /// <summary>
    /// Pays for one shot (or beam tick) with the given share of a full shot: energy, ammunition
    /// and heat. Drones pay nothing. False when the ship cannot pay.
    /// </summary>
    protected bool PayForShot(float share) {
        if (ownerDrone != null) return true;
        if (ownerSS.energyMmt != null && ownerSS.energyMmt.valueMod(0) <= 0) return false; // weapons powered off
        float energy = EnergyPerShot * share;
        if (ownerSS.stats.currEnergy < energy) return false;
        if (UsesAmmo && share >= 1f) {
            if (ownerSS.cs == null || !ownerSS.cs.ConsumeItemVerified(ItemEntry.ENTRY_ITEM, wRef.ammo.itemID, wRef.ammo.qnt)) {
                if (ownerSS.IsPlayer) {
                    InfoPanelControl.inst.ShowWarning("<b>" + ItemDB.GetItem(wRef.ammo.itemID).itemName + "</b> " + Lang.Get(6, 0) + "!", 1, true);
                }
                HoldFire();
                return false;
            }
        }
        ownerSS.stats.currEnergy -= energy;
        if (ownerSS.weaponSlotHeat != null && weaponSlotIndex >= 0 && weaponSlotIndex < ownerSS.weaponSlotHeat.Length) {
            ownerSS.weaponSlotHeat[weaponSlotIndex] += HeatPerShot * share;
        }
        return true;
    }

    /// <summary>
    /// Damage of one shot with the owner's bonuses.
    /// </summary>
    protected float ShotDamage() {
        float dmg = wRef.Dmg(rarity);
        if (ownerDrone != null) {
            return dmg * ownerDrone.dmgMod;
        }
        // The generic gun boost (index 0) and the boost for this weapon's type multiply together.
        dmg *= ownerSS.DamageMod(0) * ownerSS.DamageMod((int)wRef.type);
        if (ownerSS.energyMmt != null) dmg *= ownerSS.energyMmt.valueMod(0);
        if (ownerSS.fluxChargeSys != null && ownerSS.fluxChargeSys.charges > 0 && wRef.fluxDamageMod > 0) {
            dmg *= wRef.fluxDamageMod;
        }
        return dmg;
    }

    protected TDamage ShotTDamage() {
        TDamage t = new TDamage();
        t.critChance = wRef.critChance;
        t.critDmgBonus = TDamage.baseShot.critDmgBonus;
        if (ownerDrone == null) {
            t.critChance *= ownerSS.GetFluxBonus(2);
            t.critDmgBonus *= ownerSS.GetFluxBonus(3);
        }
        t.armorPen = wRef.armorPen;
        t.massKiller = wRef.massKiller;
        t.pointDefense = wRef.canHitProjectiles;
        return t;
    }

    /// <summary>
    /// Where shots leave from: the weapon's slot, or the weapon itself with no slot.
    /// </summary>
    protected Vector3 MuzzlePosition() {
        Transform slot = null;
        if (ownerDrone == null && ownerSS.weaponSlots != null && weaponSlotIndex >= 0 && weaponSlotIndex < ownerSS.weaponSlots.childCount) {
            slot = ownerSS.weaponSlots.GetChild(weaponSlotIndex);
        }
        Vector3 p = slot != null ? slot.position : transform.position;
        p.y = 0;
        return p;
    }

    /// <summary>
    /// Direction of the next shot: at the target (leading it by its speed) within the slot's arc,
    /// else straight ahead. Unstabilized ships scatter shots a little.
    /// </summary>
    protected Vector3 AimDirection(Vector3 muzzle, bool leadTarget) {
        Vector3 forward = ownerEntity.transform.forward;
        WeaponTurret turret = Turret;
        if (turret != null) {
            forward = turret.Facing;
        } else if (ownerDrone == null && weaponSlotIndex >= 0 && weaponSlotIndex < ownerSS.weaponSlots.childCount) {
            // A plain slot faces where its own transform points.
            forward = ownerSS.weaponSlots.GetChild(weaponSlotIndex).forward;
            forward.y = 0;
            if (forward.sqrMagnitude < 0.0001f) forward = ownerEntity.transform.forward;
        }
        Vector3 dir = forward;
        if (target != null && !fixedAim) {
            Vector3 aimPoint = target.position;
            if (leadTarget) {
                // Shots carry the owner's speed, so the lead uses the target's speed relative to it.
                Rigidbody trb = target.GetComponent<Rigidbody>();
                Vector3 relative = (trb != null ? trb.velocity : Vector3.zero) - OwnerVelocity();
                float time = Vector3.Distance(muzzle, aimPoint) / ShotSpeed;
                aimPoint += relative * time;
            }
            dir = aimPoint - muzzle;
            dir.y = 0;
            if (turret != null) {
                dir = turret.Aim(dir);
            } else if (Mathf.Abs(WeaponTurret.YawDelta(forward, dir)) > FixedArc) {
                dir = forward; // fixed guns only aim a little off their facing
            }
        }
        dir.y = 0;
        if (dir.sqrMagnitude < 0.0001f) dir = ownerEntity.transform.forward;
        if (ownerDrone == null && !ownerSS.stats.weaponStabilized) {
            dir = Quaternion.Euler(0, Random.Range(-2f, 2f), 0) * dir;
        }
        return dir.normalized;
    }

    /// <summary>
    /// One shot: pays for it, then launches a pooled projectile set up from the weapon data.
    /// </summary>
    protected virtual bool Shoot() {
        if (projectileRef == null) {
            return false;
        }
        if (!PayForShot(1f)) {
            return false;
        }
        Vector3 muzzle = MuzzlePosition();
        Vector3 dir = AimDirection(muzzle, true);
        GameObject obj = SpawnProjectile(muzzle, Quaternion.LookRotation(dir));
        obj.transform.localScale = size;

        ProjectileControl p = obj.GetComponent<ProjectileControl>();
        p.damage = ShotDamage();
        p.aoe = wRef.aoe;
        p.tDmg = ShotTDamage();
        p.damageType = wRef.damageType;
        p.impact = new WeaponImpact((int)(wRef.aoe > 0 || size.x > 1.5f ? ImpactMode.BigHit : ImpactMode.SingleHit), (int)ImpactTextMode.Normal);
        p.speed = ShotSpeed;
        p.turnSpeed = wRef.turnSpeed;
        p.timeToDestroy = Range / ShotSpeed;
        p.autoTargeting = wRef.autoTargeting;
        p.checkTargetCount = 0;
        p.canHitProjectiles = wRef.canHitProjectiles;
        p.explodeOnDestroy = wRef.explodeOnMaxRange || wRef.timedFuse;
        p.piercing = wRef.piercing;
        p.target = target;
        p.ownerSS = ownerSS;
        p.SetFFSystem(ownerEntity.ffSys);
        p.SetProximityDamageModifier(0, Range);
        p.SetRbVelocity(OwnerVelocity());
        p.Fire();

        PlayShotSound();
        return true;
    }

    // The owner's speed on the flat plane the game is played on.
    Vector3 OwnerVelocity() {
        if (ownerEntity == null || ownerEntity.Rb == null) return Vector3.zero;
        Vector3 v = ownerEntity.Rb.velocity;
        v.y = 0;
        return v;
    }

    protected void PlayShotSound() {
        if (audioS != null && audioToPlay != null && SoundSys.SFXvolume > 0) {
            audioS.PlayOneShot(audioToPlay, SoundSys.SFXvolume * 0.5f);
        }
    }

    /// <summary>
    /// Takes a shot from the game's projectile pool; without one (no game manager) a plain copy
    /// is made, which destroys itself when done.
    /// </summary>
    GameObject SpawnProjectile(Vector3 position, Quaternion rotation) {
        ProjPool pool = GameManager.instance != null ? GameManager.instance.GetProjectilePool(projectileIndex) : null;
        if (pool != null) {
            return pool.GetPooledObject(position, rotation);
        }
        GameObject obj = Instantiate(projectileRef, position, rotation);
        obj.GetComponent<ProjectileControl>().Setup(null);
        return obj;
    }
}
