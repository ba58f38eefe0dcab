using UnityEngine;

/// <summary>
/// Energy barrier: on activation raises a damage barrier of barrierPoints (more on bigger ships)
/// in front of shields and hull for duration seconds, then recharges for cooldown seconds.
/// The buff object's BuffTimeLimit ends it; the barrier falls when it ends.
/// </summary>
public class AE_EnergyBarrier : AE_BuffBased
{
    float barrierPoints;
    float duration;

    protected override bool showBuffIcon { get { return isPlayer; } }

    public AE_EnergyBarrier(float newBarrierPoints, float newDuration, float newCooldown, SpaceShip ss)
    {
        this.targetIsSelf = true;
        // Bigger ships hold a stronger barrier, e.g. class 3 gives 1.6 times the points.
        this.barrierPoints = newBarrierPoints * (0.7f + ss.shipClass * 0.3f);
        this.duration = newDuration;
        this.cooldownTime = newCooldown;
        this.timeDeactivated = -newCooldown; // ready from the start of play
    }

    public override void ActivateDeactivate(bool shiftPressed, Transform target)
    {
        // The start cost is set on first use, since stats are not readable in the constructor.
        if (startEnergyCost == 0)
            AddStartEnergyCost(1);

        base.ActivateDeactivate(shiftPressed, target);
    }

    protected override bool AfterInstantiateBuffGO()
    {
        BuffTimeLimit timeLimit = this.buffGO.GetComponent<BuffTimeLimit>();
        if (timeLimit != null) timeLimit.timeLimit = duration;
        return true;
    }

    public override void AfterActivate()
    {
        base.AfterActivate();
        ss.damageBarrier.Set(barrierPoints);
    }

    public override void AfterDeactivate()
    {
        base.AfterDeactivate();
        ss.damageBarrier.Set(0);
    }

    /// <summary>
    /// AI raises it in a fight once the hull is hurt.
    /// </summary>
    public override bool ShouldBeActivated(AIControl aiControl)
    {
        return aiControl.target != null && ss.currHP < ss.baseHP * 0.8f;
    }
}
