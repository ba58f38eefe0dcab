/// <summary>
/// Kind of charge held by a ChargeSystem: flux charges on the ship, spotter charges for spotters.
/// </summary>
public enum ChargeType {
    Flux,
    Spotter
}
