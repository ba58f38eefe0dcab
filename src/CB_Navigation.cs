/*
 * Adds the level's crew bonus times mod to a ship's warp distance and formats the value for
 * display.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Crew Bonus/Warp Distance")]
public class CB_Navigation : CrewBonus
{
	public override void ApplyBonus(SpaceShip ss, int level, float mod)
	{
		// Levels above the table length use its last entry.
		if (level > bonus.Length) { level = bonus.Length; }

		// Only a positive warp distance is changed, so a value of zero stays zero.
		if (ss.stats.warpDistance > 0)
		{
			ss.stats.warpDistance += bonus[level - 1] * mod;
		}
	}

	public override string GetStr(int level, float mod, string colorStr)
	{
		if (level > bonus.Length) { level = bonus.Length; }

		string tempStr = "";

		if (bonus[level - 1] > 0)
		{
			tempStr = "+";
		}

		return colorStr + Lang.Get(5, 18) + ":</color> <b>" + tempStr + (bonus[level - 1] * mod).ToString("0") + "</b>";
	}
}
