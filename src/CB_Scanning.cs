/*
 * Adds the level's bonus times mod, rounded to an integer, to a ship's scanner power, and formats
 * the value.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Crew Bonus/Scanning")]
public class CB_Scanning : CrewBonus
{
	public override void ApplyBonus(SpaceShip ss, int level, float mod)
	{
		if (level > bonus.Length) { level = bonus.Length; }

		// RoundToInt rounds halves to the even number, so 2.5 becomes 2.
		ss.stats.scannerPower += Mathf.RoundToInt(bonus[level - 1] * mod);
	}

	public override string GetStr(int level, float mod, string colorStr)
	{
		if (level > bonus.Length) { level = bonus.Length; }

		string tempStr = "";

		if (bonus[level - 1] > 0)
		{
			tempStr = "+";
		}

		// Displays the same product as a whole number.
		return colorStr + Lang.Get(5, 12) + ":</color> <b>" + tempStr + (bonus[level - 1] * mod).ToString("0") + "</b>";
	}
}
