/*
 * Self-targeted buff that lasts coolingTime seconds through BuffTimeLimit and drains energy while
 * running. Each ship update made while it is active doubles the ship's weaponCooling. Its state is
 * not saved.
 */
using UnityEngine;

public class AE_Heatsink : AE_BuffBased
{
    float coolingTime; // Seconds
    protected override bool showBuffIcon { get { return isPlayer; } }

    public AE_Heatsink(float newCoolingTime)
    {
        this.coolingTime = newCoolingTime;
        this.targetIsSelf = true;
    }

    protected override bool AfterInstantiateBuffGO()
    {
        this.buffGO.GetComponent<BuffTimeLimit>().timeLimit = this.coolingTime;
        AddEnergyChange(1);
        return true;
    }

    public override void AfterShipUpdate()
    {
        base.AfterShipUpdate();
        Debug.Log("active? " + active.ToString() + ". ss.stats.weaponCooling: " + ss.stats.weaponCooling);
        if (active) ss.stats.weaponCooling *= 2;
    }
}
