using UnityEngine;

/// <summary>
/// A continuous beam (lasers, repair beams). While firing at a target in reach it hits it in short
/// ticks, each a share of a shot's damage, energy and heat (rate of fire = full shots per second),
/// and draws the beam with its LaserBeam look on a LineRenderer when the object has one.
/// </summary>
public class BeamWeapon : Weapon {

    public LaserBeam baseLaserBeamObject;

    const float tick = 0.1f;

    LineRenderer line;
    float beamShowTime;

    protected override float FireInterval {
        get { return tick; }
    }

    float TickShare {
        get { return wRef.rateOfFire * tick; }
    }

    protected override void Update() {
        base.Update();
        if (beamShowTime > 0) {
            beamShowTime -= Time.deltaTime;
            if (beamShowTime <= 0) ShowBeam(false, Vector3.zero, Vector3.zero);
        }
    }

    public override void HoldFire() {
        base.HoldFire();
        ShowBeam(false, Vector3.zero, Vector3.zero);
    }

    public override void Overheat(float time) {
        base.Overheat(time);
        ShowBeam(false, Vector3.zero, Vector3.zero);
    }

    /// <summary>
    /// One beam tick: on the target when the aim reaches it, else on the first thing along the
    /// aim within reach (or into empty space).
    /// </summary>
    protected override bool Shoot() {
        Vector3 muzzle = MuzzlePosition();
        Vector3 dir = AimDirection(muzzle, false);
        float reach = Range;
        bool repair = wRef.damageType == DamageType.Repair;

        Entity hitEntity = null;
        Vector3 hitPoint = muzzle + dir * reach;
        Entity targetEntity = target != null ? target.GetComponent<Entity>() : null;
        if (targetEntity != null && targetEntity.currHP > 0) {
            Vector3 toTarget = target.position - muzzle;
            toTarget.y = 0;
            // The beam connects when the target is in reach and the aim (clamped by the slot's
            // arc) points at it.
            if (toTarget.magnitude <= reach + target.localScale.x && (toTarget.sqrMagnitude < 0.01f || Mathf.Abs(WeaponTurret.YawDelta(dir, toTarget)) <= 10f)) {
                hitEntity = targetEntity;
                Collider col = target.GetComponent<Collider>();
                hitPoint = col != null ? col.ClosestPoint(muzzle) : target.position;
            }
        }
        if (hitEntity == null) {
            hitEntity = FirstAlongBeam(muzzle, dir, reach, ref hitPoint);
        }
        if (hitEntity != null && !repair && ownerEntity.ffSys != null && !ownerEntity.ffSys.AllowHit(hitEntity.ffSys, true)) {
            hitEntity = null;
        }
        if (!PayForShot(TickShare)) return false;

        if (hitEntity != null) {
            int mode = (int)(size.y > 2f ? ImpactMode.beamHuge : ImpactMode.Beam);
            WeaponImpact impact = new WeaponImpact(mode, (int)ImpactTextMode.Persistent);
            hitEntity.Apply_Damage(ShotDamage() * TickShare, ShotTDamage(), wRef.damageType, hitPoint, ownerSS, impact);
        }

        ShowBeam(true, muzzle, hitPoint);
        if (audioS != null && audioToPlay != null && !audioS.isPlaying && SoundSys.SFXvolume > 0) {
            audioS.clip = audioToPlay;
            audioS.volume = SoundSys.SFXvolume * 0.5f;
            audioS.Play();
        }
        return true;
    }

    // Closest entity on the beam's line other than the owner (ships, asteroids and objects).
    Entity FirstAlongBeam(Vector3 from, Vector3 dir, float reach, ref Vector3 hitPoint) {
        RaycastHit[] hits = Physics.RaycastAll(from, dir, reach, (1 << 9) | (1 << 10) | (1 << 13), QueryTriggerInteraction.Ignore);
        Entity best = null;
        float bestDist = float.MaxValue;
        for (int i = 0; i < hits.Length; i++) {
            Entity e;
            if (hits[i].collider.CompareTag("Collider")) {
                ColliderControl cc = hits[i].collider.GetComponent<ColliderControl>();
                e = cc != null ? cc.ownerEntity : null;
            } else {
                e = hits[i].collider.GetComponent<Entity>();
            }
            if (e == null || e == ownerEntity || e == ownerSS || e.currHP <= 0 || hits[i].distance >= bestDist) continue;
            best = e;
            bestDist = hits[i].distance;
            hitPoint = hits[i].point;
        }
        return best;
    }

    void ShowBeam(bool on, Vector3 from, Vector3 to) {
        if (line == null) {
            line = GetComponent<LineRenderer>();
            if (line == null) {
                if (!on) return;
                line = gameObject.AddComponent<LineRenderer>();
            }
            if (baseLaserBeamObject != null) {
                line.material = baseLaserBeamObject.material;
                line.startColor = baseLaserBeamObject.beamColor;
                line.endColor = baseLaserBeamObject.beamColor;
            }
        }
        line.enabled = on;
        if (on) {
            float width = size.y * 0.3f;
            if (baseLaserBeamObject != null) {
                width *= 1f + Random.Range(-baseLaserBeamObject.beamWidthVariation, baseLaserBeamObject.beamWidthVariation);
            }
            line.positionCount = 2;
            line.SetPosition(0, from);
            line.SetPosition(1, to);
            line.startWidth = width;
            line.endWidth = width;
            beamShowTime = tick * 1.5f;
        } else if (audioS != null && audioS.isPlaying) {
            audioS.Stop();
        }
    }
}
