/*
 * Adds the level's bonus times mod, rounded to an integer, to a ship's tech level bonus, and
 * formats it.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Crew Bonus/Tech Level")]
public class CB_Tecnology : CrewBonus
{
	public override void ApplyBonus(SpaceShip ss, int level, float mod)
	{
		if (level > bonus.Length) { level = bonus.Length; }

		// For example, bonus 1 with mod 1.6 gives 1.6, which is rounded to +2.
		ss.stats.techLevelBonus += Mathf.RoundToInt(bonus[level - 1] * mod);
	}

	public override string GetStr(int level, float mod, string colorStr)
	{
		if (level > bonus.Length) { level = bonus.Length; }

		string tempStr = "";

		if (bonus[level - 1] > 0)
		{
			tempStr = "+";
		}

		return colorStr + Lang.Get(5, 249, tempStr + (bonus[level - 1] * mod).ToString("0"));      //Loot tech level +{0}
	}
}
