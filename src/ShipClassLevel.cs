/// <summary>
/// Ship size classes as equipment and loot rules see them. The numbers match SpaceShip.shipClass
/// (1 = the smallest ship class, index 0 of GameDefinitions.shipClassDef). Shuttle (0) is below
/// every ship, so equipment with that minimum fits any ship; Planet is above the biggest class,
/// so loot searches can widen up to it.
/// </summary>
public enum ShipClassLevel
{
    Shuttle = 0,
    Travel = 1,
    Fighter = 2,
    Destroyer = 3,
    Kraken = 7,
    Planet = 8
}
