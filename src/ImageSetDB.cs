using System.Collections.Generic;

/// <summary>
/// Hands out the background images of the predefined image sets so that sectors do not repeat an
/// image until the whole set has been used. ClearDB forgets what was handed out (new galaxy).
/// </summary>
public static class ImageSetDB
{
    private static readonly Dictionary<int, List<int>> used = new Dictionary<int, List<int>>();
    private static readonly object dbLock = new object();

    public static void ClearDB()
    {
        lock (dbLock)
        {
            used.Clear();
        }
    }

    /// <summary>
    /// Index of an image of the set not handed out yet (all again once the set is used up); -1
    /// for a set without images.
    /// </summary>
    public static int GetImageIndex(int setIndex, System.Random rand)
    {
        ImageSet set = GameManager.predefinitions.bgImageSets[setIndex];
        if (set.images == null || set.images.Length == 0)
        {
            return -1;
        }
        lock (dbLock)
        {
            List<int> taken;
            if (!used.TryGetValue(setIndex, out taken) || taken.Count >= set.images.Length)
            {
                taken = new List<int>();
                used[setIndex] = taken;
            }
            List<int> free = new List<int>();
            for (int i = 0; i < set.images.Length; i++)
            {
                if (!taken.Contains(i))
                {
                    free.Add(i);
                }
            }
            int index = free[rand.Next(0, free.Count)];
            taken.Add(index);
            return index;
        }
    }
}
