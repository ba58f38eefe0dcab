using System;
using UnityEngine;

/// <summary>
/// How an AI character fights: its role (an AIRole value), whether it picks up loot, and the
/// tactics set for its ship class by AICharacter.DefineTactics.
/// </summary>
[Serializable]
public class AIBehavior
{
    public sbyte role;
    public bool collectLoot;
    /// <summary>
    /// Distance the AI tries to fight at.
    /// </summary>
    public float engageDistance = 80f;
    /// <summary>
    /// Big ships stand off and turn their guns instead of closing in.
    /// </summary>
    public bool keepDistance;
    /// <summary>
    /// Hull fraction under which the AI tries to get away; 0 never.
    /// </summary>
    public float fleeHPFraction;
}

/// <summary>
/// A character flying an AI ship: predefined NPCs (Predefinitions.Characters), sector
/// characters, crew members (CrewMember.aiChar) and mercenaries.
/// </summary>
[Serializable]
public class AICharacter : BaseCharacter
{
    public int factionIndex;
    /// <summary>
    /// 0 normal, 1 elite, 2 champion: raises the gear level and the rewards.
    /// </summary>
    public int rank;
    /// <summary>
    /// An AIType value.
    /// </summary>
    public sbyte AIType;
    public AIBehavior behavior = new AIBehavior();
    public SpaceShipData shipData;
    public float credits;
    /// <summary>
    /// Multiplies the ship's top speed while travelling.
    /// </summary>
    public float travelSpeed = 1f;
    /// <summary>
    /// Each level adds 2% damage.
    /// </summary>
    public int gunnerLevel;
    public bool alive = true;
    /// <summary>
    /// Portrait number: the sprite at Resources/Portraits/&lt;imgIndex&gt;.
    /// </summary>
    public int imgIndex;
    public string nickname;

    public override string Name()
    {
        if (!string.IsNullOrEmpty(nickname))
        {
            return nickname;
        }
        return name;
    }

    public Sprite GetImage()
    {
        return Resources.Load<Sprite>("Portraits/" + imgIndex);
    }

    /// <summary>
    /// An empty or blank text removes the nickname.
    /// </summary>
    public void SetNickname(string newNickname)
    {
        if (newNickname == null || newNickname.Trim().Length == 0)
        {
            nickname = null;
            return;
        }
        nickname = newNickname.Trim();
    }

    /// <summary>
    /// Fits the tactics to the ship: bigger classes fight from further away and from class 4 up
    /// keep their distance; bosses never flee, higher ranks flee later.
    /// </summary>
    public void DefineTactics(ShipModelData.ShipClass shipClass, SpaceShip ss)
    {
        if (behavior == null)
        {
            behavior = new AIBehavior();
        }
        int shipClassNumber = (int)shipClass;
        behavior.engageDistance = 50f + 20f * shipClassNumber;
        behavior.keepDistance = shipClassNumber >= 4;
        if (AIType == (sbyte)global::AIType.Boss)
        {
            behavior.fleeHPFraction = 0f;
        }
        else
        {
            behavior.fleeHPFraction = Mathf.Max(0f, 0.2f - 0.1f * rank);
        }
    }
}
