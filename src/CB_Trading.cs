/*
 * Adds the level's bonus times mod to a ship's trade modifier and shows it as a percentage.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Crew Bonus/Trading")]
public class CB_Trading : CrewBonus
{
	public override void ApplyBonus(SpaceShip ss, int level, float mod)
	{
		if (level > bonus.Length) { level = bonus.Length; }

		ss.stats.tradeMod += bonus[level - 1] * mod;
	}

	public override string GetStr(int level, float mod, string colorStr)
	{
		if (level > bonus.Length) { level = bonus.Length; }

		float val = bonus[level - 1] * mod;

		// A fraction of 0.05 shows as +5 and -0.025 shows as -2.5; negatives keep their own minus
		// sign.
		return colorStr + Lang.Get(5, 233, (val > 0 ? "+" : "") + (val * 100).ToString("0.#"));     //Market price changed ({0}%)
	}
}
