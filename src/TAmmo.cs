using System;

/// <summary>
/// Ammunition a weapon uses per shot: the cargo item and how many of it. itemID -1 means no ammo.
/// </summary>
[Serializable]
public class TAmmo
{
    public int itemID = -1;
    public int qnt;
}
