/*
 * Base crew bonus holding a per-level bonus table; both methods here do nothing and return empty.
 */
using UnityEngine;

[System.Serializable]
public class CrewBonus : ShipBonus
{
	public float[] bonus = new float[1];

	public override void ApplyBonus(SpaceShip ss, int level, float mod)
	{
	}

	public override string GetStr(int level, float mod, string colorStr)
	{
		return "";
	}
}
