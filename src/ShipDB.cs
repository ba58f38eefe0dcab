using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Catalogue of ship models, loaded once from the prefabs in Resources/Ship Models. A prefab named
/// ShipModelNN holds the model with id NN in its ShipModel component.
/// </summary>
public class ShipDB
{
    private const string folder = "Ship Models";
    private static Dictionary<int, ShipModelData> models;
    private static List<ShipModelData> modelList;

    private static void ValidateDatabase()
    {
        if (models == null) {
            LoadDatabase();
        }
    }

    private static void LoadDatabase()
    {
        models = new Dictionary<int, ShipModelData>();
        modelList = new List<ShipModelData>();

        GameObject[] prefabs = Resources.LoadAll<GameObject>(folder);
        for (int i = 0; i < prefabs.Length; i++) {
            int id;
            string name = prefabs[i].name;
            if (!name.StartsWith("ShipModel") || !int.TryParse(name.Substring("ShipModel".Length), out id)) {
                continue;
            }
            ShipModel shipModel = prefabs[i].GetComponent<ShipModel>();
            if (shipModel == null || shipModel.data == null || models.ContainsKey(id)) {
                continue;
            }

            ShipModelData data = shipModel.data;
            data.id = id;
            data.weaponSlotsGO = prefabs[i].transform.Find("WeaponSlots");
            if (data.image == null) {
                data.image = Resources.Load<Sprite>(folder + "/Images/" + name);
            }
            if (data.GrayScaleImage == null) {
                data.GrayScaleImage = Resources.Load<Sprite>(folder + "/Images/" + name + "_Gray");
            }
            models.Add(id, data);
            modelList.Add(data);
        }
    }

    /// <summary>
    /// The model with this id, or null when there is none.
    /// </summary>
    public static ShipModelData GetModel(int id)
    {
        ValidateDatabase();

        ShipModelData data;
        if (models.TryGetValue(id, out data)) {
            return data;
        }
        return null;
    }

    /// <summary>
    /// A random model with rarity between minRarity and maxRarity and level up to maxLevel.
    /// faction -1 takes any manufacturer; otherwise the manufacturer must be that faction, or the
    /// General builder when includeGeneral is set (exactFaction excludes General even then).
    /// When nothing fits and levelFallback is set, the level limit rises until a model fits.
    /// Returns null only for an empty catalogue or when nothing fits without fallback.
    /// </summary>
    public static ShipModelData GetRandomModel(int minRarity, int maxRarity, int faction, int maxLevel, bool includeGeneral, bool exactFaction, bool levelFallback, System.Random rand)
    {
        ValidateDatabase();
        if (modelList.Count == 0) {
            return null;
        }

        int highestLevel = 0;
        for (int i = 0; i < modelList.Count; i++) {
            if (modelList[i].level > highestLevel) {
                highestLevel = modelList[i].level;
            }
        }

        List<ShipModelData> candidates = new List<ShipModelData>();
        while (true) {
            for (int i = 0; i < modelList.Count; i++) {
                ShipModelData m = modelList[i];
                if (m.rarity < minRarity || m.rarity > maxRarity || m.level > maxLevel) {
                    continue;
                }
                bool general = m.manufacturer == ManufacturerType.General;
                bool factionOk;
                if (faction < 0) {
                    factionOk = true;
                } else if (general) {
                    factionOk = includeGeneral && !exactFaction || faction == (int)ManufacturerType.General;
                } else {
                    factionOk = (int)m.manufacturer == faction;
                }
                if (factionOk) {
                    candidates.Add(m);
                }
            }

            if (candidates.Count > 0 || !levelFallback || maxLevel >= highestLevel) {
                break;
            }
            maxLevel += 5;
        }

        if (candidates.Count == 0) {
            return null;
        }
        return candidates[rand.Next(0, candidates.Count)];
    }
}
