/*
 * Raises a ship's acceleration by the crew bonus for the given level times mod, and formats that
 * value for display.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Crew Bonus/Acceleration")]
[System.Serializable]
public class CB_Acceleration : CrewBonus
{
	public override void ApplyBonus(SpaceShip ss, int level, float mod)
	{
		if (level > bonus.Length) { level = bonus.Length; }

		// The bonus is also scaled by the class base mass over 100, so bonus 5, mod 2 and base
		// mass 150 give +15.
		ss.stats.acceleration += bonus[level - 1] * mod * (GameDefinitions.shipClassDef[ss.shipClass - ShipClass.Puncher].baseMass / 100f);
	}

	public override string GetStr(int level, float mod, string colorStr)
	{
		if (level > bonus.Length) { level = bonus.Length; }

		string tempStr = "";

		// The text leaves out the mass scaling.
		if (bonus[level - 1] * mod > 0)
		{
			tempStr = "+";
		}

		return colorStr + Lang.Get(5, 8) + ":</color> <b>" + tempStr + (bonus[level - 1] * mod).ToString("0") + "</b> " + Lang.Get(5, 147);
	}
}
