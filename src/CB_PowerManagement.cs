/*
 * Multiplies a ship's base energy by one plus the level's bonus times mod, and shows the change as
 * a percentage.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "Crew Bonus/Energy Storage")]
public class CB_PowerManagement : CrewBonus
{
	public override void ApplyBonus(SpaceShip ss, int level, float mod)
	{
		if (level > bonus.Length) { level = bonus.Length; }

		// The bonus is a fraction, so 0.1 with mod 1 gives 110% of base energy.
		ss.stats.baseEnergy *= 1 + (bonus[level - 1] * mod);
	}

	public override string GetStr(int level, float mod, string colorStr)
	{
		if (level > bonus.Length) { level = bonus.Length; }

		string tempStr = "";

		if (bonus[level - 1] > 0)
		{
			tempStr = "+";
		}

		// The value is multiplied by 100, so 0.1 displays as +10; the plus sign follows the raw
		// bonus, not mod.
		return colorStr + Lang.Get(5, 234, tempStr + (bonus[level - 1] * 100 * mod).ToString("0"));     //Battery capacity  ({0}%)
	}
}
