using System;
using System.Collections.Generic;

/// <summary>
/// What the player's character and the AI characters share: name, level and perks, plus the
/// values that the ship calculation rebuilds each time (ResetCharacterBaseValues, then ship role,
/// model, enhancement and perk bonuses add to them).
/// </summary>
[Serializable]
public class BaseCharacter
{
    public string name;
    public int level = 1;
    public List<CharPerk> perks = new List<CharPerk>();

    /// <summary>
    /// Handling bonuses in tenths: 1 adds 0.1 to the ship's acceleration and speed factors.
    /// </summary>
    public float agility;
    public float speed;
    /// <summary>
    /// Equipment ids the ship gets built in, and passive buff ids, from the bonuses.
    /// </summary>
    public List<int> builtInEquipment = new List<int>();
    public List<int> passiveBuff = new List<int>();

    public virtual string Name()
    {
        return name;
    }

    public bool HasPerk(int perkID)
    {
        if (perks == null)
        {
            return false;
        }
        for (int i = 0; i < perks.Count; i++)
        {
            if (perks[i].perkID == perkID)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Clears the values the ship calculation adds to, before it applies the bonuses again.
    /// </summary>
    public virtual void ResetCharacterBaseValues()
    {
        agility = 0f;
        speed = 0f;
        builtInEquipment = new List<int>();
        passiveBuff = new List<int>();
        if (perks == null)
        {
            perks = new List<CharPerk>();
        }
    }
}
