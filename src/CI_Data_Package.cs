using System;

/// <summary>
/// Extra data of a delivery package: the package number that the delivery quest refers to.
/// </summary>
[Serializable]
public class CI_Data_Package : CI_Data
{
    public int packageID;

    /// <summary>
    /// Every new package gets a fresh four-digit number.
    /// </summary>
    public CI_Data_Package()
    {
        packageID = GameData.itemRandom.Next(1000, 10000);
    }
}
