/// <summary>
/// Ship manufacturers are factions (ShipModelData.manufacturer is a TFaction); General is the
/// faction-free builder, faction index 0.
/// </summary>
public static class ManufacturerType
{
    public const TFaction General = (TFaction)0;
}
