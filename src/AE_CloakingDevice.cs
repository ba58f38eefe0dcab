/*
 * Self-targeted buff with a cooldown saved under ID 30. Activation pays a start cost scaled by the
 * ship's cloak cost modifier. While cloaked, turrets are hidden, weapons hold fire and the energy
 * generation modifier is reduced; deactivation undoes this and starts the cooldown.
 */
using UnityEngine;

public class AE_CloakingDevice : AE_BuffBased
{
    protected override bool showBuffIcon { get { return isPlayer; } }
    public float energyGenMultiplier;

    public AE_CloakingDevice(float newCooldown, float newEnergyGenMultiplier, SpaceShip ss)
    {
        this.targetIsSelf = true;
        this.saveCooldownID = 30;
        // Example: a 60 s base stays 60 for class 1 and becomes 60 × 2.2 = 132 for class 3.
        this.cooldownTime = newCooldown * (0.4f + ss.shipClass * 0.6f); // Bigger ships have to wait more time to use it.
        if (ss.shipData.GetShipModelData().manufacturer == TFaction.Rebels) newEnergyGenMultiplier *= 2;

        // A value of 20 gives 0.8; Rebel-built ships double it to 40, giving 0.6.
        this.energyGenMultiplier = 1 - newEnergyGenMultiplier / 100;
    }

    public override void ActivateDeactivate(bool shiftPressed, Transform target)
    {
        if (startEnergyCost == 0)
            AddStartEnergyCost(1+ss.stats.cloakEnergyCostMod);

        base.ActivateDeactivate(shiftPressed, target);
    }

    /// <summary>
    /// Passing false hides turret models and subtracts the multiplier; true shows them and adds it
    /// back.
    /// </summary>
    void ApplyEffect(bool mode)
    {
        ss.ShowHideTurretModels(mode);
        if (mode) ss.stats.energyGenerateBaseModifier += this.energyGenMultiplier;
        else ss.stats.energyGenerateBaseModifier -= this.energyGenMultiplier;
        ss.CalculateEnergyASAP();
    }

    public override void AfterActivate()
    {
        base.AfterActivate(); // Show buff icon

        ApplyEffect(false);

        if (ss.weapons != null)
        {
            for (int i = 0; i < ss.weapons.Count; i++)
            {
                ss.weapons[i].HoldFire();
            }
        }
    }

    public override void AfterDeactivate()
    {
        base.AfterDeactivate();
        ApplyEffect(true);        
    }

    public override void AfterShipUpdate()
    {
        base.AfterShipUpdate();
        if (this.active) ApplyEffect(false);
    }
}
