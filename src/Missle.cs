/*
 * Small explosive entity with size class 1 and a half-scale HP bar. Awake picks up its
 * ProjectileControl, so Entity.Die hides it through that rather than destroying it.
 */
using UnityEngine;

public class Missle : Entity {

	public override int sizeClass {
		get { return 1; }
	}

	protected override void Awake()
	{
		base.Awake();
		projControl = GetComponent<ProjectileControl>();
	}

	public override void CallUpdateBar()
	{
		base.CallUpdateBar();
		if (HPBar != null) {
			HPBar.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
		}
	}
	
	public override void Die()
	{
		float scale = transform.localScale.x;
		Transform fx = GameManager.instance.SpawnFX(ObjectType.ExplodeSmallFX, transform.position + new Vector3(0,2,0), true);
		// Effect scale is twice the x scale; at scale 1.5 the effect is 3 and the light gets 4.5.
		fx.localScale = new Vector3(1,1,1) * scale * 2;
		if (fx.GetComponent<ExplodingLight>()) {
			fx.GetComponent<ExplodingLight>().Setup(3 + scale);
		}
		base.Die();
	}
}
