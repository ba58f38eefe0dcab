using System;
using UnityEngine;

/// <summary>
/// Key and rarity of a built-in (character-given) active equipment on one ship. Kept in saves.
/// </summary>
[Serializable]
public class BuiltInEquipmentData
{
    public int equipmentID;
    public KeyCode key;
    public int rarity = 1;
}
