using System;

/// <summary>
/// A character escorting the player (PlayerCharacter.mercenaries), saved with its ship.
/// </summary>
[Serializable]
public class AIMercenaryCharacter : AICharacter
{
    /// <summary>
    /// Name of the predefined character Sam Holo.
    /// </summary>
    public const string SamHoloName = "Sam Holo";

    /// <summary>
    /// Carried in the hangar of the player's carrier instead of flying.
    /// </summary>
    public bool hangarDocked;
    public int sectorIndex;
    public bool emergencyWarpReady = true;
    /// <summary>
    /// Index in Predefinitions.Characters, -1 for a generated character (GetCharacterIndex).
    /// </summary>
    public int Ind = -1;

    public bool IsSamHolo
    {
        get { return name == SamHoloName; }
    }

    public ShipModelData ModelData()
    {
        return ShipDB.GetModel(shipData.shipModelID);
    }

    /// <summary>
    /// Finds this character among the predefined ones by name and portrait and stores the index
    /// in Ind.
    /// </summary>
    public int GetCharacterIndex()
    {
        Ind = -1;
        AICharacter[] predefined = GameManager.predefinitions.Characters;
        for (int i = 0; i < predefined.Length; i++)
        {
            if (predefined[i] != null && predefined[i].name == name && predefined[i].imgIndex == imgIndex)
            {
                Ind = i;
                break;
            }
        }
        return Ind;
    }
}
