using UnityEngine;

/// <summary>
/// Links a spawned object in the scene to the DriftingObject that remembers it in the current
/// sector.
/// </summary>
public class DriftingObjectControl : MonoBehaviour
{
    public DriftingObject driftObj;

    /// <summary>
    /// The object was taken or destroyed: the sector forgets it.
    /// </summary>
    public void RemoveFromMemory()
    {
        if (driftObj == null || GameData.data == null) return;
        TSector sector = GameData.data.GetCurrentSector();
        if (sector != null && sector.driftingObjects != null)
        {
            sector.driftingObjects.Remove(driftObj);
        }
        driftObj = null;
    }

    /// <summary>
    /// The player found it: it is no longer hidden, now or after a return.
    /// </summary>
    public void SetAsDetected()
    {
        if (driftObj != null) driftObj.hidden = false;
    }
}
