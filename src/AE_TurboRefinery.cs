/// <summary>
/// Refinery variant that sets turbo, which AE_Refinery hands to its buff.
/// </summary>
public class AE_TurboRefinery : AE_Refinery
{
    public AE_TurboRefinery(int newRate, int newSkill) : base(newRate, newSkill)
    {
        this.turbo = true;
    }
}
