using System;

/// <summary>
/// Extra data of a blueprint item (item 54): which weapon, equipment, item or ship it teaches.
/// </summary>
[Serializable]
public class CI_Data_Blueprint : CI_Data
{
    public int itemType;
    public int itemID;

    [NonSerialized]
    private GenericCargoItem cachedGenItem;

    public override GenericCargoItem genItem {
        get {
            if (cachedGenItem == null) {
                cachedGenItem = new GenericCargoItem(itemType, itemID, 1);
            }
            return cachedGenItem;
        }
    }
}
