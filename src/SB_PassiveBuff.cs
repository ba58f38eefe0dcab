using UnityEngine;

/// <summary>
/// Ship bonus that gives the pilot a passive buff (BaseCharacter.passiveBuff): the ship builds it
/// with PassiveBuff.AddPassiveBuff when it is calculated (1 debris camouflage, 2 scavenger's wit).
/// </summary>
[CreateAssetMenu(menuName = "Ship Bonus/Passive Buff")]
public class SB_PassiveBuff : ShipBonus
{
    public int passiveBuffID;
    [Tooltip("Line of the buff's name in language section 5")]
    public int nameLine;

    public override void ApplyBonus(BaseCharacter character, int level, float mod = 1f)
    {
        if (!character.passiveBuff.Contains(passiveBuffID)) {
            character.passiveBuff.Add(passiveBuffID);
        }
    }

    public override string GetStr(int level, float mod, string colorStr)
    {
        return colorStr + Lang.Get(5, nameLine) + "</color>";
    }
}
