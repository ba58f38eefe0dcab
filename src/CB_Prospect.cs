/*
 * Adds the level's bonus times mod to a ship's special metal bonus and describes it as a bold
 * percentage.
 */
using UnityEngine;

[CreateAssetMenuAttribute(menuName = "Crew Bonus/Prospect")]
public class CB_Prospect : CrewBonus
{
	public override void ApplyBonus(SpaceShip ss, int level, float mod)
	{
		if (level > bonus.Length) { level = bonus.Length; }

		ss.stats.specialMetalBonus += bonus[level - 1] * mod;
	}

	public override string GetStr(int level, float mod, string colorStr)
	{
		if (level > bonus.Length) { level = bonus.Length; }

		string tempStr = "";

		if (bonus[level - 1] > 0)
		{
			tempStr = "+";
		}

		// colorStr sits after the bold value inside the format argument, so the color starts
		// partway through the sentence and the trailing </color> closes it.
		return Lang.Get(5, 238, "<b>" + tempStr + (bonus[level - 1] * 100 * mod).ToString("0") + "%</b>" + colorStr) + "</color>";           //Chance to reduce {0} quantity in mining.
	}
}
