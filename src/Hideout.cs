using System;

/// <summary>
/// A hideout in a sector (TSector.hideouts), the target of clear-out quests; cleared once beaten.
/// </summary>
[Serializable]
public class Hideout
{
    public HideoutType type;
    public float x;
    public float y;
    public int level;
    public bool cleared;
}
