using System;

/// <summary>
/// A field of wrecks in a sector (TSector.debrisFields). A special field holds something unique and
/// is never sold as a station contact.
/// </summary>
[Serializable]
public class DebrisField
{
    public float x;
    public float y;
    public float radius;
    public bool special;
}
