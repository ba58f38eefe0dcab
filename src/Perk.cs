using System;
using UnityEngine;

/// <summary>
/// Reputation bounds a perk puts on one faction, as relation ranks (-3 to 3).
/// </summary>
[Serializable]
public class PerkRepLimit
{
    public int faction;
    public int minRank = -3;
    public int maxRank = 3;
}

/// <summary>
/// A character perk, an asset under Resources/Perks. Its ship effects are ship bonuses applied at
/// the same points of the ship calculation as the model's own bonuses; the xp fields add to the
/// player's XP modifiers. Texts come from language section 8 (PerkDB).
/// </summary>
[CreateAssetMenu(menuName = "Perk")]
public class Perk : ScriptableObject
{
    public int id;
    public PerkType type;
    public Sprite sprite;
    /// <summary>
    /// Played seconds until the perk expires; 0 keeps it for good.
    /// </summary>
    public float duration;
    /// <summary>
    /// Applied once when the perk is taken (PChar.ApplyPerkRepChanges).
    /// </summary>
    public ReputationChange[] repChanges;
    /// <summary>
    /// Held while the perk is held (PlayerCharacter.UpdatePerkRepLimits).
    /// </summary>
    public PerkRepLimit[] repLimits;
    public ShipBonus[] bonuses;

    public float xpBonus;
    public float techLevelXpBonus;
    public float spacePilotXpBonus;
    public float fleetCommanderXpBonus;
    public float geologyXpBonus;
    public float explorerXpBonus;
    public bool marketInsight;

    /// <summary>
    /// Available in the new-game setup from the start; otherwise it must be unlocked first.
    /// </summary>
    public bool startUnlocked;
    /// <summary>
    /// Reaching this reputation rank (same sign, at least as far) with unlockFaction unlocks the
    /// perk; 0 means no such unlock.
    /// </summary>
    public int unlockFaction = -1;
    public int unlockRank;

    public string Name()
    {
        return PerkDB.GetName(id);
    }

    public string Description()
    {
        return PerkDB.GetDescription(id);
    }

    public string Type()
    {
        return PerkDB.GetTypeName(type);
    }

    /// <summary>
    /// Before the equipment: like the model's pre bonuses.
    /// </summary>
    public void ApplyPreEffects(SpaceShip ss, int level)
    {
        if (bonuses == null)
        {
            return;
        }
        for (int i = 0; i < bonuses.Length; i++)
        {
            bonuses[i].ApplyPreBonus(ss, level);
        }
    }

    /// <summary>
    /// Ship effects; mod scales them (0.6 in game mode 2).
    /// </summary>
    public void ApplyEffects(SpaceShip ss, int level, float mod)
    {
        if (bonuses == null)
        {
            return;
        }
        for (int i = 0; i < bonuses.Length; i++)
        {
            bonuses[i].ApplyBonus(ss, level, mod);
        }
    }

    /// <summary>
    /// Character effects, after ResetCharacterBaseValues: bonuses on the character and, for the
    /// player, the XP modifiers and market insight.
    /// </summary>
    public void ApplyCharEffects(BaseCharacter character, float mod)
    {
        if (bonuses != null)
        {
            for (int i = 0; i < bonuses.Length; i++)
            {
                bonuses[i].ApplyBonus(character, 1, mod);
            }
        }
        PlayerCharacter player = character as PlayerCharacter;
        if (player != null)
        {
            player.xpMod += xpBonus * mod;
            player.techLevelXpMod += techLevelXpBonus * mod;
            player.spacePilotXpMod += spacePilotXpBonus * mod;
            player.fleetCommanderXpMod += fleetCommanderXpBonus * mod;
            player.geologyXpMod += geologyXpBonus * mod;
            player.explorerXpMod += explorerXpBonus * mod;
            if (marketInsight)
            {
                player.marketInsight = 1;
            }
        }
    }

    /// <summary>
    /// Effects on the ships escorting the perk holder.
    /// </summary>
    public void ApplyFleetEffects(SpaceShip ss, int level)
    {
        if (bonuses == null)
        {
            return;
        }
        for (int i = 0; i < bonuses.Length; i++)
        {
            bonuses[i].ApplyFleetShipBonus(ss, level);
        }
    }
}
