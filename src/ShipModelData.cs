using System;
using UnityEngine;

/// <summary>
/// The data of one ship model, held by the ShipModel component of its prefab
/// (Resources/Ship Models/ShipModelNN) and catalogued by ShipDB. Model stats of 10 for agility
/// and speed equal a factor of 1.0.
/// </summary>
[Serializable]
public class ShipModelData
{
    /// <summary>
    /// Hull classes of the models; the number is the ship's size class (SpaceShip.shipClass).
    /// </summary>
    public enum ShipClass
    {
        Puncher = 1,
        Carrier = 5,
        Stellard = 6
    }

    public int id;
    public string modelName = string.Empty;
    public ShipClass shipClass = ShipClass.Puncher;
    [Tooltip("Index into GameDefinitions.shipRoleDef.")]
    public int shipRole;
    public TFaction manufacturer;
    public int rarity = 1;
    public int level = 1;
    public int sortPower = 1;

    [Header("Stats")]
    public float hullPoints = 100;
    public float mass = 100;
    public float agility = 10;
    public float speed = 10;
    public float weaponSpace;
    public float equipSpace;
    public int cargoSpace;
    public int passengers;
    public int hangarShipSpace;
    public float hangarDroneSpace;
    public CrewSeat[] crewSpace = new CrewSeat[0];
    public ShipBonus[] modelBonus = new ShipBonus[0];

    [Header("Visuals")]
    public float sizeScale = 1;
    public float drawScale = 1;
    public Sprite image;
    [Tooltip("Grey version of the image, for the minimap icons of other ships.")]
    public Sprite GrayScaleImage;

    // The prefab's WeaponSlots holder; ShipDB sets it when it loads the model.
    [NonSerialized]
    public Transform weaponSlotsGO;

    /// <summary>
    /// Fleet (and hangar) space a ship of this model takes, set by its class definition.
    /// </summary>
    public int fleetSpaceOcupied {
        get {
            int classIndex = (int)shipClass - 1;
            if (GameDefinitions.shipClassDef != null && classIndex >= 0 && classIndex < GameDefinitions.shipClassDef.Length) {
                return GameDefinitions.shipClassDef[classIndex].fleetSpaceUsed;
            }
            return (int)shipClass;
        }
    }

    /// <summary>
    /// Space limit of one weapon slot, read from the slot's WeaponTurret; 0 means no own limit.
    /// </summary>
    public float GetWeaponSlotSpace(int slotIndex)
    {
        Transform slots = weaponSlotsGO;
        if (slots == null) {
            // Copies made by Instantiate do not carry the holder; use the catalogue's model.
            ShipModelData catalogued = ShipDB.GetModel(id);
            if (catalogued != null && catalogued != this) {
                slots = catalogued.weaponSlotsGO;
            }
        }
        if (slots == null || slotIndex < 0 || slotIndex >= slots.childCount) {
            return 0;
        }
        WeaponTurret wt = slots.GetChild(slotIndex).GetComponent<WeaponTurret>();
        return wt != null ? wt.totalSpace : 0;
    }

    public string GetModelNameModified()
    {
        return ItemDB.GetRarityColor(rarity, true) + "<b>" + modelName + "</b></color>";
    }

    /// <summary>
    /// Ship tooltip details: base stats, the class definition and the model bonuses.
    /// </summary>
    public string GetExtraText()
    {
        string s = "<size=14>" + GetModelNameModified() + "</size>\n";
        s += ColorSys.gray + "\n" + Lang.Get(0, 399) + ": </color><b>" + hullPoints.ToString("0") + "</b>";
        s += ColorSys.gray + "\n" + Lang.Get(5, 151) + ": </color><b>" + weaponSpace.ToString("0.#") + "</b>";
        s += ColorSys.gray + "\n" + Lang.Get(5, 56) + ": </color><b>" + equipSpace.ToString("0.#") + "</b>";
        s += ColorSys.gray + "\n" + Lang.Get(5, 150) + ": </color><b>" + level + "</b>";

        int classIndex = (int)shipClass - 1;
        if (GameDefinitions.shipClassDef != null && classIndex >= 0 && classIndex < GameDefinitions.shipClassDef.Length) {
            s += "\n" + GameDefinitions.shipClassDef[classIndex].GetString(hangarShipSpace > 0);
        }

        if (modelBonus != null) {
            for (int i = 0; i < modelBonus.Length; i++) {
                if (modelBonus[i] != null) {
                    s += "\n" + modelBonus[i].GetStr(1, 1f, ColorSys.infoText3);
                }
            }
        }
        return s;
    }
}
