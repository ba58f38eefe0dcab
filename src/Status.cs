using System.Collections.Generic;

/// <summary>
/// Status flags of one ship (cloaked, ambushing, ...). Each flag counts its sources, so two effects
/// that set the same flag both have to end before it clears.
/// </summary>
public class Status
{
    public SpaceShip owner;
    private readonly Dictionary<ShipStatusName, int> counts = new Dictionary<ShipStatusName, int>();

    public Status(SpaceShip owner)
    {
        this.owner = owner;
    }

    public bool Get(ShipStatusName name)
    {
        int n;
        return counts.TryGetValue(name, out n) && n > 0;
    }

    /// <summary>
    /// on adds one source of the flag, off takes one away (never below none).
    /// </summary>
    public void Set(ShipStatusName name, bool on)
    {
        int n;
        counts.TryGetValue(name, out n);
        n += on ? 1 : -1;
        if (n < 0) n = 0;
        counts[name] = n;
    }
}
