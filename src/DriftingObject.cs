using System;

/// <summary>
/// An object left floating in a sector (loot, wreck, crystal), remembered in TSector.driftingObjects
/// so it is there again when the player comes back. hidden objects need a scan to be seen; once the
/// player detects one it stays visible.
/// </summary>
[Serializable]
public class DriftingObject
{
    public int itemType;
    public int itemID;
    public int rarity;
    public int qnt;
    public float posX;
    public float posZ;
    public bool hidden;
}
