using System;

/// <summary>
/// Background of a sector (TSector.bg): sectors of one quadrant share its look.
/// </summary>
[Serializable]
public class SectorBackground
{
    public Quadrant quadrant;

    public SectorBackground(Quadrant quadrant)
    {
        this.quadrant = quadrant;
    }
}
