using UnityEngine;

/// <summary>
/// Display data of any cargo entry (weapon, equipment, item, ship or crew member): name, sprite,
/// level, cargo space per unit and the tooltip text.
/// </summary>
public class GenericCargoItem
{
    public int itemType;
    public int itemID;
    public int rarity;
    public int itemLevel;
    public string name = string.Empty;
    public string rawName = string.Empty;
    public float space;
    public Sprite sprite;

    // Context for the tooltip text: the ship it is compared with, the cargo stack it comes from
    // (quantity and price paid) and the station market it is seen at.
    private SpaceShip ss;
    private CargoItem cargoItem;
    private Station station;
    private CI_Data extraData;
    private string strCache;

    /// <summary>
    /// Tooltip text, built on first use because it is the costly part.
    /// </summary>
    public string str {
        get {
            if (strCache == null) {
                strCache = BuildString();
            }
            return strCache;
        }
    }

    public GenericCargoItem(int itemType, int itemID, int rarity)
        : this(itemType, itemID, rarity, null, null, null, null) {
    }

    public GenericCargoItem(int itemType, int itemID, int rarity, SpaceShip ss, CargoItem cargoItem, Station station, CI_Data extraData) {
        this.itemType = itemType;
        this.itemID = itemID;
        this.rarity = rarity;
        this.ss = ss;
        this.cargoItem = cargoItem;
        this.station = station;
        this.extraData = extraData;

        space = GetSpace(itemType, itemID, ss);

        switch (itemType) {
            case 1: {
                TWeapon w = GameData.data.weaponList[itemID];
                name = w.GetNameModified(rarity, 0);
                rawName = w.name;
                sprite = w.GetSprite;
                itemLevel = w.itemLevel;
                break;
            }
            case 2: {
                Equipment e = EquipmentDB.GetEquipment(itemID);
                name = e.GetNameModified(rarity, 0);
                rawName = e.equipName;
                sprite = e.sprite;
                itemLevel = e.itemLevel;
                break;
            }
            case ItemEntry.ENTRY_ITEM: {
                Item item = ItemDB.GetItem(itemID);
                name = ItemDB.GetItemNameModified(item, 0, true, extraData);
                rawName = item.itemName;
                sprite = item.sprite;
                itemLevel = item.itemLevel;
                break;
            }
            case ItemEntry.ENTRY_SHIP: {
                ShipModelData m = ShipDB.GetModel(itemID);
                name = m.GetModelNameModified();
                rawName = m.modelName;
                sprite = m.image;
                itemLevel = m.sortPower;
                break;
            }
            case ItemEntry.ENTRY_CREW: {
                CrewMember cm = CrewDB.GetCrewMember(itemID);
                if (cm != null) {
                    name = cm.GetNameModified(14, false);
                    rawName = cm.aiChar.name;
                    sprite = cm.aiChar.GetImage();
                    itemLevel = cm.aiChar.level;
                }
                break;
            }
        }
    }

    /// <summary>
    /// Cargo space of one unit. Ships are only stored at stations and crew travel as passengers,
    /// so neither takes cargo space. Metal weighs half on a ship whose pilot has skill 22.
    /// </summary>
    public static float GetSpace(int itemType, int itemID, SpaceShip ss) {
        switch (itemType) {
            case 1: return GameData.data.weaponList[itemID].space;
            case 2: return EquipmentDB.GetEquipment(itemID).space;
            case ItemEntry.ENTRY_ITEM:
                Item item = ItemDB.GetItem(itemID);
                if (item.type == ItemType.Metal && ss != null && ss.HasSkill(22, true)) {
                    return item.weight * 0.5f;
                }
                return item.weight;
        }
        return 0f;
    }

    private string BuildString() {
        switch (itemType) {
            case 1: {
                TWeapon w = GameData.data.weaponList[itemID];
                return TWeapon.GetWeaponString(w, rarity, true, false, ss, null, false);
            }
            case 2: {
                int shipClass = ss != null ? ss.shipClass : 1;
                return EquipmentDB.GetEquipmentString(itemID, rarity, shipClass, station != null);
            }
            case ItemEntry.ENTRY_ITEM:
                if (cargoItem != null) {
                    return ItemDB.GetItemString(itemID, cargoItem.pricePaid, cargoItem.qnt, extraData);
                }
                return ItemDB.GetItemString(itemID, 1, station != null, extraData);
            case ItemEntry.ENTRY_SHIP:
                return "<size=14><b>" + name + "</b></size>";
            case ItemEntry.ENTRY_CREW: {
                CrewMember cm = CrewDB.GetCrewMember(itemID);
                if (cm == null) {
                    return "CREW ERROR";
                }
                // Then each bonus the member brings, the fleet-ship and drone headers once in the list.
                string text = "<size=14><b>" + name + "</b></size> [" + cm.aiChar.level + "]\n\n" + cm.GetRequirementString();
                ShipBonus.hideFleetShipGainText = ShipBonus.hideDronesGainText = false;
                foreach (SkillShipBonus b in cm.GetAllSkillShipBonus()) text += b.GetString(ColorSys.infoText3, ss, false, false);
                return text;
            }
        }
        return string.Empty;
    }
}
