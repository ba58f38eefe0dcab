using System;
using System.Collections.Generic;

/// <summary>
/// An asteroid field of a sector (TSector.asteroidFields): place, radius, number of asteroids, the
/// geology needed to mine it, and the crystals already taken (GameManager.CollectCrystal).
/// </summary>
[Serializable]
public class AsteroidField
{
    public float x;
    public float y;
    public float radius;
    public int asteroidCount;
    public int requiredGeology;
    public List<int> collectedCrystals = new List<int>();

    /// <summary>
    /// Remembers a crystal as taken, so it is not spawned again.
    /// </summary>
    public void CollectCrystal(int crystalID)
    {
        if (collectedCrystals == null) collectedCrystals = new List<int>();
        if (!collectedCrystals.Contains(crystalID)) collectedCrystals.Add(crystalID);
    }
}
