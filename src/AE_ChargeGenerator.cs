/*
 * Self-targeted buff that produces charges over taskTime through its BuffChargeGenerator. The
 * first activation fixes the start energy cost, and a continuous drain is added unless
 * spendConstantEnergy is cleared. Turning it off warns the player when the charge system cannot
 * add charges. AI always keeps it on.
 */
using UnityEngine;

public class AE_ChargeGenerator : AE_BuffBased
{
    protected float taskTime;
    protected ChargeType chargeType;
    protected ChargeSystem chargeSys
    {
        get
        {
            // The Spotter type has no charge system; every other type uses the ship's flux
            // charges.
            if (chargeType == ChargeType.Spotter) return null;
            else return ss.fluxChargeSys;
        }
    }

    protected override bool showBuffIcon { get { return isPlayer; } }
    protected bool spendConstantEnergy = true;

    public AE_ChargeGenerator(float newTaskTime, SpaceShip ss)
    {
        targetIsSelf = true;
		saveState = true;
        taskTime = newTaskTime;
    }

    public override void ActivateDeactivate(bool shiftPressed, Transform target)
    {
        // Computed here rather than in the constructor because the factory assigns equipment,
        // rarity and ship only after construction.
        if (this.startEnergyCost == 0)
            AddStartEnergyCost(1);

        base.ActivateDeactivate(shiftPressed, target);
        if (!active && !chargeSys.CanAddCharges())
        {
            string message = Lang.Get(6, 98, Lang.Get(5, 342)); // {Flux}. 
            if (isPlayer) InfoPanelControl.inst.ShowWarning(message, 4);
        }
    }

    protected override bool AfterInstantiateBuffGO()
    {
        this.buffGO.GetComponent<BuffChargeGenerator>().chargeType = chargeType;
        this.buffGO.GetComponent<BuffChargeGenerator>().taskTime = taskTime;
        if (isPlayer) this.buffGO.GetComponent<BuffChargeGenerator>().buffIcon = buffIconControl;
        if (spendConstantEnergy) this.AddEnergyChange(1);
        return true;
    }

    public override void AfterActivate()
    {
        base.AfterActivate();
        if (buffIconControl != null) buffIconControl.Show();
    }

    /// <summary>
    /// Skips both base overrides, so the buff icon is ended instead of removed and no cooldown is
    /// recorded.
    /// </summary>
    public override void AfterDeactivate()
    {
        if (buffIconControl != null) buffIconControl.End();
    }

    public override bool ShouldBeActivated(AIControl aiControl)
    {
        // Charge generators are good to have on all the time for combat.
        return true;
    }
}
