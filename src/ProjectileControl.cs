/*
 * Moves a projectile either with a single launch impulse or, when homing, by steering toward a
 * target each physics step, and resolves its hits as direct damage or as an area explosion. Setup
 * must run before Fire, because Fire, SetRbVelocity and SetFFSystem use the Rigidbody and Entity
 * that Setup caches. Update counts down the lifetime, retarget and target-check timers, while
 * FixedUpdate speeds up and turns homing shots and starts the retarget timer when no target is
 * held. OnTriggerEnter filters hits by friend-foe rules, then damages the entity directly or calls
 * CreateExplosion, whose coroutine spreads damage over several frames. DisableAndHide returns the
 * object to its pool when one was given and destroys it otherwise.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class ProjectileControl : MonoBehaviour {

	public float damage = 10f;
	public float aoe;
	public TDamage tDmg = TDamage.baseShot;
	public DamageType damageType = DamageType.Normal;
	public WeaponImpact impact;
	public float speed = 60f;
	public bool homing;
	public float turnSpeed = 10f;
	public float timeToDestroy = 2f;
	[Tooltip("Should it automatically get a new target when missing one?")]
	public bool autoTargeting;
	public float checkTargetCount;
	public float checkTargetStatusCount;
	public bool canHitProjectiles;
	public ObjectType explodeFxType = ObjectType.None;
	public bool explodeOnDestroy;
	public int piercing;
	public Transform target;
	public bool canTrigger = true;
	[HideInInspector]
	public SpaceShip ownerSS;
	public FriendlyFireSystem ffSys;
	[Tooltip("If set to a trail renderer, it will be activated/deactivated when firing and disabling, to avoid glitches.")]
	public TrailRenderer trail;
	[Tooltip("Does this object have an 'Entity' component attached to it?")]
	public bool hasEntity;
	[System.NonSerialized]
	public ObjectPoolSystem objPoolSys;

	protected Vector3 spawnPosition;
	[Tooltip("Close targets receive damage modified by this, no change when max range.")]
	protected float proximityDmgMod;
	protected float maxRange;

	/// <summary>
	/// Area shots with no effect set fall back to the small explosion effect. For example, None
	/// with aoe 3 gives ExplodeSmallFX, and None with aoe 0 gives None.
	/// </summary>
	public ObjectType ExplodeFxType{ 
		get { 
			if (explodeFxType == ObjectType.None) {
				if (aoe > 0) {
					return ObjectType.ExplodeSmallFX;
				} else {
					return ObjectType.None;
				}
			} else {
				return explodeFxType;
			}
		}
	}

	private float currSpeed;
	/// <summary>
	/// Search radius for retargeting is 1.5 times the distance left to fly, so speed 60 with 2
	/// seconds left gives 180. Update lowers timeToDestroy every frame, so the radius shrinks as
	/// the shot ages.
	/// </summary>
	private float remainingRangeModified { get { return speed * timeToDestroy * 1.5f; } }

	private Rigidbody rb;
	private Entity entity;

	private const int collisionsPerFrame = 5;

	/// <summary>
	/// The multiplier grows as the hit point nears spawnPosition. With modifier 0.5, maxRange 100
	/// and distance 20 it gives 1 + 0.8 * 0.5 = 1.4. It is 1 at or beyond maxRange, or when the
	/// modifier is 0.
	/// </summary>
	private float ProximityDmgMod() {
		if (proximityDmgMod == 0) {
			return 1f;
		} else {
			float dist = Vector3.Distance (spawnPosition, transform.position);
			if (dist >= maxRange) {
				return 1f;
			} else {
				return 1 + (1f - dist/maxRange) * proximityDmgMod;
			}
		}
	}

	public void Setup(ObjectPoolSystem objPoolSys) {
		this.objPoolSys = objPoolSys;
		rb = GetComponent<Rigidbody> ();
		if (hasEntity) {
			entity = GetComponent<Entity> ();
		}
	}

	/// <summary>
	/// Homing shots start at 40% of speed and wait a random delay before their first target check.
	/// Other shots get one impulse along their forward axis and then coast.
	/// </summary>
	public void Fire() {
		if (entity) {
			entity.PreFire ();
		}
		canTrigger = true;
		enabled = true;
		this.gameObject.SetActive (true);
		if (homing) {
			currSpeed = 0.4f * speed;
			checkTargetStatusCount = Random.Range (0.1f, 0.5f);
		} else {
			rb.AddForce (transform.forward * speed, ForceMode.Impulse);
		}
	}
	public void SetRbVelocity(Vector3 velocity) {
		rb.velocity = velocity;
	}
	/// <summary>
	/// spawnPosition is recorded only when the modifier is nonzero, so call this once the
	/// projectile sits at its firing point.
	/// </summary>
	public void SetProximityDamageModifier(float newProximityDmgMod, float newMaxRange) {
		proximityDmgMod = newProximityDmgMod;
		if (proximityDmgMod != 0) {
			spawnPosition = transform.position;
			maxRange = newMaxRange;
		}
	}
	/// <summary>
	/// When hasEntity is set, Setup must already have run, or entity is still null here.
	/// </summary>
	public void SetFFSystem(FriendlyFireSystem ffSys) {
		this.ffSys = ffSys;
		if (hasEntity) {
			entity.ffSys = ffSys;
		}
	}
	/// <summary>
	/// Picks the nearest uncloaked enemy ship among the overlap hits, and leaves target unchanged
	/// when none qualifies. It needs an owner, because the enemy test uses the owner's friend-foe
	/// system.
	/// </summary>
	void FindNewTarget() {
		if (ownerSS == null) {
			return;
		}

		Collider[] hits = Physics.OverlapSphere (transform.position, remainingRangeModified, 512);

		Transform h;
		SpaceShip ss;
		Transform closestTarget = null;
		float dist;
		float closestDist = 9999f;
		for (int i = 0; i < hits.Length; i++) {
			h = hits [i].transform;
			if (h.CompareTag ("Collider")) {
				ss = h.GetComponent<ColliderControl> ().ownerEntity as SpaceShip;
				if (ss) h = ss.transform;
			} else {
				ss = h.GetComponent<SpaceShip> ();
			}
			if (ss && ss != ownerSS && ownerSS.ffSys.TargetIsEnemy(ss.ffSys) && !ss.IsCloaked) {
				dist = Vector3.Distance (transform.position, h.position);
				if (dist < closestDist) {
					closestDist = dist;
					closestTarget = h;
				}
			}
		}
		if (closestTarget != null) {
			target = closestTarget;
		}
	}

	/// <summary>
	/// Looks for drones or projectiles aimed at the owner ship and skips repair drones and repair
	/// shots. The loop condition stops at the first match, and it does nothing if a target is
	/// already set.
	/// </summary>
	void FindNewSmallTarget() {
		if (ownerSS == null) {
			return;
		}

		Transform h;
		Drone drone;
		ProjectileControl pc;

		int smallTargLayerMask = 81920;

		Collider[] hits = Physics.OverlapSphere (transform.position, remainingRangeModified, smallTargLayerMask, QueryTriggerInteraction.Collide);
		// Sorting by squared distance makes the first match the nearest one.
		hits = hits.OrderBy(c => (transform.position - c.transform.position).sqrMagnitude).ToArray();

		for (int i = 0; i < hits.Length && target == null; i++) {
			h = hits [i].transform;
			if (h.CompareTag ("Drone")) {
				drone = h.GetComponent<Drone> ();
				if (drone.target == ownerSS.transform && !drone.isRepairDrone) {
					target = h;
				}
			}
			if (h.CompareTag ("Projectile")) {
				pc = h.GetComponent<ProjectileControl> ();
				if (pc.target == ownerSS.transform && pc.damageType != DamageType.Repair) {
					target = h;
				}
			}
		}
	}

	void Update() {
		timeToDestroy -= Time.deltaTime;
		// Once the lifetime runs out, the shot either explodes in place or goes straight back to
		// the pool.
		if (timeToDestroy < 0) {
			if (explodeOnDestroy) {
				ShowHitFX ();
				CreateExplosion (transform.position, true);
			} else {
				DisableAndHide ();
			}
		}
		if (autoTargeting) {
			// A search runs only on the frame this countdown crosses zero. FixedUpdate restarts
			// the countdown while the shot still has no target.
			if (checkTargetCount > 0) {
				checkTargetCount -= Time.deltaTime;
				if (checkTargetCount <= 0) {
					// Small targets aimed at the owner take priority; ships are searched only when
					// none is found.
					if (canHitProjectiles) {
						FindNewSmallTarget ();
					}
					if (target == null) {
						FindNewTarget ();
					}
				}
			}
		}
		if (homing) {
			if (target != null) {
				checkTargetStatusCount -= Time.deltaTime;
				// After the random first delay from Fire, the held target is rechecked every 0.6
				// seconds.
				if (checkTargetStatusCount < 0) {
					VerifyTargetStatus ();
					checkTargetStatusCount = 0.6f;
				}
			}
		}
	}

	/// <summary>
	/// Drops a target whose object is inactive, for example pooled away, or a ship that has
	/// cloaked. The next FixedUpdate then schedules a new search if autoTargeting is on.
	/// </summary>
	void VerifyTargetStatus() {
		if (target == null) {
			return;
		}
		if (!target.gameObject.activeSelf) {
			target = null;
			return;
		}
		Entity e = target.GetComponent<Entity> ();
		if (e && e is SpaceShip && (e as SpaceShip).IsCloaked) {
			target = null;
		}
	}

	void FixedUpdate() {
		if (homing) {
			if (currSpeed < speed) {
				// The shot gains 40% of speed per second, so from its 40% start it reaches full
				// speed after about 1.5 seconds.
				currSpeed += (speed * 0.4f) * Time.deltaTime;
			}
			rb.velocity = transform.forward * currSpeed;
			if (target != null) {
				Quaternion desiredRotation = Quaternion.LookRotation (target.position - transform.position);
				// The turn rate is turnSpeed * 15 degrees per second, so the default 10 gives 150
				// degrees per second.
				transform.rotation = Quaternion.RotateTowards (transform.rotation, desiredRotation, Time.deltaTime * turnSpeed * 15f);
			} else {
				// Requiring the countdown to be finished keeps a running countdown from being
				// reset on every physics step.
				if (autoTargeting && checkTargetCount <= 0) {
					checkTargetCount = Random.Range (0.2f, 0.6f);
				}
			}
			if (transform.position.y != 0) { // helpful because Chimera ship projectiles can get offset on y axis and get glitchy
				transform.position = new Vector3 (transform.position.x, 0, transform.position.z);
			}
		}
	}

	void OnTriggerEnter(Collider other) {
		// canTrigger is cleared after a non-piercing hit, so one shot cannot deal damage twice.
		if (!canTrigger || other.CompareTag ("Communication")) {
			return;
		}

		Entity c;
		if (other.CompareTag ("Collider")) {
			c = other.GetComponent<ColliderControl> ().ownerEntity;
		} else {
			c = other.GetComponent<Entity> ();
		}
		if (c) {
			// Drones and projectiles are ignored unless this shot can hit projectiles.
			if (c.CompareTag ("Drone") || c.CompareTag ("Projectile")) {
				if (!canHitProjectiles) {
					return;
				}
			}
			if (!ffSys.AllowHit (c.ffSys, true)) {
				return;
			}
		} else {
			return;
		}

		ShowHitFX ();

		// Piercing shots stay able to trigger so they can hit the next entity.
		if (piercing <= 0) {
			canTrigger = false;
		}

		if (aoe > 0) {
			// The explosion happens at the point of contact. It removes the shot only when no
			// piercing remains.
			CreateExplosion (other.ClosestPoint (transform.position), piercing <= 0);
			if (piercing > 0) {
				RegisterPiercing ();
			}
		} else {
			if (c.currHP > 0) {
				c.Apply_Damage (damage * ProximityDmgMod (), tDmg, damageType, other.ClosestPoint (transform.position), ownerSS, impact);
			}

			// Projectiles that carry an Entity end through Die instead of the pool, and they use
			// no piercing.
			if (entity != null) {
				entity.Die ();
			} else {
				if (piercing <= 0) {
					DisableAndHide ();
				} else {
					RegisterPiercing ();
				}
			}
		}
	}

	/// <summary>
	/// Each pass-through costs one piercing and 10% of the damage. For example, 10 damage with
	/// piercing 2 leaves 8.1 damage and 0 piercing after two hits, and the next hit ends the shot.
	/// </summary>
	void RegisterPiercing() {
		piercing--;
		damage *= 0.9f;
	}

	void ShowHitFX() {
		if (ExplodeFxType != ObjectType.None) {
			// The effect spawns 2 units up and is scaled to half the aoe, so aoe 10 gives a scale
			// of 5.
			Transform explTF = GameManager.instance.SpawnFX (ExplodeFxType, transform.position + new Vector3(0f, 2f, 0f), true);
			explTF.localScale = Vector3.one * (aoe / 2);
		}
	}

	void CreateExplosion (Vector3 pos, bool destroyWhenFinished) {
		int explLayerMask = 9728;
		QueryTriggerInteraction queryInteraction = QueryTriggerInteraction.Ignore;
		// Extra layers are added and trigger colliders are included, so drones and shots with
		// trigger colliders can be caught.
		if (canHitProjectiles) {
			explLayerMask += 81920;
			queryInteraction = QueryTriggerInteraction.Collide;
		}

		if (aoe < 5) {
			// Writing the 5 minimum back into aoe makes the coroutine's falloff use the same
			// radius as the search.
			aoe = 5;
		}
		Collider[] hits = Physics.OverlapSphere (pos, aoe, explLayerMask, queryInteraction);
		if (hits.Length > 0) {
			StartCoroutine (HandleExplosionColliders (hits.OrderBy (c => (transform.position - c.transform.position).sqrMagnitude).ToArray (), destroyWhenFinished));
			// Turning off triggering and Update stops the shot from hitting or expiring again
			// while the coroutine runs. Disabling the component does not stop its coroutine, which
			// hides the shot at the end.
			if (destroyWhenFinished) {
				canTrigger = false;
				enabled = false;
			}
		} else if (destroyWhenFinished) {
			DisableAndHide ();
		}
	}

	IEnumerator HandleExplosionColliders(Collider[] colidersHit, bool destroyWhenFinished) {
		// Damage is fixed once, when the explosion starts, so later frames of the coroutine use
		// the same value.
		float dmg = damage * ProximityDmgMod ();
		List<Entity> hitEntities = new List<Entity>();
		Vector3 explosionPosition = transform.position;
		int passed = 0;
		for (int i = 0; i < colidersHit.Length; i++) {
			if (colidersHit [i] != null) {
				Entity e;

				if (colidersHit [i].CompareTag ("Collider")) {
					e = colidersHit [i].GetComponent<ColliderControl> ().ownerEntity;
				} else {
					e = colidersHit [i].GetComponent<Entity> ();
				}

				if (e != null) {
					// hitEntities makes a ship with several colliders take damage only once, and
					// the projectile's own transform is skipped.
					if (e.transform != transform && e.currHP > 0 && !hitEntities.Contains(e)) {

						Vector3 enemPos = colidersHit [i].ClosestPointOnBounds (explosionPosition);
						// Falloff is 1.2 minus distance / aoe, clamped to between 0.1 and 1. With
						// aoe 10, distance 2 gives 1.0, 5 gives 0.7 and 11 gives 0.1.
						float distMod = 1.2f - (Vector3.Distance (enemPos, explosionPosition) / aoe);
						distMod = Mathf.Clamp (distMod, 0.1f, 1f);

						e.Apply_Damage (dmg * distMod, tDmg, damageType, enemPos, ownerSS, impact);
						
						// There is no push at the exact centre, where the direction would be zero.
						if (e.transform.position != explosionPosition) {
							e.PushAway (dmg * distMod, e.transform.position - explosionPosition);
						}
						hitEntities.Add (e);
					}
				}

				passed++;
			}
			// The coroutine yields once six colliders have been processed, so at most six are
			// handled per frame.
			if (passed > collisionsPerFrame) {
				passed = 0;
				yield return null;
			}
		}
		if (destroyWhenFinished) {
			DisableAndHide ();
		}
	}

	/// <summary>
	/// Clearing the trail stops a streak from being drawn when a pooled shot is reused. canTrigger
	/// is cleared so no hit lands while the object is being put away.
	/// </summary>
	public void DisableAndHide() {
		if(entity) {
			entity.DisableHPBar();
		}
		if (trail != null) {
			trail.Clear ();
		}
		canTrigger = false;
		if (objPoolSys != null) {
			objPoolSys.AddPooledObject (gameObject);
			gameObject.SetActive (false);
		} else {
			Destroy (gameObject);
		}
	}
}
