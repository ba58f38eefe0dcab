/*
 * Gives a physics object hit points and routes all harm and repair through Apply_Damage, which
 * applies crits, mass bonus and innate reduction, records damage credited to the player, shows
 * effects and floating numbers, and calls Die once HP nears zero. Hard collisions reach it through
 * OnCollisionEnter and ApplyImpactDamage. The HP bar is created lazily on the first bar update.
 * Die drops loot only when the player dealt at least a fifth of baseHP. Hovering for a quarter
 * second or clicking makes the player target it.
 */
using System.Collections.Generic;
using UnityEngine;

public class Entity : MonoBehaviour {
	// Loot
	public List<LootStruct> loots;
	// HP
	public float baseHP = 100;
	public float currHP = -2;
	public GameObject HPBar;
	public HPBarControl hpBarControl;
	public float baseDrag;
	public float innateDR;
	public FriendlyFireSystem ffSys;
	public ProjectileControl projControl;
	protected Rigidbody rb;
	protected GameObject currCanvas;
	protected int playSoundCont = 1;
	protected int dmgTextSize = 16;
	public float impactDefense;
	public float impactOffense;
	public float dmgByPlayer;
	protected float mouseOverTime = -1;
	protected bool died;
	// === Dmg Text Sizes
	protected const int textDmgNormal = 16;
	protected const int textDmgBig = 26;

	public Rigidbody Rb {
		get { return rb; }
	}
	public virtual int sizeClass {
		// The cast truncates, so an x scale of 2.7 gives size class 2.
		get { return (int)transform.localScale.x; }
	}

	protected virtual void Awake()
	{
		rb = GetComponent<Rigidbody>();
	}

	public virtual void PreFire()
	{
		// Restores full HP and clears the death flag so the object can take damage and die again.
		currHP = baseHP;
		died = false;
		if (HPBar) {
			CallUpdateBar();
		}
	}

	public void DisableHPBar()
	{
		// Clearing both references lets a later CallUpdateBar spawn a fresh bar.
		HPBar = null;
		if (hpBarControl != null) {
			hpBarControl.DisableAndHide();
			hpBarControl = null;
		}
	}

	protected virtual void Start() { }

	public void SetDrag(float value)
	{
		// Always offsets from baseDrag, so repeated calls replace the extra drag rather than
		// stacking it.
		rb.drag = baseDrag + value;
	}

	public float MassDamageMod(float mod)
	{
		// Grows with the square root of mass and equals 1 at mass 256/75 (about 3.41). With mass 4
		// and mod 0.055: sqrt(300) is about 17.32, minus 16 gives 1.32, times 0.055 gives about
		// 1.07.
		return 1 + (Mathf.Sqrt(rb.mass * 75) - 16) * mod;
	}

	public void ApplyImpactDamage(float dmg, TDamage tDmg, DamageType dmgType, Vector3 point, SpaceShip dmgDealer, WeaponImpact impact, Vector3 lookPosition)
	{
		// With impactDefense 0.3, a 10 damage hit becomes 7; a negative result, from defense above
		// 1 or negative input damage, is clamped to 0.
		float fDmg = dmg * (1 - impactDefense);
		if (fDmg < 0) fDmg = 0;
		Apply_Damage (fDmg, tDmg, dmgType, point, dmgDealer, impact);
	}

	public virtual void AfterDealingImpactDamage() { }
	
	public virtual void Apply_Damage(float dmg, TDamage tDmg, DamageType dmgType, Vector3 point, SpaceShip dmgDealer, WeaponImpact impact)
	{
		// Hits meant only for shields leave HP, text and effects untouched.
		if (dmgType == DamageType.ShieldsOnly) return;
		dmgTextSize = textDmgNormal;
		// Random.Range with integers excludes the upper bound, giving 1 to 100, so critChance 25
		// is a 25 percent chance.
		if (tDmg.critChance > 0 && Random.Range(1,101) <= tDmg.critChance) {
			dmg *= tDmg.critDmgBonus;
			dmgTextSize = textDmgBig;
		}
		if (tDmg.massKiller) {
			dmg *= MassDamageMod(0.055f);
		}
		// Add dmg to player
		if (dmgDealer != null && dmgType != DamageType.Repair) {
			if (dmgDealer.IsAI && dmgDealer.AIControl is AIMercenary && (dmgDealer.AIControl as AIMercenary).isGuardingPlayer) {
				dmgByPlayer += dmg;
			} else if (dmgDealer.IsPlayer) {
				dmgByPlayer += dmg;
			}
		}
		if (innateDR != 0 && dmgType != DamageType.Repair) {
			dmg *= 1 - innateDR;
		}
		int dmgTextType = 1;
		if (dmgType == DamageType.Repair) { // Repair damage
			currHP += dmg;
			dmgTextType = 4;
			ShowFX(point, (int)ImpactMode.Repair, true);
			// Repair is clamped to baseHP only after adding, so overheal is discarded.
			if (currHP > baseHP) currHP = baseHP;
		} else {
			currHP -= dmg;
			ShowFX(point, impact.mode, true);
			if (transform.CompareTag("Player") && GameData.data.gameMode == (int)GameMode.Arena) ArenaControl.playerTookDamage = true;
		}
		if (currHP < 0) currHP = 0;
		CallUpdateBar();
		string dmgString = "#.#";
		// Values under 5 show one decimal (3.46 shows 3.5); larger ones are rounded to a whole
		// number (12.7 shows 13).
		if (dmg >= 5) {
			dmgString = "0";
		}
		if (hpBarControl != null && dmg > 0) { // Dano real
			if (impact.textMode == (int)ImpactTextMode.Persistent) {
				hpBarControl.ShowPersistFloatingText(dmg, dmgTextType, dmgDealer, dmgTextSize);
			} else {
				hpBarControl.ShowFloatingText("<size=" + dmgTextSize + ">" + dmg.ToString(dmgString) + "</size>", dmgTextType, 0);
			}
		}
		// HP at or below 0.6 counts as dead, and the died flag keeps Die from running twice before
		// PreFire resets it.
		if (currHP <= 0.6f && !died && CanDie()) { // Morreu!
			died = true;
			Die();
		}
	}
	public virtual bool CanDie()
	{
		return true;
	}

	protected virtual void CreateHPBar()
	{
		// No bar is made outside gameplay or before a player exists; an existing bar pair is
		// reused.
		if (!GameManager.instance.inGame || PlayerControl.inst == null) return;
		if (HPBar != null && hpBarControl != null) return;
		HPBar = GameManager.instance.SpawnHPBar();
		if (HPBar == null) {
			Debug.Log("ERROR: HP Bar null");
			return;
		}
		hpBarControl = HPBar.GetComponent<HPBarControl>();
		// Passes 60 for the object tagged Player and 30 for everything else.
		hpBarControl.Setup(GameManager.instance.HPBarObjPool, transform, transform.CompareTag("Player") ? 60 : 30);
		hpBarControl.PositionBar();
		if (this != null)
			hpBarControl.SetName();
		HPBar.transform.localScale = Vector3.one;
	}

	public virtual void CallUpdateBar()
	{
		if (hpBarControl == null) {
			CreateHPBar();
		}
		if (hpBarControl != null) {
			// A full-health object hides its bar; otherwise the bar shows the HP fraction, e.g. 40
			// of 100 gives 0.4.
			if (currHP >= baseHP) {
				hpBarControl.TurnOn(false);
			} else {
				hpBarControl.TurnOn(true);
				hpBarControl.UpdateBar(currHP / baseHP, 0);
			}
		}
	}

	// === FX
	protected virtual void ShowFX(Vector3 point, int impactMode, bool soundEnabled)
	{
		switch ((ImpactMode)impactMode) {
		case ImpactMode.SingleHit:
			// Point-hit effects are raised 2 units on the y axis above the contact point.
			Transform singleHitFX = GameManager.instance.SpawnFX(ObjectType.SingleHitFX, point + new Vector3(0,2,0), soundEnabled);
			singleHitFX.localScale = Vector3.one;
			break;
		case ImpactMode.BigHit:
			Transform bigHitFX = GameManager.instance.SpawnFX(ObjectType.BigHitFX, point + new Vector3(0,2,0), soundEnabled);
			bigHitFX.localScale = Vector3.one;
			break;
		case ImpactMode.Beam:
			Transform beamHitFX = GameManager.instance.SpawnFX(ObjectType.BeamHitFX, point, soundEnabled);
			beamHitFX.localScale = Vector3.one;
			// Beam-style effects face the entity, move 0.5 units toward it, then turn half around
			// to face back out.
			beamHitFX.LookAt(transform);
			beamHitFX.Translate(0, 0, 0.5f);
			beamHitFX.Rotate(0, 180, 0);
			break;
		case ImpactMode.Repair:
			Transform repairFX = GameManager.instance.SpawnFX(ObjectType.RepairFX, point, soundEnabled);
			repairFX.localScale = Vector3.one;
			repairFX.LookAt(transform);
			repairFX.Translate(0, 0, 0.5f);
			repairFX.Rotate(0, 180, 0);
			break;
		case ImpactMode.beamHuge:
			Transform beamHugeFX = GameManager.instance.SpawnFX(ObjectType.beamHugeFX, point, soundEnabled);
			beamHugeFX.localScale = new Vector3(2,2,2);
			beamHugeFX.LookAt(transform);
			beamHugeFX.Translate(0, 0, 0.5f);
			beamHugeFX.Rotate(0, 180, 0);
			break;
		}
	}

	// === Death Functions
	public virtual void Die()
	{
		// With baseHP 100, the player must have dealt 20 or more for salvage and loot to happen.
		if (dmgByPlayer >= baseHP * 0.2f) {
			// A wreck in space (a Collectible with HP) is salvaged.
			if (GetComponent<Collectible>()) LootSystem.instance.Salvage(this);
			DropLoot();
		}
		if (GetComponent<DriftingObjectControl>()) {
			GetComponent<DriftingObjectControl>().RemoveFromMemory();
		}
		// Objects with a ProjectileControl are handed to it to disable and hide; others release
		// their HP bar and are destroyed.
		if (projControl) {
			projControl.DisableAndHide();
		} else {
			DisableHPBar();
			Destroy(gameObject);
		}
	}

	// Mouse Fuctions
	private void OnMouseOver()
	{
		// A value of -1 means not counting: set by exit, and after a target is chosen, so the
		// hover timer fires once per entry.
		if (mouseOverTime >= 0) mouseOverTime += Time.deltaTime;
		if (mouseOverTime >= 0.25f || Input.GetMouseButtonDown(0)) {
			if ((CompareTag("NPC") || CompareTag("Asteroid") || CompareTag("Station") || CompareTag("Object"))) {
				mouseOverTime = -1;
				GameObject player = GameObject.FindGameObjectWithTag("Player");
				if (player != null) {
					// Stations are only targetable when the player's friendly fire system treats
					// them as enemies.
					if (CompareTag("Station") && !player.GetComponent<SpaceShip>().ffSys.TargetIsEnemy(ffSys)) {
						return;
					}
					if (player.GetComponent<PlayerControl>() != null && !player.GetComponent<PlayerControl>().blockControls) {
						player.GetComponent<PlayerControl>().SetTarget(transform);
					}
				}
			}
		}
	}

	private void OnMouseEnter()
	{
		mouseOverTime = 0;
	}

	private void OnMouseExit()
	{
		mouseOverTime = -1;
	}

	private void DropLoot()
	{
		if (loots != null && loots.Count > 0) {
			GameManager.instance.GetComponent<LootSystem>().DropLoot(transform.position, loots);
		}
	}

	// === Touch
	public virtual void OnCollisionEnter(Collision otherCol)
	{
		// Contacts with relative speed under 8 do nothing.
		if (otherCol.relativeVelocity.magnitude < 8) return;
		Vector3 pointPos = transform.position;
		Entity otherEntity;
		// Objects tagged Collider are resolved to the entity that owns them.
		if (otherCol.transform.CompareTag("Collider")) {
			otherEntity = otherCol.transform.GetComponent<ColliderControl>().ownerEntity;
		} else {
			otherEntity = otherCol.transform.GetComponent<Entity>();
		}
		if (otherEntity != null) {
			VerifyMeleeDamage(otherEntity, otherCol.contacts[0].point, otherCol.relativeVelocity.magnitude);
			
			// === Dmg dela para o outro
			float colDamage = GameData.data.GetCollisionDamage(otherCol.transform.CompareTag("Asteroid"));
			if (colDamage > 0) {
				if (otherEntity.ffSys.AllowHit(ffSys, false)) {
					
					float mass = otherCol.rigidbody.mass;
					// This entity takes damage scaled by the other body's mass capped at 2. With
					// colDamage 1, a normal-velocity dot of 10 and mass 3: 1 * 10 * 2 = 20;
					// impactOffense 0.5 makes 30, and an ambushing ship makes 45.
					if (mass > 2) mass = 2;
					float damage = colDamage * Vector3.Dot(otherCol.contacts[0].normal, otherCol.relativeVelocity) * mass;
					if (otherEntity.impactOffense != 0) {
						damage *= (1 + otherEntity.impactOffense);
					}
					// Quebra cloaking
					SpaceShip otherSS = otherEntity as SpaceShip;
					if (otherSS) {
						otherSS.RemoveCloak();
						// Ambush
						if (otherSS.status.Get(ShipStatusName.Ambushing)) {
							damage *= 1.5f;
						}
					}
					// Passing the other ship as dealer credits the player's ramming toward
					// dmgByPlayer.
					ApplyImpactDamage(damage, TDamage.baseNone, DamageType.Normal, otherCol.contacts[0].point, otherSS, new WeaponImpact((int)ImpactMode.SingleHit, (int)ImpactTextMode.Normal), pointPos);
				}
			}
			VerifyShipCollision(otherEntity);
		}
	}

	public virtual void VerifyShipCollision(Entity otherEntity)
	{
	}

	protected virtual void VerifyMeleeDamage(Entity target, Vector3 point, float impactForce)
	{
	}

	public virtual void PushAway(float damage, Vector3 direction)
	{
		// Works out to 0.8 * damage / mass.
		float force = (damage/(rb.mass*10))*8;
		if (force < 0) return;
		// Caps acceleration at 40 per unit mass. With mass 2 and damage 300, force is 120, and
		// 120/2 = 60 exceeds 40, so force becomes 80; under mass 1 the cap is a flat 40.
		if (force/rb.mass > 40) {
			if (rb.mass < 1) {
				force = 40;
			} else {
				force = rb.mass*40;
			}
		}
		rb.AddForce(direction/direction.magnitude*force, ForceMode.Impulse);
	}
}
