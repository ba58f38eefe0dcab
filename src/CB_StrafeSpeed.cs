/*
 * Raises a ship's strafe speed by the level's bonus times mod scaled by class base mass, and
 * formats the unscaled value.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Crew Bonus/Strafe Speed")]
public class CB_StrafeSpeed : CrewBonus
{
	public override void ApplyBonus(SpaceShip ss, int level, float mod)
	{
		if (level > bonus.Length) { level = bonus.Length; }

		// Bonus 2, mod 1 and base mass 300 give +6; class definitions are indexed starting from
		// Puncher.
		ss.stats.strafeSpeed += bonus[level - 1] * mod * (GameDefinitions.shipClassDef[ss.shipClass - ShipClass.Puncher].baseMass / 100f);
	}

	public override string GetStr(int level, float mod, string colorStr)
	{
		if (level > bonus.Length) { level = bonus.Length; }

		string tempStr = "";
		string strUnits = Lang.Get(5, 147);

		if (bonus[level - 1] > 0)
		{
			tempStr = "+";
		}

		// Shows at most one decimal, so 1.24 shows as 1.2 and 2.0 shows as 2.
		return colorStr + Lang.Get(5, 11) + ":</color> <b>" + tempStr + (bonus[level - 1] * mod).ToString("0.#") + "</b> " + strUnits;
	}
}
