/// <summary>
/// Ship class and ship role definitions from the Predefinitions asset (GameData.GetPredefinedData).
/// shipClassDef is indexed by ship class - 1, shipRoleDef by (int)ShipRole.
/// </summary>
public static class GameDefinitions
{
    public static ShipClassDefinition[] shipClassDef;
    public static ShipRoleDefinition[] shipRoleDef;
}
