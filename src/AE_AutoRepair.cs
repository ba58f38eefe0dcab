/// <summary>
/// Self-targeted buff that applies an HP change and keeps its state when saved; the percent value
/// becomes a fraction (5 gives 0.05), energy drains while on, and AI uses it below base HP.
/// </summary>
public class AE_AutoRepair : AE_BuffBased
{
    float hpChange;
    protected override bool showBuffIcon { get { return isPlayer; } }

    public AE_AutoRepair(float newHPChange)
    {
        this.hpChange = newHPChange / 100;
        this.targetIsSelf = true;
		this.saveState = true;
    }

    protected override bool AfterInstantiateBuffGO()
    {
        this.buffGO.GetComponent<BuffHPChange>().hpChange = hpChange;
        this.AddEnergyChange(1);
        return true;
    }

    public override bool ShouldBeActivated(AIControl aiControl)
    {
        return ss.currHP < ss.baseHP;
    }
}
