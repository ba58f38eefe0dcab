using System;
using UnityEngine;

/// <summary>
/// A square of Size x Size sectors; quadrant (qx, qy) covers sectors qx*Size .. qx*Size+Size-1 (and
/// the same for y), so the start sector (25,14) lies in quadrant (2,1). sectorDensity / 10 is how
/// many sectors GameDataInfo.CreateFullQuadrant places in it before its density scaling.
/// </summary>
[Serializable]
public class Quadrant
{
    public const int Size = 10;

    public int x;
    public int y;
    public int sectorDensity;

    public Quadrant(int x, int y)
    {
        this.x = x;
        this.y = y;
        // 3 to 8 sectors: few enough that free spots (no sector in the 3x3 block around) remain in
        // a 10 x 10 quadrant.
        sectorDensity = UnityEngine.Random.Range(30, 81);
    }

    /// <summary>
    /// A random sector position inside this quadrant.
    /// </summary>
    public Coordenates GenerateSectorPosition()
    {
        return new Coordenates(x * Size + UnityEngine.Random.Range(0, Size), y * Size + UnityEngine.Random.Range(0, Size));
    }

    public static Coordenates GetQuadrantCoordenates(int sectorX, int sectorY)
    {
        return new Coordenates(Mathf.FloorToInt(sectorX / (float)Size), Mathf.FloorToInt(sectorY / (float)Size));
    }
}
