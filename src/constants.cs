/// <summary>
/// Shared constant values.
/// </summary>
public static class constants
{
    // Item name mode for GetItemNameModified: 1 writes the name in bold.
    public const int Item_Name_Bold = 1;
}
