using UnityEngine;

/// <summary>
/// Repairs (positive) or damages (negative) the buff's target every second by hpChange, a share
/// of its full HP (0.05 = 5%), while the buff runs.
/// </summary>
public class BuffHPChange : MonoBehaviour {

    [Tooltip("Share of the target's full HP per second")] public float hpChange;

    const float tick = 1f;

    BuffControl control;
    float count;

    void Update() {
        if (control == null) control = GetComponent<BuffControl>();
        if (control == null || !control.running) {
            count = 0;
            return;
        }
        count += Time.deltaTime;
        if (count < tick) return;
        count -= tick;

        Entity e = control.TargetEntity;
        if (e == null || e.currHP <= 0 || hpChange == 0) return;
        float amount = e.baseHP * Mathf.Abs(hpChange);
        if (hpChange > 0) {
            if (e.currHP >= e.baseHP) return;
            e.Apply_Damage(amount, TDamage.baseNone, DamageType.Repair, e.transform.position, control.owner, new WeaponImpact((int)ImpactMode.Repair, (int)ImpactTextMode.Normal));
        } else {
            e.Apply_Damage(amount, TDamage.baseNone, DamageType.IgnoreShields, e.transform.position, control.owner, WeaponImpact.normal);
        }
    }
}
