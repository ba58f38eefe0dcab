using System;

/// <summary>
/// One stack in a cargo list. stockStationID -1 means it is carried by the ship; any other value
/// is the station where it is stored.
/// </summary>
[Serializable]
public class CargoItem
{
    public int itemType = 3; // 1 = weapon, 2 = equipment, 3 = item (goods), 4 = ship, 5 = crew member
    public int itemID;
    public int rarity = 1;
    public int qnt = 1;
    public float pricePaid;
    public int stockStationID = -1;
    public int shipLoadoutID = -1;
    public CI_Data extraData;

    public CargoItem Clone()
    {
        return (CargoItem)MemberwiseClone();
    }
}
