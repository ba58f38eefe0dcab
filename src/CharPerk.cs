using System;

/// <summary>
/// A perk held by a character. timeAcquired is in played time, so timed perks expire after
/// Perk.duration played seconds (PChar.VerifyTimedUpdates).
/// </summary>
[Serializable]
public class CharPerk
{
    public int perkID;
    public int level = 1;
    public float timeAcquired;

    public CharPerk(int perkID)
    {
        this.perkID = perkID;
        timeAcquired = GameData.timePlayed;
    }
}
