/*
 * Models one station in space: its place, faction, weapons and three stocks it refreshes over time
 * (market, quests, crew for hire). The constructor draws a per-station seed, picks rotation, model
 * and weapons from it, and registers the station in StationSystem.stationList. Most later
 * generation draws from the same per-station generator (GenRand); contact generation and a few
 * QuestDB/ItemDB helpers are the exceptions. UpdateData turns elapsed GameData.timePlayed into a
 * capped number of market, quest and crew refresh steps. SaveRandomGenerationState reduces the
 * live generator back to a seed, since only the seed field is serialized.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds all information of a single Station, Mining Station (Asteroid Field), etc...
/// The Station class itself is a Space Station.
/// To create another Station just derive from this class
/// </summary>
[System.Serializable]
public class Station
{
    /// <summary>
    /// Taken from StationSystem.numberOfStations in the constructor; quests and contacts refer to
    /// stations by this value.
    /// </summary>
    public int id = -1;
    public int factionIndex;
    public bool discovered;
    public int modelIndex;
    public int sectorIndex;
    public int nameIndex;
    public int x, y;
    public float yRotation;
    public int level;
    public sbyte militaryLevel;

    /// <summary>
    /// The two timestamps below are compared with GameData.timePlayed in UpdateData; a value of 0
    /// is treated as unset and is replaced with the current time on the first update.
    /// </summary>
    public float timeCountOnLastUpdate;
    public float timeCountOnLastMarketUpdate;
    public float timeCountOnLastRefresh;
    public string description = "-";

    public List<EquipedWeapon> weapons = new List<EquipedWeapon>();
    /// <summary>
    /// Null until GenerateMarket runs; UpdateMarket replaces the whole list rather than editing it.
    /// </summary>
    public List<MarketItem> market;
    public List<StationContact> contacts;
    /// <summary>
    /// Null until GenerateQuests runs; UpdateData skips quest refreshes and dynamic quests while it
    /// is null, and AddStationQuest appends to it, so the list must exist first.
    /// </summary>
    public List<StationQuest> quests;

    /// <summary>
    /// Holds CrewDB ids in order of creation, so index 0 is the oldest candidate, which
    /// GenerateCrewForHire removes first.
    /// </summary>
    public List<int> crewForHireIDs;

    public bool destroyed;

    public bool hasMarket = true;
    public bool hasContacts = true;
    public bool hasQuests = true;
    public bool hasCrewForHire = true;

    public CraftingBonuses craftingBonuses;
    [System.NonSerialized]
    public DockingControl dockingControl;

    /// <summary>
    /// Not serialized, so after a reload it is null and is rebuilt from genRandSeed on first use of
    /// GenRand.
    /// </summary>
    [System.NonSerialized]
    public System.Random genRand;
    /// <summary>
    /// Nonzero only while the generator is not live: it is set before first use and by
    /// SaveRandomGenerationState, and reset to 0 once GenRand builds the generator.
    /// </summary>
    public int genRandSeed;

    /// <summary>
    /// Builds the generator lazily from genRandSeed and then zeroes the seed, so a zero seed marks
    /// "generator in use" for SaveRandomGenerationState.
    /// </summary>
    public System.Random GenRand
    {
        get
        {
            if (genRand == null)
            {
                genRand = new System.Random(genRandSeed);
                genRandSeed = 0;
            }
            return genRand;
        }
    }

    /// <summary>
    /// Maps the station's 2D grid position onto the XZ plane, with y becoming world Z and height
    /// fixed at 0.
    /// </summary>
    public Vector3 posV3
    {
        get { return new Vector3(x, 0, y); }
    }

    public float DistanceToPosition(Vector3 pos)
    {
        return Vector3.Distance(pos, posV3);
    }

    /// <summary>
    /// Virtual so derived station kinds can name themselves differently; the base version looks up
    /// the faction's name table with nameIndex, which the constructor sets from the military level.
    /// </summary>
    public virtual string stationName
    {
        get { return FactionDB.GetStationName(factionIndex, nameIndex); }
    }

    public void SaveRandomGenerationState()
    {
        // A zero seed means the generator is live. A fresh seed is drawn from it and the generator
        // restarts on that seed at its next use, so a reload continues from exactly this point.
        if (genRandSeed == 0)
        {
            genRandSeed = GenRand.Next(1, 100000000);
            genRand = null;
        }
    }

    /// <summary>
    /// Order matters: the seed must be set before the first GenRand call, and the weapon model
    /// index must be chosen before GenerateWeapons, whose turret count reads it.
    /// </summary>
    public Station(int level, Coordenates coords, int newFactionIndex)
    {
        if (StationSystem.stationList == null)
        {
            StationSystem.stationList = new List<Station>();
        }

        // Rand to generate basic characteristics
        genRandSeed = GameData.data.BaseRand.Next(1, 100000000);

        // This constructor does not change StationSystem.numberOfStations itself.
        id = StationSystem.numberOfStations;
        factionIndex = newFactionIndex;
        nameIndex = 0;

        if (factionIndex == 4)
        {
            hasCrewForHire = false;
        }

        // Military factions get a level of 1 to 3 from the station level: level 25 gives 25/10 =
        // 2, so nameIndex becomes 1; level 45 gives 4, clamped to 3.
        if (factionIndex > 0 && FactionDB.GetFaction(factionIndex).military)
        {
            militaryLevel = (sbyte)(level / 10);
            if (militaryLevel < 1) militaryLevel = 1;
            if (militaryLevel > 3) militaryLevel = 3;
            nameIndex = militaryLevel - 1;
        }

        description = "";

        this.level = level;

        // Only the local parameter is capped at 50; this.level keeps the full value, while model
        // choice and weapons below use the capped one.
        if (level > 50) level = 50;

        this.x = coords.x;
        this.y = coords.y;

        // Next's upper bound is exclusive, so the rotation is a whole number from 1 to 359.
        this.yRotation = GenRand.Next(1, 360);

        // Below level 10 and outside faction 0 the model stays at its default index 0; above level
        // 20 the next line forces model 1.
        if (level >= 10 || factionIndex == 0) this.modelIndex = GenRand.Next(0, 2);

        if (level > 20) this.modelIndex = 1;

        GenerateWeapons(level);

        // Registration comes last, after every field above is set.
        StationSystem.stationList.Add(this);
    }
    
    /// <summary>
    /// Converts play time since the last update into refresh steps: one market step per 900 units
    /// and one quest/crew step per 300, each capped at 5. For example, 2000 units since the last
    /// market update gives 2 UpdateMarket calls.
    /// </summary>
    public void UpdateData()
    {
        int times;
        if (hasMarket)
        {
            // On a station's first update this stamps the current time, so the step count below is
            // 0 and nothing refreshes yet.
            if (timeCountOnLastMarketUpdate == 0)
            {
                this.timeCountOnLastMarketUpdate = GameData.timePlayed;
            }

            times = (int)((GameData.timePlayed - timeCountOnLastMarketUpdate) / 900);
            if (times > 5) times = 5;
            if (times > 0)
            {
                for (int i = 0; i < times; i++)
                {
                    UpdateMarket();
                }
                // The timestamp jumps to now, so time left over beyond the last whole step is
                // dropped, as is everything beyond the cap of 5.
                timeCountOnLastMarketUpdate = GameData.timePlayed;
                MarketSystem.SortMarket(market);
            }
        }

        if (timeCountOnLastRefresh == 0)
        {
            timeCountOnLastRefresh = GameData.timePlayed;
        }

        times = (int)((GameData.timePlayed - timeCountOnLastRefresh) / 300);

        if (times > 0)
        {
            if (times > 5) times = 5;

            if (hasQuests)
            { 
                if (quests != null)
                {
                    // Each step rolls to add with chance (11 - count)/10 and to remove with chance
                    // (count - 1)/10. With 4 quests that is 70% and 30%; with 0 quests adding is
                    // certain and removing never happens; from 11 quests on nothing is added.
                    int numberOfQuests = quests.Count;

                    int numberToAdd = 0;
                    int numberToRemove = 0;

                    for (int i = 0; i < times; i++)
                    {
                        if (GenRand.Next(1, 11) <= 11 - numberOfQuests)
                        {
                            numberToAdd++;
                        }
                        if (GenRand.Next(1, 11) <= numberOfQuests - 1)
                        {
                            numberToRemove++;
                        }
                    }
                    // Removals are capped at half the current count, rounded down, so 3 quests
                    // allow at most 1 removal.
                    if (numberToRemove > numberOfQuests / 2) numberToRemove = numberOfQuests / 2;
                    GenerateQuests(numberToAdd, numberToRemove);
                    GenerateRecursiveQuests();
                }
            }

            if (hasCrewForHire)
            {
                for (int i = 0; i < times; i++)
                {
                    GenerateCrewForHire();
                }
            }

            timeCountOnLastRefresh = GameData.timePlayed;
        }
        // Runs on every update, even when no refresh step is due, so tutorial and special quests
        // are rechecked each time.
        if (quests != null) GenerateDynamicQuests();
    }

    /// <summary>
    /// Expects market to already hold the list from GenerateMarket.
    /// </summary>
    private void UpdateMarket()
    {
        if (!hasMarket) return;
        // A fresh stock, as GenerateMarket gives it, takes the market's place: offers it shares with
        // the market keep the larger quantity, and its other offers (sold out ones among them) come
        // back, so the market keeps the size of a fresh one.
        List<MarketItem> stock = MarketSystem.GenerateMarket(Mathf.Max(5, GenRand.Next(level, level + 2)), GameData.data.weaponList, factionIndex, GenRand);
        // Matching needs the same type, id and rarity, so an item of another rarity counts as a
        // different offer.
        for (int i = 0; i < market.Count; i++)
        {
            MarketItem fresh = stock.Find(m => m.itemType == market[i].itemType && m.itemID == market[i].itemID && m.rarity == market[i].rarity);
            if (fresh != null && market[i].qnt > fresh.qnt) fresh.qnt = market[i].qnt;
        }
        market = stock;
    }

    /// <summary>
    /// generates the market for the station
    /// </summary>
    public virtual void GenerateMarket()
    {
        // Next(level, level + 2) yields level or level + 1, raised to at least 5; a level 3
        // station gets 5 entries.
        if (!hasMarket) return;

        int randomRange = GenRand.Next(level, level + 2);
        if (randomRange < 5) randomRange = 5;
        market = MarketSystem.GenerateMarket(randomRange, GameData.data.weaponList, factionIndex, GenRand);
    }


    /// <summary>
    /// Rebuilds the list of places whose location the station can sell. Type codes are 0 station
    /// (by id), 1 jump gate, 2 asteroid field, 3 debris field and 4 hideout (each by index in the
    /// sector's list). Rolls and prices use UnityEngine.Random, not GenRand, so they are not
    /// reproduced from the station seed.
    /// </summary>
    public void GenerateContacts(TSector sector)
    {
        if (!hasContacts) return;

        contacts = new List<StationContact>();

        float basePrice = 200;

        for (int i = 0; i < sector.stationIDs.Count; i++)
        {
            if (this.id != sector.stationIDs[i])
            {
                // Other stations are always offered unless they are missing or a Workshop; Range's
                // integer upper bound is exclusive, so a level 4 station costs 150–300 + 200.
                Station s = StationSystem.GetStation(sector.stationIDs[i], false);
                if (s == null || s is Workshop) continue;
                basePrice = UnityEngine.Random.Range(150, 301) + s.level * 50;
                AddStationContact(0, sector.stationIDs[i], basePrice);
            }
        }

        for (int i = 0; i < sector.jumpGates.Count; i++)
        {
            // Jump gate chance falls with its index: gate 0 always (≤10), gate 1 60% (≤6), gate 2
            // 20% (≤2), and gate 3 onward never.
            if (UnityEngine.Random.Range(1, 11) <= 10 - (i * 4))
            {
                basePrice = UnityEngine.Random.Range(80, 121) + sector.level * 10;
                AddStationContact(1, i, basePrice);
            }
        }
        for (int j = 0; j < sector.asteroidFields.Count; j++)
        {
            if (UnityEngine.Random.Range(1, 11) <= 5)
            {
                basePrice = UnityEngine.Random.Range(200, 301) + sector.level * 40;
                AddStationContact(2, j, basePrice);
            }
        }
        if (sector.debrisFields != null)
        {
            for (int d = 0; d < sector.debrisFields.Count; d++)
            {
                // Debris fields flagged special are never offered; the list itself may be null.
                if (!sector.debrisFields[d].special && UnityEngine.Random.Range(1, 11) <= 5)
                {
                    basePrice = UnityEngine.Random.Range(100, 151) + sector.level * 20;
                    AddStationContact(3, d, basePrice);
                }
            }
        }
        for (int i = 0; i < sector.hideouts.Count; i++)
        {
            // The roll is made before the hideout type is checked, so non-Marauder hideouts still
            // draw from UnityEngine.Random but never produce a contact.
            if (UnityEngine.Random.Range(1, 11) <= 5)
            {
                if (sector.hideouts[i].type != HideoutType.Marauder) continue;
                basePrice = UnityEngine.Random.Range(100, 151) + sector.level * 25;
                AddStationContact(4, i, basePrice);
            }
        }
    }

    private void AddStationContact(int type, int index, float price, int requiredRep = 0)
    {
        // Capped at 16 contacts; because the categories are added in order, stations and jump
        // gates fill the list before asteroid fields, debris and hideouts.
        if (contacts.Count >= 16) return;
        StationContact sc = new StationContact();
        sc.type = type;
        sc.index = index;
        sc.price = price;
        sc.requiredRep = requiredRep;
        contacts.Add(sc);
    }

    /// <summary>
    /// Fills an empty roster once. The size comes from the population of GameData's current sector,
    /// not necessarily this station's sector, and engineer and pilot fallbacks may add up to 2
    /// more.
    /// </summary>
    void AddBasicCrewForHire()
    {
        if (!hasCrewForHire) return;

        CrewMember cm;

        bool hasPilot = false;
        bool hasEngie = false;

        int level;

        int numberOfPeople = Mathf.RoundToInt(GameData.data.GetCurrentSector().population / 10f);
        // Population 70 gives round(7.0) = 7 people; the floor is 4, or 9 for faction 5, and the
        // ceiling is 13.
        numberOfPeople = Mathf.Clamp(numberOfPeople, 4 + ((factionIndex == 5) ? 5 : 0), 13);

        for (int i = 0; i < numberOfPeople; i++)
        {
            // Half of the candidates get a random level from 1 up to the station level inclusive;
            // the rest are level 1.
            if (GenRand.Next(1, 11) <= 5) level = GenRand.Next(1, this.level + 1);
            else level = 1;

            cm = CrewDB.CreateCrewMember(level, 1, 3, factionIndex, false, GenRand);
            // An engineer and a pilot are guaranteed below if none was flagged.
            if (cm.GetSkillRank(CrewPosition.Engineer) >= 0)
            {
                hasEngie = true;
            }
            if (cm.GetSkillRank(CrewPosition.Pilot) >= 0)
            {
                hasPilot = true;
            }
            crewForHireIDs.Add(cm.id);
        }

        // Each fallback is built at half the station level and its generated skills are replaced
        // by one new skill.
        if (!hasEngie)
        {
            cm = CrewDB.CreateCrewMember(this.level / 2, 1, 1, factionIndex, false, GenRand);
            cm.skills = new List<CrewSkill>();
            CrewSkill cs = new CrewSkill(0, 0, this.level, cm.rarity, cm, false, GenRand);
            cm.skills.Add(cs);
            crewForHireIDs.Add(cm.id);
        }
        if (!hasPilot)
        {
            cm = CrewDB.CreateCrewMember(this.level / 2, 1, 1, factionIndex, false, GenRand);
            cm.skills = new List<CrewSkill>();
            CrewSkill cs = new CrewSkill(1, 0, this.level, cm.rarity, cm, false, GenRand);
            cm.skills.Add(cs);
            crewForHireIDs.Add(cm.id);
        }
    }

    /// <summary>
    /// The first call builds the starting roster and returns; later calls make at most one removal
    /// and one addition each, so repeated calls from UpdateData shift the roster slowly.
    /// </summary>
    public void GenerateCrewForHire()
    {
        if (!hasCrewForHire) return;

        if (factionIndex == 4)
        {
            return;
        }

        // Faction 4 never reaches here because of the check above, and the constructor also clears
        // hasCrewForHire for it.
        if (crewForHireIDs == null)
        {
            crewForHireIDs = new List<int>();
            AddBasicCrewForHire();
            return;
        }

        CrewMember cm;
        int count;

        // Both checks below use this count taken before any removal.
        count = crewForHireIDs.Count;

        if (count > 8)
        {
            // Removal chance rises with roster size: 9 people give 30% (≤3), 13 give 70% (≤7).
            // With 10 people both a removal (40%) and an addition (20%) can happen in one call.
            if (GenRand.Next(1, 11) <= count - 6)
            {
                // removes the oldest crew member pending to be hired
                CrewDB.RemoveCrewMember(crewForHireIDs[0]);
                crewForHireIDs.RemoveAt(0);
            }
        }

        // Addition chance is (12 - count)/10: 100% at 2 people or fewer, 0% at 12.
        if (count < 13)
        {
            // generates a random new crew member
            if (GenRand.Next(1, 11) <= 12 - count)
            {
                int level;
                if (GenRand.Next(1, 11) <= 5) level = GenRand.Next(1, this.level + 1);
                else level = 1;

                cm = CrewDB.CreateCrewMember(level, 1, 3, factionIndex, false, GenRand);
                crewForHireIDs.Add(cm.id);
            }
        }
    }

    /// <summary>
    /// Only faction 1 offers these. There are three tiers, with objective par2 of 2, 3 and 4 and
    /// difficulty 1, 2 and 4. A tier is re-offered only when neither the player's active quests for
    /// this station nor this station's own list hold it. Expects quests to be non-null.
    /// </summary>
    public void GenerateRecursiveQuests()
    {
        if (!hasQuests) return;

        if (factionIndex == 1)
        {
            Quest q;
            bool hasQuest;
            int x;
            for (x = 0; x < 3; x++)
            {
                hasQuest = true;
                // Player quests count only if their second objective points at this station, so
                // the same tier may be active from another station.
                for (int i = 0; i < PChar.Char.activeQuests.Count; i++)
                {
                    q = PChar.Char.activeQuests[i];
                    if (q.refCode == 10 && q.objectives[1].par1 == id && q.objectives[0].par2 == 2 + x)
                    {
                        hasQuest = false;
                    }
                }
                for (int i = 0; i < quests.Count; i++)
                {
                    q = quests[i].quest;
                    if (q.refCode == 10 && q.objectives[0].par2 == 2 + x)
                    {
                        hasQuest = false;
                    }
                }
                if (hasQuest)
                {
                    float diff = 1;
                    if (x == 1) diff = 2;
                    if (x == 2) diff = 4;

                    StationQuest sq = AddStationQuest(10, 0, diff, false);
                    sq.quest.objectives[0].par2 = 2 + x;
                    sq.quest.objectives[0].par4 = 2;
                    sq.quest.objectives[1].par1 = id;
                }
            }
        }
    }

    /// <summary>
    /// Returns how many listed quests have this refCode, not a yes/no; callers compare it against
    /// per-type limits such as &lt; 2.
    /// </summary>
    private int HasQuest(int refCode)
    {
        int count = 0;
        if (quests != null)
        {
            for (int i = 0; i < quests.Count; i++)
            {
                if (quests[i].quest.refCode == refCode) count++;
            }
        }
        return count;
    }
    
    /// <summary>
    /// Removes qntToRemove quests from the front, which holds the oldest since AddStationQuest
    /// appends, then tries to reach the old count plus qntToAdd (at most 10). Passing -1 for
    /// qntToAdd means 3 or 4.
    /// </summary>
    public void GenerateQuests(int qntToAdd, int qntToRemove)
    {
        if (!hasQuests) return;

        if (quests == null) quests = new List<StationQuest>();

        if (qntToAdd == -1)
        {
            qntToAdd = GenRand.Next(3, 5);
        }

        //PRemoving quests
        for (int i = 0; i < qntToRemove; i++)
        {
            if (quests.Count > 0)
            {
                quests.RemoveAt(0);
            }
        }

        StationQuest sq;
        TSector sector = GameData.data.sectors[this.sectorIndex];
        TSector currSector = GameData.data.GetCurrentSector();

        QuestChances questChances = GameManager.predefinitions.factions[this.factionIndex].questChances;

        //Shipping a package
        int numberToHave = quests.Count + qntToAdd;
        // The loop checks the target only at the start of each pass, and a pass can add several
        // quest types, so the list can end above numberToHave; after 10 passes it stops even if
        // the target is unreached.
        if (numberToHave > 10) numberToHave = 10;
        int attempts = 0;
        int station;
        int rarity;

        while (quests.Count < numberToHave && attempts < 10)
        {
            attempts++;

            // PQ2 local delivery
            if (HasQuest(2) == 0 && sector.stationIDs.Count > 1 && sector.GetStation(-1, this) != null)
            {
                // At most one local delivery exists at a time; a target station is skipped if the
                // player already has an active delivery quest to it.
                Station s = sector.GetStation(-1, this);

                station = s.id;
                if ((PChar.Char.GetActiveQuestWithObjective(2, QuestObjectiveType.GoToStation, station) == -1) && GenRand.Next(1, 101) <= questChances.localDelivery)
                {
                    // Rarity 0 or 1 sets both the difficulty (0.5 or 0.7) and the package code 55
                    // or 56 stored in objective par2.
                    rarity = GenRand.Next(0, 2);

                    sq = AddStationQuest(2, 0, 0.5f + (rarity * 0.2f), false);
                    CI_Data_Package package = new CI_Data_Package();
                    sq.quest.objectives[0].par1 = package.packageID;
                    sq.quest.objectives[0].par2 = 55 + rarity;

                    sq.quest.objectives[1].par1 = station;
                    // Time grows with distance: level 10 at distance 300 gives 5 + 300 / 30 = 15.
                    int deliveryTime = 5 + (int)(DistanceToPosition(s.posV3) / (25 + this.level * 0.5f));

                    sq.quest.deliveryTime = deliveryTime;
                    sq.quest.timeoutAction = 1;
                }
            }

            // PQ3 regional delivery
            if (HasQuest(3) < 2 && factionIndex < 5 && GenRand.Next(1, 101) <= questChances.regionalDelivery)
            {
                //Shipping a package
                rarity = GenRand.Next(0, 3);

                int rank = 0;
                // Rolls of 82–100 give rank 2 (19%), 50–81 rank 1 (32%), the rest rank 0 (49%);
                // the rank picks the target station's level band, the difficulty and the base
                // delivery time.
                int rankRoll = GenRand.Next(1, 101);
                if (rankRoll >= 82)
                {
                    rank = 2;
                }
                else if (rankRoll >= 50)
                {
                    rank = 1;
                }

                int minLev = rank == 0 ? 2 : rank == 1 ? 10 : 15;
                int maxLev = rank == 0 ? 10 : rank == 1 ? 15 : 30;
                Station s = StationSystem.GetRandomStation(this.factionIndex, -1, minLev, maxLev, (rank > 0) ? 2 : 1, sector, false, 10);
                sq = AddStationQuest(3, 0, 0.6f + (rank * 0.5f), false, rank);
                sq.quest.rank = rank;
                CI_Data_Package package = new CI_Data_Package();
                sq.quest.objectives[0].par1 = package.packageID;
                sq.quest.objectives[0].par2 = 55 + rarity;

                sq.quest.objectives[1].par1 = s.id;
                // Rank 0 starts with the largest allowance. For a rank 1 quest at level 10, a
                // sector distance of 12 and a target 210 from the origin: 100 + 24 + 210 / 41 (5)
                // = 129.
                int deliveryTime = rank == 1 ? 100 : rank == 0 ? 720 : 40;
                TSector s_sector = GameData.data.sectors[s.sectorIndex];
                deliveryTime += (int)sector.DistanceToPositionInGalaxy(s_sector.posV2) * 2;
                deliveryTime += (int)(s.DistanceToPosition(Vector3.zero) / (35 + this.level * 0.6f));

                sq.quest.deliveryTime = deliveryTime;
                sq.quest.timeoutAction = 1;

                // Only rewards whose type value is at most 2 get a rarity in par2: randomized for
                // rank 2, fixed at 2 + rank otherwise; this reads three reward slots.
                if (sq.quest.rank == 2)
                {
                    if ((int)sq.quest.rewards[0].type <= 2)
                    {
                        sq.quest.rewards[0].par2 = ItemDB.RandomizeRarity(300);
                    }
                    if ((int)sq.quest.rewards[1].type <= 2)
                    {
                        sq.quest.rewards[1].par2 = ItemDB.RandomizeRarity(300);
                    }
                    if ((int)sq.quest.rewards[2].type <= 2)
                    {
                        sq.quest.rewards[2].par2 = ItemDB.RandomizeRarity(300);
                    }
                }
                else
                {
                    int rewardRarity = (2 + sq.quest.rank);

                    if ((int)sq.quest.rewards[0].type <= 2)
                    {
                        sq.quest.rewards[0].par2 = rewardRarity;
                    }
                    if ((int)sq.quest.rewards[1].type <= 2)
                    {
                        sq.quest.rewards[1].par2 = rewardRarity;
                    }
                    if ((int)sq.quest.rewards[2].type <= 2)
                    {
                        sq.quest.rewards[2].par2 = rewardRarity;
                    }
                }
            }
            
            //PQ 5 - Clear out Marauders. - One of the players main quests, should be always accessible.
            if (id > 1 && HasQuest(5) == 0 && sector.GetHideoutQuantity(HideoutType.Marauder) > 0)
            {
                // Offered only by stations with id above 1, one at a time, and only for a hideout
                // the player is not already clearing.
                station = sector.GetRandomHideoutIndex(HideoutType.Marauder);
                if (station >= 0
                    && (GenRand.Next(1, 101) <= questChances.clearHideout)
                    && (PChar.Char.GetActiveQuestWithObjective(5, QuestObjectiveType.Clear_Eliminate, station) == -1))
                {
                    sq = AddStationQuest(5, 0, 2, false);
                    if (sq.quest.objectives[0].type == QuestObjectiveType.Clear_Eliminate)
                    {
                        sq.quest.objectives[0].par3 = station;
                        sq.quest.objectives[0].par1 = sector.x; // its sector, so only that one's hideout meets it
                        sq.quest.objectives[0].par2 = sector.y;
                    }

                    // Finishing the hideout quest unlocks a refCode 6 follow-up whose first
                    // objective points back at this station.
                    Quest chainQuest = QuestDB.GetQuestForStation(6, sq.quest.level, 0, 2, factionIndex, GenRand: GenRand);
                    chainQuest.objectives[0].par1 = this.id;
                    sq.chainQuests.Add(chainQuest);
                }
            }

            // PQ7 and PQ8 Transport Goods
            bool chance;
            // Pass 0 is easy freight (refCode 7), pass 1 medium (refCode 8); each type is capped
            // at 2 quests.
            for (int i = 0; i < 2; i++)
            {
                // easy hauling
                if (i == 0)
                {
                    chance = GenRand.Next(1, 101) <= questChances.freightEasy;
                }
                // medium hauling
                else if (i == 1)
                {
                    chance = GenRand.Next(1, 101) <= questChances.freightMedium;
                }
                else
                {
                    chance = false;
                }
                if (chance && this.HasQuest(7 + i) < 2)
                {
                    // Find an item
                    float maxValue = (80 + this.level * 20) + (this.level * 200 * i);
                    // The value cap grows steeply with tier: level 10 allows 80 + 200 = 280 for
                    // easy and 280 + 2000 = 2280 for medium.
                    Item item = MarketSystem.GetItemForQuest(1 + i, maxValue, this.market, GenRand);
                    if (item != null)
                    {
                        sq = AddStationQuest(7 + i, GenRand.Next(0, 2), 1, false);
                        // Quest level 10 with an item of base price 20 gives 600 / 20 = 30. Next
                        // then picks 24–32; a roll of 30 is above 20 and is halved to 15. Rarity
                        // above 1 halves the amount first.
                        int amount = (int)((sq.quest.level * 50 + 100) / item.basePrice);
                        if (item.rarity > 1)
                        {
                            amount = amount / 2;
                        }
                        amount = GenRand.Next((int)(amount * 0.8f), (int)(amount * 1.1f));
                        if (amount > 60)
                        {
                            amount = amount / 3;
                        }
                        else if (amount > 20)
                        {
                            amount = amount / 2;
                        }
                        if (amount < 1)
                        {
                            amount = 1;
                        }
                        sq.quest.objectives[0].par2 = item.id;
                        sq.quest.objectives[0].par4 = amount;

                        sq.quest.objectives[1].par1 = this.id;
                    }
                }
            }
            
            // PQ11 Hunt Pirates
            TSector targetSector = null;
            chance = false;
            // Each difficulty rolls independently, so one pass can add up to three hunts, while
            // the cap counts all refCode 11 quests at up to 4.
            for (int i = 0; i < 3; i++) // one for each difficulty
            {
                if (i == 0) chance = GenRand.Next(1, 101) <= questChances.eliminateEasy;
                if (i == 1) chance = GenRand.Next(1, 101) <= questChances.eliminateMedium;
                if (i == 2) chance = GenRand.Next(1, 101) <= questChances.eliminateHard;
                if (chance && this.HasQuest(11) < 4)
                {
                    // The hostile faction is chosen even for easy hunts, whose sector search
                    // passes -1 instead of it; the hunt's stored par1 is still this faction.
                    int targetFaction = FactionDB.GetHostileFactionForQuest(factionIndex);

                    sq = AddStationQuest(11, 0, 1 + i, false);
                    if (i == 0) targetSector = GameData.data.GetRandomSector(-1, 0, 3, false, currSector, -1, GenRand);
                    if (i == 1) targetSector = GameData.data.GetRandomSector(targetFaction, 0, 10, false, currSector, -1, GenRand);
                    if (i == 2) targetSector = GameData.data.GetRandomSector(targetFaction, 0, 20, false, currSector, -1, GenRand);

                    sq.quest.faction = (TFaction)this.factionIndex;
                    // The quest level is replaced by the target sector's level, so the level
                    // rolled in AddStationQuest does not carry through.
                    sq.quest.level = targetSector.level;
                    sq.quest.rank = i;

                    sq.quest.par1 = targetFaction;
                    sq.quest.startNPC = GameManager.predefinitions.factions[this.factionIndex].characterIndex;
                    sq.quest.finishNPC = GameManager.predefinitions.factions[this.factionIndex].characterIndex;
                    // Factions above 5 match none of these checks and keep whatever text index
                    // QuestDB set.
                    if (this.factionIndex <= 2)
                    {
                        sq.quest.textIndex = 13;
                    }
                    if (this.factionIndex == 3)
                    {
                        sq.quest.textIndex = 16;
                    }
                    if (this.factionIndex == 4)
                    {
                        sq.quest.textIndex = 19;
                    }
                    if (this.factionIndex == 5)
                    {
                        sq.quest.textIndex = 22;
                    }

                    sq.quest.objectives[0].par1 = targetSector.x;
                    sq.quest.objectives[0].par2 = targetSector.y;
                    sq.quest.generateEvents[0].par2 = this.id;
                }
            }
            
            // Workshops add two more quest types, each capped at 2 and both hard (diff 1) with 25%
            // chance.
            if (this is Workshop)
            {
                // PQ30 Crafting Blueprints
                if (HasQuest(30) < 2)
                {
                    int diff;
                    if (GenRand.Next(1, 101) > 25)
                    {
                        diff = 0;
                    }
                    else
                    {
                        diff = 1;
                    }
                    // Ship rarity counts 2 higher for any manufacturer other than General, so the
                    // easy window 1–2 and the hard window 3–4 separate general from branded
                    // models.
                    int rarityMin = 1, rarityMax = 2;
                    if (diff == 1) { rarityMin = 3; rarityMax = 4; }                    
                    sq = this.AddStationQuest(30, 0, 0.6f + diff, false);
                    sq.quest.rank = diff;
                    sq.quest.level = this.level;
                    sq.requiredRep = diff + 1;
                    sq.quest.objectives[1].par1 = this.id;

                    // REWARDS
                    int blueprintExp = 0;
                    // Rewards are rebuilt as 2 (easy) or 3 (hard) blueprints, replacing those
                    // QuestDB produced.
                    sq.quest.rewards = new QuestReward[2 + diff];
                    int[] shipList = new int[2 + diff];
                    for (int i = 0; i < sq.quest.rewards.Length; i++)
                    {
                        int it = 0;
                        int itRarity = 0;
                        // Easy quests draw every blueprint with use type 0; hard ones use 0 only
                        // for the first and -1 for the rest.
                        int useType = (diff == 0 || i == 0 ? 0 : -1);
                        Blueprint bp;
                        do
                        {
                            // Up to 30 draws look for a blueprint that is not already listed and
                            // falls in the rarity window; after 30 the last draw is kept anyway.
                            bp = Blueprint.GetRandomBlueprint(4, level, DropLevel.Normal, useType, 20, GenRand);
                            ShipModelData m = ShipDB.GetModel(bp.itemID);
                            itRarity = m.rarity;
                            if (m.manufacturer != ManufacturerType.General) itRarity += 2;
                            it++;
                        }
                        while (it < 30 && (shipList.Contains(bp.itemID) || (itRarity < rarityMin || itRarity > rarityMax)));
                        QuestReward loot = sq.quest.rewards[i];
                        loot.type = QuestRewardType.Item;
                        loot.par1 = 8;
                        loot.par2 = bp.itemType;
                        loot.par3 = bp.itemID;
                        sq.quest.rewards[i] = loot;
                        shipList[i] = bp.itemID;
                        // For example, two rewards with sortPower 12 and 19 sum to 31; on an easy
                        // quest 31 / 2 = 15, times 2.5 is 37.5, cut to 37, so hours is 42.
                        blueprintExp += ShipDB.GetModel(bp.itemID).sortPower;
                    }

                    // The average sortPower of the rewards (whole number) times 2.5 (easy) or 6
                    // (hard), cut to a whole number, plus 5.
                    int hours = 5 + (int)(blueprintExp / sq.quest.rewards.Length * (diff == 0 ? 2.5f : 6));

                    // OBJECTIVES
                    sq.quest.objectives[0].par4 = hours;
                }
                // PQ31 Delivery for crafting
                if (HasQuest(31) < 2)
                {
                    int diff;
                    if (GenRand.Next(1, 101) > 25)
                    {
                        diff = 0;
                    }
                    else diff = 1;

                    sq = this.AddStationQuest(31, 0, 0.6f + diff, false);
                    sq.quest.rank = diff;
                    sq.quest.level = this.level;
                    // Easy delivery needs reputation 0 and hard needs 1, one less than the
                    // blueprint quest above.
                    sq.requiredRep = diff;
                    sq.quest.objectives[1].par1 = this.id;

                    // OBJECTIVES
                    int itemRarity = GenRand.Next(1, diff + 3);
                    // Rarity is 1–2 for easy and 1–3 for hard, since Next excludes diff + 3.
                    Item item = ItemDB.GetRandomItemFromList(LootSystem.instance.scavengeLootTable, this.level, itemRarity);

                    sq.quest.objectives[0].par2 = item.id;
                    sq.quest.objectives[0].par3 = item.rarity;

                    float average = Mathf.RoundToInt((this.level * 0.17f));
                    // At level 30, average = round(5.1) = 5. Rarity 1 asks for 9, rarity 2 for 5
                    // and rarity 3 or more for round(2.0) = 2; the next line then picks from half
                    // that amount up to the full amount.
                    int amount = Mathf.RoundToInt(item.rarity <= 1 ? average * 1.8f : item.rarity >= 3 ? average * 0.4f : average);
                    amount = GenRand.Next(amount / 2, amount + 1);
                    if (amount < 1) amount = 1;

                    sq.quest.objectives[0].par4 = amount;

                    // REWARDS
                    amount = Mathf.RoundToInt(diff == 0 ? average * 2 : average * 4);
                    // The reward par3 is picked from amount up to amount * 2 - 1: at average 5,
                    // easy gives 10–19 and hard gives 20–39.
                    if (amount < 2) amount = 2;
                    sq.quest.rewards[0].par3 = GenRand.Next(amount, amount * 2);
                }
            }
        }
    }

    /// <summary>
    /// Clears and re-adds the tutorial quest on every UpdateData, then pulls special quests toward
    /// the front. Expects quests to be non-null.
    /// </summary>
    public void GenerateDynamicQuests()
    {
        if (!hasQuests) return;

        Quest q;
        StationQuest item;
        for (int i = 0; i < quests.Count; i++)
        {
            q = quests[i].quest;
            if (q.type == QuestType.NONE || q.refCode >= 1600)
            {
                // The index steps back after each removal so the entry that shifted into this slot
                // is also checked.
                quests.RemoveAt(i);
                i--;
            }
        }

        //Tutorial, only low level stations
        if (this.level >= 2 && this.level < 6 && PChar.Char.IsEligibleForQuest(1600))
        {
            // Stations of level 2–5 re-offer the tutorial while the player is eligible; fixedLevel
            // makes QuestDB receive level -1.
            AddStationQuest(1600, 0, 1, true);
        }

        // Sort (quests tend to be at the bottom, it's a way to make them tend to be at the front);
        for (int i = 0; i < quests.Count - 1; i++)
        {
            for (int j = i + 1; j < quests.Count; j++)
            {
                // Each later special quest is swapped into slot i. For example, [A, B, S] becomes
                // [S, B, A]: specials reach the front, but the other quests may change order.
                if (quests[j].quest.type == QuestType.SpecialQuest || quests[j].quest.type == QuestType.NONE)
                {
                    item = quests[i];
                    quests[i] = quests[j];
                    quests[j] = item;
                }
            }
        }
    }

    /// <summary>
    /// Uses -1 as the rank override when the caller gives none.
    /// </summary>
    private StationQuest AddStationQuest(int refCode, int variation, float difficulty, bool fixedLevel)
    {
        return AddStationQuest(refCode, variation, difficulty, fixedLevel, -1);
    }
    private StationQuest AddStationQuest(int refCode, int variation, float difficulty, bool fixedLevel, int rankOverride)
    {
        StationQuest sq = new StationQuest();

        // Next's upper bound is exclusive, so the quest level is within two of the station level,
        // with a floor of 1. Level 2 gives -0..4, raised to 1..4.
        int level = GenRand.Next(this.level - 2, this.level + 3);
        if (level < 1) level = 1;

        if (fixedLevel) level = -1;

        sq.quest = QuestDB.GetQuestForStation(refCode, level, variation, difficulty, factionIndex, rankOverride, GenRand);

        // The quest is appended and also returned, so callers can edit its objectives and rewards
        // in place.
        quests.Add(sq);
        return sq;
    }

    /// <summary>
    /// Arms every turret slot of the station model with copies of one weapon type, chosen by level
    /// and military rank.
    /// </summary>
    private void GenerateWeapons(int dificulty)
    {
        TWeapon tw = null;

        // Constructor level 30 with military level 3 gives 5 + 30 + 9 = 44, so military stations
        // can exceed their own level; the floor is 10.
        int level = 5 + dificulty + militaryLevel * 3;

        // Military ships can have weapons too powerful for their level

        if (level < 10) level = 10;
        int minLevel = level;

        bool suitable = false;
        // Rejects weapons that can hit projectiles and weapon index 0. Each rejection lowers the
        // minimum (not below 10) and raises the maximum by 1, widening the range until a fit is
        // found.
        while (!suitable)
        {
            tw = GameData.data.GetRandomWeaponForAI(50, minLevel, level, false, false, false, false, false, false, factionIndex);
            suitable = true;
            if (tw.canHitProjectiles || tw.index == 0)
            {
                suitable = false;
                if (minLevel > 10) minLevel--;
                level++;
            }
        }

        // Reads modelIndex, which the constructor sets before calling this method.
        int turretNumber = GetTurretNumber();

        EquipedWeapon entry;
        sbyte i = 0;

        // One entry per slot, numbered from 0, all with the same weapon index.
        while (i < turretNumber)
        {
            entry = new EquipedWeapon();
            entry.weaponIndex = tw.index;
            entry.slotIndex = i;
            weapons.Add(entry);
            i++;
        }
    }

    /// <summary>
    /// gets the price to repair the ship
    /// </summary>
    /// <param name="full">say wether you want a light of full repair</param>
    public float GetRepairPrice(bool full, SpaceShip spaceShip)
    {
        // Each reputation rank takes 10% off the price.
        float reputationBonus = 0;

        float price = 0;

        reputationBonus = PChar.GetRepRank(factionIndex) * 0.1f;

        // Any ship above 90% HP is always charged as a full repair, so a light repair never costs
        // more than restoring the small remainder.
        if (spaceShip.currHP > spaceShip.baseHP * 0.9f) full = true;

        if (full)
        {
            // Base HP 1000, current 700, rank 2 and repairCost 1 give 1.5 * 300 * 0.8 = 360; at
            // 950 HP the forced full repair costs 1.5 * 50 * 0.8 = 60.
            price = 1.5f * (spaceShip.baseHP - spaceShip.currHP) * (1 - reputationBonus) * spaceShip.stats.repairCost;
        }
        else
        {
            // A light repair is priced as 10% of base HP: 1.5 * 100 * 0.8 = 120 for the ship
            // above.
            price = 1.5f * (spaceShip.baseHP / 10f) * (1 - reputationBonus) * spaceShip.stats.repairCost;
        }
        // A negative result, for instance from current HP above base or a reputation rank above
        // 10, is floored at 0.
        if (price < 0) price = 0;
        return price;
    }

    private int GetTurretNumber()
    {
        //If the game manager isnt' loaded, returns 1 (only called by the editor)
        if (GameManager.instance == null) return 1;

        // The turret count is the number of children under the model's "WeaponSlots" transform,
        // for this faction and modelIndex.
        return GameManager.instance.stationModel[factionIndex].model[modelIndex].transform.Find("WeaponSlots").childCount;
    }
}
