/*
 * Self-targeted buff that tows loot, kept on across saves. Range, object count and towing speed go
 * to the buff when it is created, along with an energy drain. The icon shows the count above one,
 * and AI uses it when its behavior collects loot.
 */
using System;
using UnityEngine;

public class AE_CollectorBeam : AE_BuffBased
{
    float maxDistance;
    int maxObjects;
    float towingSpeed;

    protected override bool showBuffIcon { get { return isPlayer; } }

    public AE_CollectorBeam(float newDistance, float newTowingSpeed, int qnt, SpaceShip ss)
    {
        this.targetIsSelf = true;
        this.saveState = true;
        // Example: 20 on a class 3 ship gives 29.
        this.maxDistance = newDistance + ss.shipClass * 3f; // Better in bigger ships
        this.maxObjects = qnt;
        this.towingSpeed = newTowingSpeed;
    }

    protected override bool AfterInstantiateBuffGO()
    {
        BuffCollectorBeam b = this.buffGO.GetComponent<BuffCollectorBeam>();
        b.maxObjects = maxObjects;
        // A 0.25 range stat turns 29 into 36.25.
        b.maxDistance = maxDistance * (1 + ss.stats.GetVarStatValue(VariableStatType.CollectorRange));
        b.towingSpeed = towingSpeed * (1 + ss.stats.GetVarStatValue(VariableStatType.CollectorSpeed));        
        this.AddEnergyChange(1);
        return true;
    }

    public override void AfterActivate()
    {
        this.ShowBuffIconGO(this.qnt > 1 ? this.qnt.ToString("0") : string.Empty, 0);
    }

    public override bool ShouldBeActivated(AIControl aiControl)
    {
        return aiControl.Char.behavior.collectLoot;
    }
}
