/// <summary>
/// Named ship model classes for code outside ShipModelData. Puncher is the first class, so
/// shipClass - Puncher indexes the class tables; Stellard compares against a model's class.
/// </summary>
public static class ShipClass
{
    public const int Puncher = (int)ShipModelData.ShipClass.Puncher;
    public const ShipModelData.ShipClass Stellard = ShipModelData.ShipClass.Stellard;
}
