/// <summary>
/// Name modes for GetNameModified when the name is shown by rarity: Power is the bold header form
/// (mode 1).
/// </summary>
public static class RarityModType
{
    public const int Power = 1;
}
