/*
 * Holds serialisable faction data. Faction carries the static settings: colour, perks, weighted
 * ship types, spinal-mount weapons and initial relations. QuestChances holds quest weighting
 * values. FactionData is runtime state that accumulates attack pressure per sector. Faction picks
 * ship types with a 1 to 100 percentage roll and chooses a spinal-mount weapon by level band.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Faction {
    public int id;
    public TFaction faction;
    public string refName;
    [HideInInspector] public string factionName;
    [HideInInspector] public string factionControlName;
    public Color color;
    [HideInInspector] public string namePrefix;
    [HideInInspector] public string[] stationName;
    public Sprite sprite;
    public bool military;

    public Perk basePerk;
    public int characterIndex;

    [Header("Quest chances")]
    public QuestChances questChances;

    public ShipType[] shipTypes;
    public ShipBonus[] shipBonuses;

    public SpaceShipData[] dreadnoughtBuilds;
    public int[] spinalMountWeapons;


    /// <summary>
    /// Color is a struct, so glow is a copy and the stored colour is not modified.
    /// </summary>
    public Color GetFactionColorGlow() {
        Color glow = color;
        glow.a *= 1;
        return glow;
    }


    /// <summary>
    /// Rolls 1 to 100 against cumulative spawn chances. With chances of 50 and 30, rolls 1 to 50
    /// pick the first type and 51 to 80 the second. A roll above the total logs an error and
    /// returns null, while a null array yields a new default ShipType.
    /// </summary>
    public ShipType GetRandomShipType() {
        if (shipTypes == null) {
            Debug.Log("ERROR null 'shipTypes' in Faction class");
            return new ShipType();
        }

        int indexAux = 0;
        int valueSpawn = UnityEngine.Random.Range(1, 101);
        for (int i = 0; i < shipTypes.Length; i++) {
            if (valueSpawn > indexAux && valueSpawn <= indexAux + shipTypes[i].spawnChance) {
                return shipTypes[i];
            }
            indexAux += shipTypes[i].spawnChance;
        }

        Debug.Log("ERROR getting ship type in Faction class");
        return null;
    }


    public TWeapon GetSpinalMountWeapon(int level) {
        TWeapon weapon;

        if (spinalMountWeapons == null || spinalMountWeapons.Length == 0) {
            // Without configured weapons, it falls back to a random AI weapon within 10 levels of
            // the given level, restricted to this faction's id.
            weapon = GameData.data.GetRandomWeaponForAI(level, (level - 10), (level + 10), false, false, false, false, false, false, faction: id);
        }
        else {
            int index = 0;
            
            if (spinalMountWeapons.Length > 1) {
                // Divides levels 0 to 50 evenly among the weapons. With 4 weapons the partition is
                // 12.5, so level 30 gives index 2, and level 60 gives 4, which is clamped to 3.
                float partition = 50f / spinalMountWeapons.Length;
                index = (int) (level / partition);
                index = Mathf.Clamp(index, 0, spinalMountWeapons.Length - 1);
            }

            weapon = GameData.data.weaponList[spinalMountWeapons[index]];
        }

        return weapon;
    }

    public int maxResourceByStation = 1;
    public int visibleMainSectors = 4;

    [Header("Other")]
    public TFactionRelation[] initialRelations = new TFactionRelation[7];
}

[System.Serializable]
public class QuestChances {
    public int localDelivery = 30;
    public int regionalDelivery = 30;
    public int clearHideout = 40;

    public int freightEasy = 40;
    public int freightMedium = 30;
    public int freightHard = 20;

    public int eliminateEasy = 10;
    public int eliminateMedium = 5;
    public int eliminateHard = 1;
}

[System.Serializable]
public class FactionData {
    public Coordenates mainQuadrant;
    public Coordenates mainSector;
    public List<PressureOnSector> attackPressure;
    public int attackPower;
    public int attackPowerHighLevel;

    public FactionData() {
        mainQuadrant = new Coordenates(0, 0);
    }

    /// <summary>
    /// The list is created on first use. An existing entry for the sector accumulates intensity,
    /// and otherwise a new entry is appended, so each sector appears at most once.
    /// </summary>
    public void AddAttackPressure(TSector sector, int intens, int factionIndex) {
        if (attackPressure == null) {
            attackPressure = new List<PressureOnSector>();
        }

        int index = 0;
        while (index < attackPressure.Count && attackPressure[index].sector != sector) { index++; }

        if (index < attackPressure.Count) {
            attackPressure[index].intensity += intens;
        } else {
            PressureOnSector press = new PressureOnSector();
            press.sector = sector;
            press.intensity = intens;
            attackPressure.Add(press);
        }
    }
}

[System.Serializable]
public class PressureOnSector {
    public TSector sector;
    public int intensity;
}

[System.Serializable]
public class ShipType {
    public string name = "Default Ship Type";
    public int spawnChance = 50;
    public float combatPower = 0.8f;
}
