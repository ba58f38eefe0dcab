using System.Collections.Generic;

/// <summary>
/// Keeps the asteroids of the scene that need a geology level to be mined, and opens or closes them
/// when the player's geology changes (PChar.GeologyUp).
/// </summary>
public static class Mining
{
    private static readonly List<Asteroid> asteroids = new List<Asteroid>();

    public static void Register(Asteroid asteroid, int geology)
    {
        if (!asteroids.Contains(asteroid)) asteroids.Add(asteroid);
        asteroid.VerifyRequisite(geology);
    }

    public static void Unregister(Asteroid asteroid)
    {
        asteroids.Remove(asteroid);
    }

    public static void VerifyItemWithRequisite(int geology)
    {
        for (int i = asteroids.Count - 1; i >= 0; i--)
        {
            if (asteroids[i] == null)
            {
                asteroids.RemoveAt(i);
                continue;
            }
            asteroids[i].VerifyRequisite(geology);
        }
    }
}
