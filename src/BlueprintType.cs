/// <summary>
/// Blueprint item types, with the same numbers as the cargo item types (Blueprint.itemType).
/// </summary>
public enum BlueprintType
{
    Weapon = 1,
    Equipment = 2,
    Item = 3,
    Ship = 4
}
