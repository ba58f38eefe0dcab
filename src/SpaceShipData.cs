using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Everything saved about one ship: model, mounted weapons, installed and built-in equipment,
/// cargo, crew, enhancements, the status at save time and the saved active-equipment states and
/// cooldowns. The player's ship is GameDataInfo.spaceShipData; AI pilots keep theirs in
/// AICharacter.shipData; stored ships in ShipLoadout.data.
/// </summary>
[Serializable]
public class SpaceShipData
{
    public int shipModelID = 1;
    public bool isPlayerCharacter;

    public List<EquipedWeapon> weapons = new List<EquipedWeapon>();
    public List<InstalledEquipment> equipments = new List<InstalledEquipment>();
    public List<BuiltInEquipmentData> builtInData = new List<BuiltInEquipmentData>();
    public List<CargoItem> cargo = new List<CargoItem>();
    public List<AssignedCrewMember> members = new List<AssignedCrewMember>();
    // ShipBonusDB ids of the enhancements installed on this ship.
    public List<int> enhancements = new List<int>();
    // Energy management levels (engines, shields, weapons); shared with the EnergyManagement.
    public int[] energyLevels;

    // Capacities, set from the model on every ship calculation.
    public float weaponSpace;
    public float equipmentSpace;

    public int gearChargeCount;
    public int powerChargeCount;

    // Status at save time
    public float HPstatus;
    public float HPbase;
    public float warpCooldown;
    public float energyStatus;
    public float energyBase;
    public float shieldStatus;
    public float shieldBase;

    // activeEquipmentIndex of the active equipment that was on
    public List<int> activeEquipmentStates = new List<int>();
    // Remaining cooldown by save slot (saveCooldownID)
    public Dictionary<int, float> activeEquipmentCooldowns = new Dictionary<int, float>();

    public ShipModelData GetShipModelData()
    {
        return ShipDB.GetModel(shipModelID);
    }

    private static float WeaponSpaceOf(EquipedWeapon w)
    {
        if (GameData.data == null || w.weaponIndex < 0 || w.weaponIndex >= GameData.data.weaponList.Count) {
            return 0f;
        }
        return GameData.data.weaponList[w.weaponIndex].space;
    }

    public float CheckWeaponSpaceOcupied()
    {
        float space = 0f;
        for (int i = 0; i < weapons.Count; i++) {
            space += WeaponSpaceOf(weapons[i]);
        }
        return space;
    }

    /// <summary>
    /// Equipment space in use. Drones that fit in the model's drone hangar take no equipment
    /// space.
    /// </summary>
    public float CheckEquipmentSpaceOcupied(ShipModelData modelData)
    {
        float space = 0f;
        float droneSpace = 0f;
        for (int i = 0; i < equipments.Count; i++) {
            Equipment e = EquipmentDB.GetEquipment(equipments[i].equipmentID);
            space += equipments[i].qnt * e.space;
            if (e.IsDrone) {
                droneSpace += equipments[i].qnt * e.space;
            }
        }
        if (modelData != null && modelData.hangarDroneSpace > 0) {
            space -= Mathf.Min(droneSpace, modelData.hangarDroneSpace);
        }
        return space;
    }

    /// <summary>
    /// Index of the installed stack with this equipment id and rarity, or -1.
    /// </summary>
    public int FindInstalledEquipment(int equipmentID, int rarity)
    {
        for (int i = 0; i < equipments.Count; i++) {
            if (equipments[i].equipmentID == equipmentID && equipments[i].rarity == rarity) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// The installed equipment that rules out equip: the same equipment, or one sharing an effect
    /// type whose unique levels add up to 3 or more. Null when equip may be added.
    /// </summary>
    public InstalledEquipment GetUniqueEquipmentInstalled(Equipment equip)
    {
        if (equip == null) {
            return null;
        }
        for (int i = 0; i < equipments.Count; i++) {
            if (equipments[i].equipmentID == equip.id) {
                return equipments[i];
            }
            Equipment other = EquipmentDB.GetEquipment(equipments[i].equipmentID);
            for (int a = 0; a < equip.effects.Count; a++) {
                if (equip.effects[a].uniqueLevel == 0) {
                    continue;
                }
                for (int b = 0; b < other.effects.Count; b++) {
                    if (other.effects[b].type == equip.effects[a].type && equip.effects[a].uniqueLevel + other.effects[b].uniqueLevel >= 3) {
                        return equipments[i];
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Key and rarity of a built-in equipment; the first request adds an entry with the
    /// equipment's default key at rarity 1.
    /// </summary>
    public BuiltInEquipmentData GetBuiltInEquipmentData(int equipmentID)
    {
        if (builtInData == null) {
            builtInData = new List<BuiltInEquipmentData>();
        }
        BuiltInEquipmentData data = builtInData.Find(x => x.equipmentID == equipmentID);
        if (data == null) {
            data = new BuiltInEquipmentData();
            data.equipmentID = equipmentID;
            data.key = EquipmentDB.GetEquipment(equipmentID).defaultKey;
            data.rarity = 1;
            builtInData.Add(data);
        }
        return data;
    }

    public float GetSpaceUsedOnWeaponSlot(sbyte slotIndex)
    {
        float space = 0f;
        for (int i = 0; i < weapons.Count; i++) {
            if (weapons[i].slotIndex == slotIndex) {
                space += WeaponSpaceOf(weapons[i]);
            }
        }
        return space;
    }

    public int GetQntInstalledWeaponsOnSlot(sbyte slotIndex)
    {
        int qnt = 0;
        for (int i = 0; i < weapons.Count; i++) {
            if (weapons[i].slotIndex == slotIndex) {
                qnt++;
            }
        }
        return qnt;
    }

    /// <summary>
    /// Space left on a weapon slot. A slot with no own limit shares the ship's free weapon space.
    /// </summary>
    public float GetFreeSpaceOnWeaponsOnSlot(sbyte slotIndex)
    {
        ShipModelData model = GetShipModelData();
        // Before the first ship calculation the capacity is still the model's.
        float capacity = weaponSpace;
        if (capacity <= 0 && model != null) {
            capacity = model.weaponSpace;
        }
        float shipFree = capacity - CheckWeaponSpaceOcupied();
        float slotSpace = model != null ? model.GetWeaponSlotSpace(slotIndex) : 0f;
        if (slotSpace == 0) {
            return shipFree;
        }
        return Mathf.Min(slotSpace - GetSpaceUsedOnWeaponSlot(slotIndex), shipFree);
    }

    /// <summary>
    /// Moves weapons whose slot the current model does not have (after a model change) to slot 0,
    /// and drops entries that point at no weapon.
    /// </summary>
    public void VerifyWeaponSlots()
    {
        if (weapons == null) {
            weapons = new List<EquipedWeapon>();
        }
        if (GameData.data != null) {
            weapons.RemoveAll(w => w.weaponIndex < 0 || w.weaponIndex >= GameData.data.weaponList.Count);
        }

        ShipModelData model = GetShipModelData();
        if (model == null || model.weaponSlotsGO == null) {
            return;
        }
        int slotCount = model.weaponSlotsGO.childCount;
        for (int i = 0; i < weapons.Count; i++) {
            if (weapons[i].slotIndex < 0 || weapons[i].slotIndex >= slotCount) {
                weapons[i].slotIndex = 0;
            }
        }
    }

    public void SaveAEState(int activeEquipmentIndex)
    {
        if (!activeEquipmentStates.Contains(activeEquipmentIndex)) {
            activeEquipmentStates.Add(activeEquipmentIndex);
        }
    }

    public void RemoveAEState(int activeEquipmentIndex)
    {
        activeEquipmentStates.Remove(activeEquipmentIndex);
    }

    /// <summary>
    /// Whether this active equipment was on when its state was saved.
    /// </summary>
    public bool GetAEState(Equipment equipment)
    {
        return equipment != null && activeEquipmentStates.Contains(equipment.activeEquipmentIndex);
    }

    public void SaveAECooldown(int saveCooldownID, float cooldown)
    {
        activeEquipmentCooldowns[saveCooldownID] = cooldown;
    }

    /// <summary>
    /// Remaining cooldown saved for this slot, 0 when none.
    /// </summary>
    public float GetAECooldown(int saveCooldownID)
    {
        float cooldown;
        if (activeEquipmentCooldowns.TryGetValue(saveCooldownID, out cooldown)) {
            return cooldown;
        }
        return 0f;
    }
}
