using System;
using UnityEngine;

[Serializable]
public class Galaxy 
{
	public GalaxyShape shape;
	
	public int popCenterX;
	public int popCenterY;
	
	public int size = 15;
	
	
	public Galaxy()
	{
		// System.Random.Next upper bounds are exclusive, so popCenterX is 0..4 and popCenterY is
		// -1..3.
		popCenterX = GameData.rand.Next (0, 5);
		popCenterY = GameData.rand.Next (-1, 4);
	}
	
	
	/// <summary>
	/// Gets the population reach. With a fixed size it is a third of the galaxy size, kept between 6 and 10. Otherwise it's 10
	/// </summary>
	/// <returns>The population reach.</returns>
	public int GetPopulationReach (bool fixedSize)
	{
		// Integer division, then clamp: size 15 gives 5, raised to 6; size 40 gives 13, capped at
		// 10.
		int reach = size / 3;
		reach = Mathf.Clamp (reach, 6, 10);
		if (!fixedSize)
		{
			reach = 10;
		}
		return reach;
	}
}
