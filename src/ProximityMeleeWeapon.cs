/*
 * Deals steady damage at a fixed rate to each valid entity inside its trigger volume. Trigger
 * enter and exit keep the currCollisions list, and each new entry also recomputes damage through
 * UpdateDamage. Update ticks every 1 / hitsPerSecond seconds: it damages each listed entity and
 * keeps sound and particles playing while the list is not empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProximityMeleeWeapon : MeleeWeaponControl {

	public float baseConstantDamage = 5;
	public float hitsPerSecond = 20;
	public AudioClip audioClip;

	[SerializeField]
	List<MeleeCollisionEntity> currCollisions;

	float count;

	AudioSource audioS;
	ParticleSystem particleS;
	float currConstantDamage;

	/// <summary>
	/// Replaces the impact set by the base class. A child named "Particles" with a ParticleSystem
	/// must exist.
	/// </summary>
	protected override void Start () {
		base.Start ();
		currCollisions = new List<MeleeCollisionEntity> ();
		impact = new WeaponImpact (WeaponImpact.ImpactFX.LaserBeam, WeaponImpact.HitMark.Melee);

		audioS = transform.GetComponent<AudioSource> ();
		if (audioS) {
			audioS.clip = audioClip;
		}
		particleS = transform.Find ("Particles").GetComponent<ParticleSystem>();
	}

    /// <summary>
    /// Damage per tick is scaled by the owner's modifier. For the player, SKMod(4) is split across
    /// the ticks so it adds that much per second, and PassiveLimited(1) then raises the total by
    /// that many percent. For example, 5 + 40 / 20 = 7, and with 10 that becomes 7.7 per tick.
    /// </summary>
    protected override void UpdateDamage() {
        base.UpdateDamage();
        currConstantDamage = baseConstantDamage * ownerSS.DamageMod(0);
        if (ownerSS.CompareTag("Player")) {
            currConstantDamage += PChar.SKMod(4) / hitsPerSecond;
            currConstantDamage *= 1f + PChar.Char.PassiveLimited(1) * 0.01f;
        }
	}

	void Update () {
		count -= Time.deltaTime;
		if (count <= 0) {
			bool hit = false;
			if (currCollisions.Count > 0) {
				for (int i = 0; i < currCollisions.Count; i++) {
					if (currCollisions [i].entity != null) {
						VerifyConstantAttack (currCollisions [i]);
						hit = true;
					} else {
						// Entities destroyed while inside are dropped here, as no exit event may
						// come; i steps back so the next entry is not skipped.
						currCollisions.RemoveAt (i);
						i--;
					}
				}
				if (audioS) {
					audioS.volume = SoundSys.SFXvolume * 0.4f;
					if (!audioS.isPlaying) {
						audioS.Play ();
					}
				}
				particleS.Play ();
			} else {
				if (audioS && audioS.isPlaying) {
					audioS.Stop ();
				}
				particleS.Stop ();
			}
			// AfterDealingImpactDamage runs once per tick, not once per target.
			if (hit) {
				ownerSS.AfterDealingImpactDamage ();
			}
			// The counter is reset, not accumulated, so 20 hits per second means every 0.05
			// seconds and at most one tick per frame.
			count = 1f / hitsPerSecond;
		}
	}

	void VerifyConstantAttack (MeleeCollisionEntity targetCollision) {
		if (targetCollision == null || targetCollision.collider == null) {
			return;
		}
		Vector3 pos = targetCollision.collider.ClosestPoint (transform.position);
		// dmgMode lowers damage for some targets, such as asteroids at a quarter.
		float dmg = currConstantDamage * targetCollision.dmgMode;
		if (targetCollision.entity.currHP > 0) {
			targetCollision.entity.ApplyImpactDamage (dmg, TDamage.baseNone, DamageType.Normal, pos, ownerSS, impact, targetCollision.collider.transform.position);
		}
	}

	bool ContainsCollision(Entity entity) {
		for (int i = 0; i < currCollisions.Count; i++) {
			if (currCollisions [i].entity == entity) {
				return true;
			}
		}
		return false;
	}

	void RemoveCollision(Entity entity) {
		for (int i = 0; i < currCollisions.Count; i++) {
			if (currCollisions [i].entity == entity) {
				currCollisions.RemoveAt (i);
			}
		}
	}

	void OnTriggerEnter (Collider col) {
		if (ownerSS == null) {
			return;
		}
		if (col.CompareTag ("Projectile") || col.CompareTag ("Drone")) {
			return;
		}
		Entity e;
		if (col.transform.CompareTag ("Collider")) {
			e = col.transform.GetComponent<ColliderControl> ().ownerEntity;
		} else {
			e = col.transform.GetComponent<Entity> ();
		}
		if (e) {
			if (ownerSS.ffSys.AllowHit (e.ffSys, false)) {
				// A ship with several colliders gets only one entry.
				if (!ContainsCollision (e)) {
					MeleeCollisionEntity collisionEntity = new MeleeCollisionEntity (e, col);
					if (e is Asteroid) {
						collisionEntity.dmgMode = 0.25f;
					}
					currCollisions.Add (collisionEntity);
					UpdateDamage ();
				}
			}
		}
	}

	/// <summary>
	/// The entry for the entity is removed no matter which of its colliders left.
	/// </summary>
	void OnTriggerExit (Collider col) {
		if (col.CompareTag ("Projectile") || col.CompareTag ("Drone")) {
			return;
		}
		Entity e;
		if (col.transform.CompareTag ("Collider")) {
			e = col.transform.GetComponent<ColliderControl> ().ownerEntity;
		} else {
			e = col.transform.GetComponent<Entity> ();
		}
		if (e) {
			RemoveCollision (e);
		}
	}
}

/// <summary>
/// Pairs an entity with the collider that entered. That collider's closest point becomes the hit
/// position, and dmgMode multiplies the damage per tick.
/// </summary>
[System.Serializable]
public class MeleeCollisionEntity {
	public Entity entity;
	public Collider collider;
	public float dmgMode = 1f;

	public MeleeCollisionEntity(Entity newEntity, Collider newCollider) {
		entity = newEntity;
		collider = newCollider;
	}
}
