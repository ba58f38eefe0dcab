using System;
using UnityEngine;

/// <summary>
/// A pair of whole galaxy coordinates: a sector or a quadrant.
/// </summary>
[Serializable]
public class Coordenates
{
    public int x;
    public int y;

    public Coordenates(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public Vector2 AsVector2
    {
        get { return new Vector2(x, y); }
    }
}
