using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A sector of the galaxy at whole coordinates (x, y). Made by GameData.CreateInitialSector (mode 1,
/// the start sector) and GameDataInfo.GetSectorIndex (mode 2): the constructor settles what the
/// galaxy needs to know of it (name, kind, size, population, controlling faction, stations, jump
/// gate count, points of interest); GenerateSectorData fills the rest when the player first goes
/// there (asteroid and debris fields, hideouts, the stations' markets, contacts, crew and quests).
/// The constructor expects the sector to be appended to GameData.data.sectors right after, as
/// both callers do: its stations take that index.
/// </summary>
[Serializable]
public class TSector
{
    public string name;
    public int x;
    public int y;
    /// <summary>Position on the galaxy map: x, y moved a little so the map is not a grid.</summary>
    public float realX;
    public float realY;
    public int level;
    /// <summary>Faction id of the controlling faction, -1 for none.</summary>
    public int factionControl = -1;
    public SectorType type;
    /// <summary>1 to 5: how much room the sector has for stations and fields.</summary>
    public int size;
    public int population;
    public bool discovered;
    public bool spotted;
    public bool generated;
    public SectorBackground bg;

    public int maxJumpGates;
    public List<JumpGate> jumpGates = new List<JumpGate>();
    public List<int> stationIDs = new List<int>();
    public List<AsteroidField> asteroidFields = new List<AsteroidField>();
    public List<DebrisField> debrisFields = new List<DebrisField>();
    public List<Hideout> hideouts = new List<Hideout>();
    public List<SectorPOI> generalPOI = new List<SectorPOI>();
    public List<DriftingObject> driftingObjects = new List<DriftingObject>();
    /// <summary>Indexes (GameDataInfo.NPCs) of the predefined characters found in this sector.</summary>
    public List<int> NPCs = new List<int>();
    /// <summary>AI characters met in this sector, kept while a quest needs them.</summary>
    public List<AICharacter> aiChars = new List<AICharacter>();
    public List<SectorAttack> attackers;

    private static readonly string[] namePrefixes = { "Al", "Ber", "Cor", "Dra", "Eli", "Fen", "Gal", "Hel", "Ix", "Jor", "Kal", "Ly", "Mor", "Nex", "Or", "Pra", "Qua", "Rho", "Sol", "Tar", "Ul", "Vex", "Xan", "Zor" };
    private static readonly string[] nameMiddles = { "a", "e", "i", "o", "u", "ae", "ia", "or", "an", "el" };
    private static readonly string[] nameSuffixes = { "dor", "lis", "nar", "phis", "rum", "tis", "vos", "xa", "ron", "mir", "des", "lon" };

    public TSector(int generationMode, int x, int y, int level, int desiredFactionControl)
    {
        this.x = x;
        this.y = y;
        this.level = level;
        bg = new SectorBackground(GameData.data.GetQuadrantBySectorCoords(x, y));

        if (generationMode == 1)
        {
            // The start sector: a quiet, populated sector with one station.
            realX = x;
            realY = y;
            factionControl = desiredFactionControl;
            type = SectorType.Normal;
            size = 3;
            population = 40;
            maxJumpGates = 1;
        }
        else
        {
            realX = x + UnityEngine.Random.Range(-0.3f, 0.3f);
            realY = y + UnityEngine.Random.Range(-0.3f, 0.3f);
            factionControl = desiredFactionControl >= 0 ? desiredFactionControl : PickControllingFaction();
            type = PickType();
            if (factionControl >= 0)
            {
                size = UnityEngine.Random.Range(2, 6);
                population = size * UnityEngine.Random.Range(10, 31) + level;
                maxJumpGates = UnityEngine.Random.Range(1, 3) + (size >= 4 ? 1 : 0);
            }
            else
            {
                size = UnityEngine.Random.Range(1, 5);
                population = UnityEngine.Random.Range(0, 4);
                maxJumpGates = UnityEngine.Random.Range(0, 2);
            }
            if (UnityEngine.Random.Range(0, 100) < 8)
            {
                generalPOI.Add(new AncientRuin { x = UnityEngine.Random.Range(-400f, 400f), y = UnityEngine.Random.Range(-400f, 400f) });
            }
        }
        name = GenerateName();
        CreateStations(generationMode);
    }

    #region Positions
    public Vector2 posV2
    {
        get { return new Vector2(x, y); }
    }

    public Vector2 realPosV2
    {
        get { return new Vector2(realX, realY); }
    }

    /// <summary>
    /// This sector's index in GameData.data.sectors, -1 when it is not there.
    /// </summary>
    public int Index
    {
        get { return GameData.data.sectors.IndexOf(this); }
    }

    public float DistanceToPositionInGalaxy(Vector2 position)
    {
        return Vector2.Distance(posV2, position);
    }

    /// <summary>
    /// Radius of the sector's playing area around its centre.
    /// </summary>
    private float AreaRadius
    {
        get { return 300f + size * 120f; }
    }

    private Vector2 RandomPoint(float minRadius, float maxRadius)
    {
        float angle = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
        float dist = UnityEngine.Random.Range(minRadius, maxRadius);
        return new Vector2(Mathf.Cos(angle) * dist, Mathf.Sin(angle) * dist);
    }
    #endregion

    #region Creation
    private string GenerateName()
    {
        string n = namePrefixes[UnityEngine.Random.Range(0, namePrefixes.Length)]
            + nameMiddles[UnityEngine.Random.Range(0, nameMiddles.Length)]
            + nameSuffixes[UnityEngine.Random.Range(0, nameSuffixes.Length)];
        if (UnityEngine.Random.Range(0, 3) == 0)
        {
            n += " " + UnityEngine.Random.Range(2, 10);
        }
        return n;
    }

    /// <summary>
    /// A faction for a new sector from the factions' strength around its quadrant: the stronger
    /// the strongest faction is here, the likelier the sector is controlled; the faction is then
    /// drawn in proportion to strength.
    /// </summary>
    private int PickControllingFaction()
    {
        float[] strength = GameData.data.GetFactionStrengthByQuadrant(bg.quadrant != null ? new Vector2(bg.quadrant.x, bg.quadrant.y) : Vector2.zero);
        float max = 0f, total = 0f;
        for (int i = 0; i < strength.Length; i++)
        {
            total += strength[i];
            if (strength[i] > max) max = strength[i];
        }
        if (total <= 0f || UnityEngine.Random.value > max)
        {
            return -1;
        }
        float roll = UnityEngine.Random.Range(0f, total);
        for (int i = 0; i < strength.Length; i++)
        {
            if (roll < strength[i]) return i;
            roll -= strength[i];
        }
        return -1;
    }

    private static SectorType PickType()
    {
        int roll = UnityEngine.Random.Range(0, 100);
        if (roll < 70) return SectorType.Normal;
        if (roll < 78) return SectorType.Nebula;
        if (roll < 86) return SectorType.AsteroidRush;
        if (roll < 92) return SectorType.PitchBlack;
        return SectorType.ShipGraveyard;
    }

    /// <summary>
    /// Stations of the controlling faction, more in bigger sectors; uncontrolled sectors have none.
    /// In sectors of level 5 or more with two stations or more, the last may be a workshop.
    /// </summary>
    private void CreateStations(int generationMode)
    {
        if (factionControl < 0 || GameData.data == null) return;

        int number;
        if (generationMode == 1) number = 1;
        else if (size >= 4) number = UnityEngine.Random.Range(2, 4);
        else if (size >= 2) number = UnityEngine.Random.Range(1, 3);
        else number = UnityEngine.Random.Range(0, 2);

        int sectorIndex = GameData.data.sectors.Count;
        List<Vector2> places = new List<Vector2>();
        for (int i = 0; i < number; i++)
        {
            Vector2 p = RandomPoint(100f, AreaRadius * 0.7f);
            for (int tries = 0; tries < 20 && places.Exists(o => Vector2.Distance(o, p) < 150f); tries++)
            {
                p = RandomPoint(100f, AreaRadius * 0.7f);
            }
            places.Add(p);

            int stationLevel = generationMode == 1 ? level : Mathf.Max(1, level + UnityEngine.Random.Range(-2, 3));
            Coordenates coords = new Coordenates(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y));
            Station station;
            if (generationMode != 1 && level >= 5 && number >= 2 && i == number - 1 && UnityEngine.Random.Range(0, 100) < 25)
            {
                station = new Workshop(stationLevel, coords, factionControl);
            }
            else
            {
                station = new Station(stationLevel, coords, factionControl);
            }
            station.sectorIndex = sectorIndex;
            stationIDs.Add(station.id);
        }
    }

    /// <summary>
    /// Fills what is found on arrival: asteroid and debris fields, hideouts (not in the start
    /// sector), and for each station its market, contacts, crew for hire and quests.
    /// </summary>
    public void GenerateSectorData(int generationMode)
    {
        if (generated) return;
        generated = true;
        float radius = AreaRadius;

        int fields = type == SectorType.AsteroidRush ? UnityEngine.Random.Range(3, 6) : generationMode == 1 ? 1 : UnityEngine.Random.Range(0, 3);
        for (int i = 0; i < fields; i++)
        {
            Vector2 p = RandomPoint(radius * 0.3f, radius);
            AsteroidField field = new AsteroidField();
            field.x = p.x;
            field.y = p.y;
            field.radius = UnityEngine.Random.Range(60f, 120f);
            field.asteroidCount = UnityEngine.Random.Range(8, 20) + (type == SectorType.AsteroidRush ? 10 : 0);
            field.requiredGeology = Mathf.Max(0, level / 5 - 1);
            asteroidFields.Add(field);
        }

        int debris = type == SectorType.ShipGraveyard ? UnityEngine.Random.Range(3, 6) : UnityEngine.Random.Range(0, 2);
        for (int i = 0; i < debris; i++)
        {
            Vector2 p = RandomPoint(radius * 0.3f, radius);
            DebrisField field = new DebrisField();
            field.x = p.x;
            field.y = p.y;
            field.radius = UnityEngine.Random.Range(50f, 100f);
            field.special = type == SectorType.ShipGraveyard && i == 0;
            debrisFields.Add(field);
        }

        if (generationMode != 1 && level >= 3)
        {
            int number = UnityEngine.Random.Range(0, 100) < 50 ? 1 : 0;
            if (number == 1 && UnityEngine.Random.Range(0, 100) < 30) number = 2;
            for (int i = 0; i < number; i++)
            {
                Vector2 p = RandomPoint(radius * 0.5f, radius);
                Hideout h = new Hideout();
                h.type = UnityEngine.Random.Range(0, 100) < 70 ? HideoutType.Marauder : HideoutType.Outlaw;
                h.x = p.x;
                h.y = p.y;
                h.level = level;
                hideouts.Add(h);
            }
        }

        // Drifting loot about the sector, a wreck in each debris field and now and then an escape pod.
        int loot = UnityEngine.Random.Range(1, 4);
        for (int i = 0; i < loot; i++)
        {
            Item item = ItemDB.GetRandomDriftingItem(level);
            AddDriftingObject(ItemEntry.ENTRY_ITEM, item.id, item.rarity, UnityEngine.Random.Range(1, 4), RandomPoint(radius * 0.2f, radius));
        }
        for (int i = 0; i < debrisFields.Count; i++)
        {
            ShipModelData wreck = ShipDB.GetRandomModel(1, 3, factionControl, Mathf.Max(1, level), true, false, true, GameData.rand ?? new System.Random());
            Vector2 p = new Vector2(debrisFields[i].x, debrisFields[i].y) + UnityEngine.Random.insideUnitCircle * debrisFields[i].radius * 0.5f;
            if (wreck != null) AddDriftingObject(ItemEntry.ENTRY_SHIP, wreck.id, 1, 1, p);
        }
        if (UnityEngine.Random.Range(0, 100) < 20)
        {
            AddDriftingObject(ItemEntry.ENTRY_CREW, -1, 1, 1, RandomPoint(radius * 0.2f, radius));
        }

        for (int i = 0; i < stationIDs.Count; i++)
        {
            Station s = StationSystem.GetStation(stationIDs[i], false);
            if (s == null) continue;
            s.GenerateMarket();
            s.GenerateContacts(this);
            s.GenerateCrewForHire();
            s.GenerateQuests(-1, 0);
            s.GenerateRecursiveQuests();
        }
    }

    private void AddDriftingObject(int itemType, int itemID, int rarity, int qnt, Vector2 p)
    {
        driftingObjects.Add(new DriftingObject { itemType = itemType, itemID = itemID, rarity = rarity, qnt = qnt, posX = p.x, posZ = p.y });
    }
    #endregion

    #region Jump gates
    /// <summary>
    /// Joins this new sector (at index in the sector list) by jump gates to the nearest sectors 3 to
    /// 15 away that still have a free gate, until its own gates are used.
    /// </summary>
    public void CreateJumpGateConnections(int index)
    {
        List<TSector> sectors = GameData.data.sectors;
        List<TSector> candidates = new List<TSector>();
        for (int i = 0; i < sectors.Count; i++)
        {
            TSector other = sectors[i];
            if (i == index || other == this || other.jumpGates == null) continue;
            if (other.jumpGates.Count >= other.maxJumpGates || GetJumpGateConnection(other)) continue;
            float d = Vector2.Distance(posV2, other.posV2);
            if (d >= 3f && d <= 15f) candidates.Add(other);
        }
        candidates.Sort((a, b) => Vector2.Distance(posV2, a.posV2).CompareTo(Vector2.Distance(posV2, b.posV2)));
        for (int i = 0; i < candidates.Count && jumpGates.Count < maxJumpGates; i++)
        {
            AddJumpGateTo(candidates[i]);
            candidates[i].AddJumpGateTo(this);
        }
    }

    /// <summary>
    /// The gate is placed near the edge of the sector, on the side facing the other sector.
    /// </summary>
    private void AddJumpGateTo(TSector other)
    {
        Vector2 dir = (other.posV2 - posV2).normalized;
        JumpGate gate = new JumpGate();
        gate.targetX = other.x;
        gate.targetY = other.y;
        gate.x = dir.x * AreaRadius;
        gate.y = dir.y * AreaRadius;
        jumpGates.Add(gate);
    }

    /// <summary>
    /// True when a jump gate of this sector leads to the other sector.
    /// </summary>
    public bool GetJumpGateConnection(TSector other)
    {
        if (other == null || jumpGates == null) return false;
        for (int i = 0; i < jumpGates.Count; i++)
        {
            if (jumpGates[i].targetX == other.x && jumpGates[i].targetY == other.y) return true;
        }
        return false;
    }
    #endregion

    #region Stations and hideouts
    /// <summary>
    /// A random working station of the sector of that faction (-1 any), other than except; null
    /// when there is none.
    /// </summary>
    public Station GetStation(int faction, Station except)
    {
        List<Station> found = new List<Station>();
        for (int i = 0; i < stationIDs.Count; i++)
        {
            Station s = StationSystem.GetStation(stationIDs[i], false);
            if (s != null && s != except && (faction == -1 || s.factionIndex == faction)) found.Add(s);
        }
        if (found.Count == 0) return null;
        return found[UnityEngine.Random.Range(0, found.Count)];
    }

    public int GetHideoutQuantity(HideoutType hideoutType)
    {
        int n = 0;
        for (int i = 0; i < hideouts.Count; i++)
        {
            if (hideouts[i].type == hideoutType && !hideouts[i].cleared) n++;
        }
        return n;
    }

    /// <summary>
    /// Index in hideouts of a random hideout of that type not cleared yet, -1 when there is none.
    /// </summary>
    public int GetRandomHideoutIndex(HideoutType hideoutType)
    {
        List<int> found = new List<int>();
        for (int i = 0; i < hideouts.Count; i++)
        {
            if (hideouts[i].type == hideoutType && !hideouts[i].cleared) found.Add(i);
        }
        if (found.Count == 0) return -1;
        return found[UnityEngine.Random.Range(0, found.Count)];
    }
    #endregion

    #region Attacks
    /// <summary>
    /// Strength the sector puts against an attack: a base for its level, plus each working station
    /// of the controlling faction by its level and military rank. An attack costs its faction
    /// 500 + level * 10 (GameDataInfo.UpdatesAsync), so a sector with one or two plain stations is
    /// an even fight and a military one a hard one.
    /// </summary>
    public float GetDefensePower()
    {
        if (factionControl < 0) return 200f + level * 5f;
        float power = 200f + level * 8f;
        for (int i = 0; i < stationIDs.Count; i++)
        {
            Station s = StationSystem.GetStation(stationIDs[i], false);
            if (s != null && s.factionIndex == factionControl)
            {
                power += 100f + s.level * 6f + s.militaryLevel * 100f;
            }
        }
        return power;
    }

    public void AddAttack(int factionIndex, int attackLevel, int power)
    {
        if (attackers == null) attackers = new List<SectorAttack>();
        attackers.Add(new SectorAttack(this, factionIndex, attackLevel, power));
    }

    public bool IsBeingAttackedBy(int factionIndex)
    {
        if (attackers == null) return false;
        for (int i = 0; i < attackers.Count; i++)
        {
            if (attackers[i].factionIndex == factionIndex) return true;
        }
        return false;
    }
    #endregion
}
