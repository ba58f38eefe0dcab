/*
 * Adds the level's bonus times mod to a ship's raw energy bonus and formats it as a percentage.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "Crew Bonus/Energy Generation")]
public class CB_PowerOptimization : CrewBonus
{
	public override void ApplyBonus(SpaceShip ss, int level, float mod)
	{
		if (level > bonus.Length) { level = bonus.Length; }

		// The bonus is stored as a fraction, so 0.05 displays as +5%.
		ss.stats.rawEnergyBonus += bonus[level - 1] * mod;
	}

	public override string GetStr(int level, float mod, string colorStr)
	{
		if (level > bonus.Length) { level = bonus.Length; }

		string tempStr = "";

		if (bonus[level - 1] > 0)
		{
			tempStr = "+";
		}

		// The percent sign is appended here, so the localized text receives a finished string such
		// as +5%.
		return colorStr + Lang.Get(5, 235, tempStr + (bonus[level - 1] * 100 * mod).ToString("0") + "%");    //Energy generation ({0})
	}
}
