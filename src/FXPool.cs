using System;
using UnityEngine;

/// <summary>
/// Extend ObjectPoolSystem to allow custom instantiation
/// </summary>
[Serializable()]
public class FXPool : ObjectPoolSystem
{
    public ObjectType type;
    /// <summary>
    /// The rotation used is the identity, the same one the base pool uses when pre-creating clones.
    /// </summary>
    public GameObject GetPooledObject(Vector3 point, bool soundEnabled)
    {
        GameObject newFX = GetPooledObject(point, Quaternion.identity);
        // Throws if the prefab has no FXControl, and reached with null if the dequeued clone was
        // destroyed.
        newFX.GetComponent<FXControl>().Setup(this, soundEnabled);

        return newFX;
    }
}
