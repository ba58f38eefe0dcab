/// <summary>
/// How damage numbers show, stored as an int in WeaponImpact.textMode. Persistent (2) adds up
/// rapid hits in one floating number.
/// </summary>
public enum ImpactTextMode {
    Normal = 0,
    Persistent = 2
}
