/*
 * Multiplies a ship's max speed by one plus the level's bonus times mod, and shows the change as a
 * percentage.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "Crew Bonus/Velocity")]
public class CB_Velocity : CrewBonus
{
	public override void ApplyBonus(SpaceShip ss, int level, float mod)
	{
		if (level > bonus.Length) { level = bonus.Length; }

		// With bonus 0.1 and mod 1, a max speed of 100 becomes 110.
		ss.stats.maxSpeed *= 1+ (bonus[level - 1] * mod);
	}

	public override string GetStr(int level, float mod, string colorStr)
	{
		if (level > bonus.Length) { level = bonus.Length; }

		string tempStr = "";

		if (bonus[level - 1] > 0)
		{
			tempStr = "+";
		}

		return colorStr + Lang.Get(5, 9) + ":</color> <b>" + tempStr + (bonus[level - 1] * 100 * mod).ToString("0") + "%</b>";
	}
}
