/*
 * Self-targeted buff kept on across saves. While active it sets the ship's weaponStabilized flag
 * and recalculates energy, sets the flag again after each ship update, and clears it on
 * deactivation. The buff carries an energy drain.
 */
using UnityEngine;

public class AE_WeaponStabilizer : AE_BuffBased
{
    protected override bool showBuffIcon { get { return isPlayer; } }

    public AE_WeaponStabilizer()
    {
        this.targetIsSelf = true;
		this.saveState = true;
    }

    protected override bool AfterInstantiateBuffGO()
    {
        this.AddEnergyChange(1);
        return true;
    }

    void ApplyEffect(bool mode)
    {
        ss.stats.weaponStabilized = mode;
        ss.CalculateEnergyASAP();
    }

    public override void AfterActivate()
    {
        base.AfterActivate(); // Show buff icon
        ApplyEffect(true);
    }

    public override void AfterDeactivate()
    {
        base.AfterDeactivate();
        ApplyEffect(false);
    }

    public override void AfterShipUpdate()
    {
        base.AfterShipUpdate();
        if (this.active) ApplyEffect(true);
    }
}
