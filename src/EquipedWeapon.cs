using System;
using UnityEngine;

/// <summary>
/// A weapon mounted on a ship: index into GameDataInfo.weaponList, the weapon slot it sits on,
/// its fire key and rarity. Kept in saves.
/// </summary>
[Serializable]
public class EquipedWeapon
{
    public int weaponIndex;
    public sbyte slotIndex;
    public KeyCode key;
    public int rarity = 1;
}
