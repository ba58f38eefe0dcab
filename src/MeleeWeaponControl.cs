using UnityEngine;

/// <summary>
/// A melee part of a ship model (a child of its "Melee" object): rams deal extra damage through it.
/// Subclasses such as ProximityMeleeWeapon add other ways to hurt what is close.
/// </summary>
public class MeleeWeaponControl : MonoBehaviour {

    [Tooltip("Damage per unit of impact speed when the ship rams with this part")] public float impactDamage;
    [Tooltip("How close to this part a ramming contact must be to count")] public float reach = 6f;

    protected SpaceShip ownerSS;
    protected WeaponImpact impact = new WeaponImpact((int)ImpactMode.BigHit, (int)ImpactTextMode.Normal);

    protected virtual void Start() {
        UpdateDamage();
        if (ownerSS != null) {
            ownerSS.hasMelee = true;
        }
    }

    /// <summary>
    /// Refreshes what the damage depends on; the base finds the owning ship.
    /// </summary>
    protected virtual void UpdateDamage() {
        if (ownerSS == null) {
            ownerSS = GetComponentInParent<SpaceShip>();
        }
    }

    /// <summary>
    /// The ship hit target at point with the given impact speed: if the contact is at this part
    /// and the target may be hit, deals the part's ramming damage.
    /// </summary>
    public void VerifyImpactAttack(Entity target, Vector3 point, float impactForce) {
        if (impactDamage <= 0 || target == null || target.currHP <= 0) return;
        UpdateDamage();
        if (ownerSS == null) return;
        if (ownerSS.ffSys != null && !ownerSS.ffSys.AllowHit(target.ffSys, false)) return;
        Vector3 p = transform.position;
        p.y = point.y;
        if (Vector3.Distance(p, point) > reach * transform.lossyScale.x) return;
        float dmg = impactDamage * impactForce * ownerSS.DamageMod(0) * (1f + ownerSS.impactOffense);
        target.ApplyImpactDamage(dmg, TDamage.baseNone, DamageType.Normal, point, ownerSS, impact, transform.position);
        ownerSS.AfterDealingImpactDamage();
    }
}
