/// <summary>
/// Status flags a ship can carry (read through Status.Get).
/// </summary>
public enum ShipStatusName
{
    Cloaked,
    Ambushing
}
