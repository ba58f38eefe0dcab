/*
 * Keeps the shared station list and answers lookups on it by id. It picks quest target stations by
 * searching sectors, makes random station names and builds combat stats for stations.
 * GetRandomStation walks every sector, resolves each sector's station ids through GetStation, and
 * widens its filters on each pass until it has enough candidates. DestroyStation only sets a flag,
 * so the station stays in the list and in numberOfStations, but GetStation hides it unless
 * allowDestroyed is set. GetStationStats returns a new ShipStats and also writes armor, damage and
 * heat values straight onto the ship passed in.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Rewired;
using System.Linq;

//Stations related methods and variables
[Serializable]
public class StationSystem
{
	public static List<Station> stationList;
	/// <summary>
	/// Reads stationList directly, so stationList must be assigned before this or any lookup is
	/// used.
	/// </summary>
	public static int numberOfStations { get { return stationList.Count; } }

	// Gets the station name out of ID
	public static string GetStationName(int id)
	{
		// Stays empty when no station has the id. The loop does not stop at a match, so with
		// duplicate ids the last one wins, and the destroyed flag is ignored.
		string stationName = "";

		for (int i = 0; i < stationList.Count; i++)
		{
			if (stationList[i].id == id) { stationName = stationList[i].stationName; }
		}

		return stationName;
	}

	// Gets the entire Station out of its ID
	public static Station GetStation(int id, bool allowDestroyed)
	{
		// Returns the first station with the id, and returns a destroyed one only when
		// allowDestroyed is true.
		for (int i = 0; i < stationList.Count; i++)
		{
			if (stationList[i].id == id && (stationList[i].destroyed == false || allowDestroyed))
			{
				return stationList[i];
			}
		}
		return null;
	}

	// Gets a random station, used for quest generation
	public static Station GetRandomStation(int faction, int desiredLevel, int minDist, int maxDist,
		int minSectorSize, TSector fromSector, bool allowDestroyed, int minResults)
	{
		if (fromSector == null)
		{
			fromSector = GameData.data.sectors[0]; //Default sector in case it is not defined
		}

		List<TSector> sectorList = GameData.data.sectors;
		List<Station> resultStations = new List<Station>();
		Station station = null;
		int loopCount = 0;

		// Any value below 1, such as 0, asks for 10 candidates.
		if (minResults < 1) { minResults = 10; } //Default results;

		// Level window of plus or minus two, so desiredLevel 5 starts at 3 to 7. A desiredLevel of
		// -1 skips the level test entirely.
		int minLevel = desiredLevel - 2;
		int maxLevel = desiredLevel + 2;

		float distance;

		bool nearestOnly = false;
		Station nearestStation = null;
		float nearestDistance = 9999f;
		// A maxDist of -2 switches to nearest mode: the search range is 1 to 20, one candidate is
		// enough, and the closest station seen in any pass is returned.
		if (maxDist == -2)
		{
			nearestOnly = true;
			minDist = 1;
			maxDist = 20;
			minResults = 1;
		}

		do
		{
			resultStations = new List<Station>();
			for (int i = 0; i < sectorList.Count; i++)
			{
				if (sectorList[i].size >= minSectorSize)
				{
					if (desiredLevel == -1 || (sectorList[i].level >= minLevel && sectorList[i].level <= maxLevel))
					{
						distance = Vector2.Distance(fromSector.posV2, sectorList[i].posV2);
						// Distance is measured between sector positions, and the starting sector
						// is always excluded.
						if (minDist <= distance && distance <= maxDist && sectorList[i] != fromSector)
						{
							for (int s = 0; s < sectorList[i].stationIDs.Count; s++)
							{
								station = GetStation(sectorList[i].stationIDs[s], allowDestroyed);
								if (station != null)
								{
									if (station.factionIndex == faction || faction == -1)
									{
										resultStations.Add(station);
										// Keeps the station with the smallest distance seen.
										if (nearestOnly && distance < nearestDistance)
										{
											nearestStation = station;
											nearestDistance = distance;
										}
									}
								}
							}
						}
					}
				}
			}

			// Each pass widens the search: a 5 to 10 range becomes 4 to 12, and a 3 to 7 level
			// window becomes 2 to 8.
			loopCount++;
			minDist--;
			maxDist += 2;
			minLevel--;
			maxLevel++;

			// After ten passes, each pass asks for one fewer result (never below 1) and accepts
			// smaller sectors. After forty passes, a positive faction is switched to 0. The loop
			// ends after sixty passes at most.
			if (loopCount > 10)
			{
				minResults--;
				if (minResults < 1) { minResults = 1; }

				if (loopCount > 40 && faction > 0)
				{
					faction = 0; //Enemy quest
				}

				minSectorSize--;
			}
		} while (resultStations.Count < minResults && loopCount < 60);

		if (nearestOnly && nearestStation != null)
		{
			return nearestStation;
		}

		// When nothing matched, the first listed station is returned without checking its faction
		// or destroyed flag.
		if (resultStations.Count == 0)
		{
			Debug.Log("ERROR: Couldn't find Station.");
			return stationList[0];
		}

		// The integer Random.Range excludes its upper bound, so every index in the list is a valid
		// pick.
		return resultStations[UnityEngine.Random.Range(0, resultStations.Count)];
	}

	// Destroys a Station
	public static bool DestroyStation(int id)
	{
		// Flags only the first station with the id and returns false when no station has it.
		for (int i = 0; i < stationList.Count; i++)
		{
			if (stationList[i].id == id)
			{
				stationList[i].destroyed = true;
				return true;
			}
		}
		return false;
	}

	// Generates random civilian station name
	public static string GenerateCivilianStationName()
	{
		string returnName = "";

		// The integer Random.Range(1, 11) yields 1 to 10, so every case can be picked.
		switch (UnityEngine.Random.Range(1, 11))
		{
			case 1: returnName = "Alpha"; break;
			case 2: returnName = "Beta"; break;
			case 3: returnName = "Gamma"; break;
			case 4: returnName = "Omega"; break;
			case 5: returnName = "Arturious"; break;
			case 6: returnName = "Mongrel"; break;
			case 7: returnName = "Babylon"; break;
			case 8: returnName = "Solaris"; break;
			case 9: returnName = "Oberon"; break;
			case 10: returnName = "Pearl"; break;
		}

		// A one-in-three chance adds a number from 2 to 10. Otherwise a second one-in-three roll
		// adds a descriptor, giving results such as "Gamma 7 Outpost" or "Pearl Trade Station".
		if (UnityEngine.Random.Range(0, 3) == 0)
		{
			returnName += " " + UnityEngine.Random.Range(2, 11);
		}
		else if (UnityEngine.Random.Range(0, 3) == 0)
		{
			switch (UnityEngine.Random.Range(1, 11))
			{
				case 1: returnName += " Star"; break;
				case 2: returnName += " Battle"; break;
				case 3: returnName += " Social"; break;
				case 4: returnName += " Power"; break;
				case 5: returnName += " Mining"; break;
				case 6: returnName += " Trade"; break;
				case 7: returnName += " Overseer"; break;
				case 8: returnName += " Science"; break;
				case 9: returnName += " Diplomat"; break;
				case 10: returnName += " Eco"; break;
			}
		}

		if (UnityEngine.Random.Range(0, 2) == 0)
		{
			returnName += " Station";
		}
		else
		{
			returnName += " Outpost";
		}

		return returnName;
	}

	public static ShipStats GetStationStats(Station station, SpaceShip ss)
	{
		// A null station is treated as level 1 with size level 1.
		int lvl = 1;
		int sizeLvl = 1;

		if (station != null)
		{
			lvl = station.level;
			sizeLvl = station.modelIndex + 1;
		}

		ShipStats s = new ShipStats(ss); //Each station has its own stats

		// Scales with both level and model size. For example, level 3 with modelIndex 1 gives
		// sizeLvl 2 and baseHP 2500 + 3*200*2 = 3700.
		s.baseHP = 2500 + (lvl * 200 * sizeLvl);
		s.baseEnergy = 500 + (lvl * 100 * sizeLvl);
		s.currEnergy = s.baseEnergy;
		s.energyGenerated = 100 + lvl * 10 * sizeLvl;
		s.energyExpend = 50 + lvl * 2 * sizeLvl;

		s.baseShield = 300 + lvl * 60 * sizeLvl;
		s.currShield = s.baseShield;
		s.shieldRecharge = 10 + lvl * 2 * sizeLvl;
		s.shieldAbsorb = 5 + lvl * sizeLvl;
		s.modelData = new ShipModelData();
		s.modelData.sizeScale = 6 + sizeLvl;

		s.weaponCooling = 50 + sizeLvl * 40;

		s.hpRegen = 0.02f + (0.015f * GameData.data.difficulty);

		// Armor is overwritten here, but dmgBonus is added to, so it builds on the ship's current
		// value.
		ss.armor = 100 + (5 * lvl);
		ss.dmgBonus += 0.2f;

		if (station is Workshop)
		{
			s.baseHP *= 2;
			ss.armor += 400;
			s.hpRegen *= 3;
			s.shieldRecharge *= 3;
		}

		for (int i = 0; i < ss.slotHeatCap.Length; i++)
		{
			ss.slotHeatCap[i] = 200;
		}

		// Only difficulty -1 and 1 get adjustments here. Difficulty also feeds hpRegen above: -1
		// gives 0.005 and 1 gives 0.035.
		if (GameData.data.difficulty == -1)
		{
			s.baseHP *= 0.8f;
			ss.armor -= 100;
			ss.dmgBonus -= 0.2f;
		}
		if (GameData.data.difficulty == 1)
		{
			s.baseHP *= 1.5f;
			s.baseShield *= 1.5f;
			// Resets the current shield so it matches the scaled maximum.
			s.currShield = s.baseShield;
			ss.armor += 100;
			ss.armorMod += 0.3f;
			ss.dmgBonus += 0.5f;
		}

		return s;
	}

	public static void GenerateWeaponMods(WeaponStatsModifier mods)
	{
		mods.rangeBonus = 50;
		mods.rangeBonusPerc = 0.1f;
	}
}

[Serializable]
public class StationContact
{
	[Tooltip("0 == station, 1 == Jumpgates, 2 == Asteroid Field, 3 == Debris Field, 4 == marauder hideout")]
	public int type = 0;
	public int index = 0;
	public float price = 0f;
	public int requiredRep = 0;
}

[Serializable]
public class StationQuest
{
	public Quest quest = null;
	public int requiredRep = 0;
	public List<Quest> chainQuests = new List<Quest>();
}

[Serializable]
public class StationGOArray
{
	public GameObject[] model;
	public GameObject relay;
}
