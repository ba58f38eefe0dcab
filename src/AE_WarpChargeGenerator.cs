/*
 * Charge generator with no constant energy drain. It flags its buff to expend warp charge at a
 * scaled rate, and it refuses to turn on when no warp distance is left.
 */
using UnityEngine;

public class AE_WarpChargeGenerator : AE_ChargeGenerator
{
    public float warpChargeExpendedMod;

    public AE_WarpChargeGenerator(float effectValue, SpaceShip ss) : base(effectValue, ss)
    {
        spendConstantEnergy = false;
        // Example: effect 2 gives taskTime 8 and a mod of 1.1 - 0.3 = 0.8.
        taskTime = 10 - effectValue;
        warpChargeExpendedMod = 1.1f - effectValue * 0.15f;
		this.saveState = true;
    }

	public override void ActivateDeactivate(bool shiftPressed, Transform target)
	{
		if (!this.active && this.ss.stats.warpDistance <= 0)
		{
            if (ss.CompareTag("Player")) InfoPanelControl.inst.ShowWarning(Lang.Get(0, 121), 1); // "No more warp distance available."
            return;
		}
		base.ActivateDeactivate(shiftPressed, target);
	}

    protected override bool AfterInstantiateBuffGO()
    {
        base.AfterInstantiateBuffGO();
        this.buffGO.GetComponent<BuffChargeGenerator>().expendWarpCharge = true;
        this.buffGO.GetComponent<BuffChargeGenerator>().warpChargeExpendedMod = warpChargeExpendedMod;
        return true;
    }
}
