/*
 * Adds the level's bonus times mod, rounded to an integer, to a ship's sensor power, and formats
 * the value.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "Crew Bonus/Sensors")]
public class CB_Sensors : CrewBonus
{
	public override void ApplyBonus(SpaceShip ss, int level, float mod)
	{
		if (level > bonus.Length) { level = bonus.Length; }

		ss.stats.sensorPower += Mathf.RoundToInt(bonus[level - 1] * mod);
	}

	public override string GetStr(int level, float mod, string colorStr)
	{
		if (level > bonus.Length) { level = bonus.Length; }

		// The value is computed once, so the sign check and the text both use the modded value.
		float val = bonus[level - 1] * mod;

		return colorStr + Lang.Get(5, 256) + ":</color> <b>" + (val > 0 ? "+" : "") + val.ToString("0") + "</b>";
	}
}
