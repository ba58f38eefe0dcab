using System;
using UnityEngine;

/// <summary>
/// A ship the player owns but does not fly (a ship item in cargo or a station's storage, whose
/// CargoItem.shipLoadoutID points here), with its own gear. Kept in saves.
/// </summary>
[Serializable]
public class ShipLoadout
{
    public int id;
    public SpaceShipData data;

    public ShipLoadout(int id)
    {
        this.id = id;
        data = new SpaceShipData();
    }

    /// <summary>
    /// A loadout for a ship item: its model, with the basic equipment a ship of its class needs.
    /// </summary>
    public ShipLoadout(CargoItem ci, int id)
    {
        this.id = id;
        data = new SpaceShipData();
        data.shipModelID = ci.itemID;
        ShipModelData model = ShipDB.GetModel(ci.itemID);
        if (model != null) {
            AddBasicShipEquipment(data, (int)model.shipClass);
        }
        UpdateShipInfo();
    }

    /// <summary>
    /// Brings the stored ship's capacities up to date with its model and checks its weapon slots.
    /// </summary>
    public void UpdateShipInfo()
    {
        if (data == null) {
            data = new SpaceShipData();
        }
        ShipModelData model = data.GetShipModelData();
        if (model != null) {
            data.weaponSpace = model.weaponSpace;
            data.equipmentSpace = model.equipSpace;
        }
        data.VerifyWeaponSlots();
    }

    /// <summary>
    /// Installs what every ship needs to fly: a power generator (effect 0) and an impulse drive
    /// (effect 3), each the lowest item level one this ship class can take, unless one is
    /// installed already.
    /// </summary>
    public static void AddBasicShipEquipment(SpaceShipData shipData, int shipClass)
    {
        AddBasicEquipment(shipData, shipClass, 0);
        AddBasicEquipment(shipData, shipClass, 3);
    }

    private static void AddBasicEquipment(SpaceShipData shipData, int shipClass, int mainEffectType)
    {
        if (EquipmentDB.GetEquipmentID(shipData.equipments, mainEffectType) >= 0) {
            return;
        }

        Equipment best = null;
        for (int i = 0; i < EquipmentDB.count; i++) {
            Equipment e = EquipmentDB.GetEquipmentByIndex(i);
            if (e == null || e.effects == null || e.effects.Count == 0 || e.effects[0].type != mainEffectType) {
                continue;
            }
            if ((int)e.minShipClass > shipClass || e.repReq.factionIndex > 0 || e.dropLevel == DropLevel.DontDrop) {
                continue;
            }
            if (best == null || e.itemLevel < best.itemLevel || (e.itemLevel == best.itemLevel && e.id < best.id)) {
                best = e;
            }
        }
        if (best == null) {
            return;
        }

        InstalledEquipment ie = new InstalledEquipment();
        ie.equipmentID = best.id;
        ie.rarity = 1;
        ie.qnt = 1;
        ie.buttonCode = best.defaultKey;
        shipData.equipments.Add(ie);
    }
}
