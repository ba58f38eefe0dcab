using UnityEngine;

/// <summary>
/// Pulls or slows a target; range grows with ship class.
/// </summary>
public class AE_TractorBeam : AE_BuffBased
{
    float force;
    float maxDistance;
    
    public AE_TractorBeam(float newForce, SpaceShip ss)
    {
        force = newForce;
        // E.g. utilityRange 15 gives 15 * 2 + 20 = 50.
        this.maxDistance = GameDefinitions.shipClassDef[ss.shipClass - 1].utilityRange * 2 + 20; // Beam distance starts small, but it's powered, so, gets better with bigger ships
    }

    protected override bool ValidDistance(Transform target)
    {
        // Activation needs the target 10 units inside the range, e.g. within 40 for a range of 50.
        if (Vector3.Distance(ss.transform.position, target.position) > (maxDistance - 10)) // -10 because it behaves weird when it's close max
        {
            ipc.ShowWarning(Lang.Get(6, 52), 1, true); // "Too far from ship."
            return false;
        }
        return true;
    }

    protected override bool AfterInstantiateBuffGO()
    {
        this.buffGO.GetComponent<BuffTowing>().towingForce = force * qnt;

        // Both Towering and Slow are the same, but BuffSlow has !useForce, it's just a speed reduction
        this.buffGO.GetComponent<BuffSlow>().slowForce = force * qnt;

        this.buffGO.GetComponent<BuffDistanceLimit>().maxDistance = maxDistance;
        this.AddEnergyChange(1);
        return true;
    }

    /// <summary>
    /// Plain press tows, shift slows; both come from the same buff object.
    /// </summary>
    protected override bool AfterSetup(bool shiftPressed)
    {
        if (!shiftPressed)
        {
            this.buffGO.GetComponent<BuffTowing>().active = true;
            this.buffGO.GetComponent<BuffSlow>().active = false;
        }
        else
        {
            this.buffGO.GetComponent<BuffTowing>().active = false;
            this.buffGO.GetComponent<BuffSlow>().active = true;
        }

        return true;
    }
}
