using System;

/// <summary>
/// A jump gate in a sector (TSector.jumpGates) joined to the gate of another sector, named by its
/// galaxy coordinates; x, y is the gate's place in the sector.
/// </summary>
[Serializable]
public class JumpGate
{
    public int targetX;
    public int targetY;
    public float x;
    public float y;
}
