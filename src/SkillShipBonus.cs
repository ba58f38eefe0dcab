/*
 * A serialized crew skill bonus: an ID, a tier level and a random modifier are saved, while the
 * seat, prodigy flags and resolved ShipBonus exist only at runtime. Validate fetches the bonus
 * lazily and rerolls a missing modifier. GetString builds a formatted line, raising tier and
 * modifier for prodigy seats.
 */
using System;
using UnityEngine;

[Serializable]
public class SkillShipBonus
{
    public int bonusID;
    public int level;
    public float modifier; // Some skill bonuses will have a secret modifier, completely random. It ensures S1 won't always be better than S2.

    [NonSerialized]
    public CrewPosition currSeat;
    [NonSerialized]
    public bool receivesProdigy;
    [NonSerialized]
    public bool receivesProdigyOn3rdSeat;
    [NonSerialized]
    private ShipBonus shipBonusObj;

    public SkillShipBonus(int newID, int newLevel)
    {
        bonusID = newID;
        level = newLevel;
        // NextDouble × 0.5 rounded to two places: 0.734 gives 0.37, so the modifier is 1.07.
        float rand = (float)Math.Round(CrewDB.Rand.NextDouble()*0.5, 2);
        modifier = 0.7f + rand; // Range: 0.7-1.2.
    }

    public ShipBonus GetShipBonus()
    {
        Validate();
        return shipBonusObj;
    }

    private void Validate()
    {
        if (shipBonusObj == null)
        {
            shipBonusObj = ShipBonusDB.Get(bonusID);
        }
        // Only exactly zero counts as missing; any real roll is at least 0.7, so it is never
        // replaced.
        if (modifier == 0)
        {
			float rand = (float)Math.Round(CrewDB.Rand.NextDouble() * 0.5, 2);
			modifier = 0.7f + rand; // Save restore
        }
    }

    public string GetString(string color, SpaceShip ss, bool secondInCommand, bool thirdInCommand)
    {
        Validate();

        // Unknown bonus IDs yield an empty string.
        if (shipBonusObj == null) return "";
            

        int prodigyLevelChange = 0;
        float prodigyModifier = this.modifier;
        string tierLevelStr = "T" + level;

        // With Prodigy on a player ship, the second seat, and the third when the crew allows it,
        // shows level 2 as a highlighted T3 and uses a fixed 1.5 instead of the random modifier.
        if (ss != null && ss.crew.isPlayer && PChar.Char.SK[(int)Skill.SkillID.Prodigy] == 1)
        {
            if (secondInCommand || (thirdInCommand && ss.crew.prodigyAffects3rdSeat))
            {
                prodigyLevelChange = 1;
                prodigyModifier = 1.5f;
                tierLevelStr = ColorSys.infoPos + "T" + (level + prodigyLevelChange) + "</color>";
            }
        }

        string extraStr = "";

        // Static flags show the header once, until other code clears them; the header replaces
        // extraStr rather than adding to it.
        if (shipBonusObj is SB_FleetShipBonuses)
        {
            if (!ShipBonus.hideFleetShipGainText)
            {
                extraStr = "\n\t" + Lang.Get(23, 137) + ":"; // Equipped fleet ships will gain these skills
                ShipBonus.hideFleetShipGainText = true;
            }  
        }

        if (shipBonusObj is SB_DroneModifiers)
        {
            if (!ShipBonus.hideDronesGainText)
            {
                extraStr = "\n\t" + Lang.Get(0, 425) + ":"; // Drones in space will gain this
                ShipBonus.hideDronesGainText = true;
            }
        }

        extraStr += "\n\t" + color + "<b>[" + tierLevelStr + "] </b></color>" + shipBonusObj.GetStr(level + prodigyLevelChange, prodigyModifier, color, true);

        return extraStr;
    }
}
