/// <summary>
/// Faction ids, the index of the faction in FactionDB (and of reputation values). Also used as a
/// ship model's manufacturer.
/// </summary>
public enum TFaction
{
    Federation,
    Rebels,
    Tecnomancers,
    Pirates,
    Venghi,
    Smugglers,
    CPM,
    UFO
}
