using System;
using UnityEngine;

/// <summary>
/// One equipment stack installed on a ship: catalogue id, rarity, how many and the key that
/// activates it. Kept in saves.
/// </summary>
[Serializable]
public class InstalledEquipment
{
    public int equipmentID;
    public int rarity;
    public int qnt;
    public KeyCode buttonCode;
}
