/*
 * Adds the level's bonus times mod directly to a ship's turn speed, with no mass scaling, and
 * formats it to one decimal.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Crew Bonus/Turn Speed")]
public class CB_TurnSpeed : CrewBonus
{
	public override void ApplyBonus(SpaceShip ss, int level, float mod)
	{
		if (level > bonus.Length) { level = bonus.Length; }

		ss.stats.turnSpeed += bonus[level - 1] * mod;
	}

	public override string GetStr(int level, float mod, string colorStr)
	{
		if (level > bonus.Length) { level = bonus.Length; }

		string tempStr = "";

		// Only a positive raw bonus gets a "+"; negative values keep their own minus sign from
		// ToString.
		if (bonus[level - 1] > 0)
		{
			tempStr = "+";
		}

		return colorStr + Lang.Get(5, 10) + ":</color> <b>" + tempStr + (bonus[level - 1] * mod).ToString("0.#") + "</b>";
	}
}
