using System;

/// <summary>
/// One counted deed of the player, e.g. "ClearedAsteroidField".
/// </summary>
[Serializable]
public class TDeed
{
    public string name;
    public int count;

    public TDeed(string name, int count)
    {
        this.name = name;
        this.count = count;
    }
}
