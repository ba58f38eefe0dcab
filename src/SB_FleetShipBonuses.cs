using UnityEngine;

/// <summary>
/// Ship bonus for the fleet: the ship itself gains nothing, every fleet ship escorting it gets
/// the listed bonuses.
/// </summary>
[CreateAssetMenu(menuName = "Ship Bonus/Fleet Ship Bonuses")]
public class SB_FleetShipBonuses : ShipBonus
{
    public ShipBonus[] bonuses = new ShipBonus[0];

    public override void ApplyFleetShipBonus(SpaceShip ss, int level)
    {
        for (int i = 0; i < bonuses.Length; i++) {
            if (bonuses[i] != null) {
                bonuses[i].ApplyBonus(ss, level);
            }
        }
    }

    public override string GetStr(int level, float mod, string colorStr)
    {
        string s = "";
        for (int i = 0; i < bonuses.Length; i++) {
            if (bonuses[i] != null) {
                if (s != "") s += "\n\t";
                s += bonuses[i].GetStr(level, mod, colorStr);
            }
        }
        return s;
    }
}
