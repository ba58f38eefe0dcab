using System;
using UnityEngine;

/// <summary>
/// Extend ObjectPoolSystem to allow custom instantiation
/// </summary>
[Serializable()]
public class FloatingTextPool : ObjectPoolSystem
{
    /// <summary>
    /// Unlike the base pool, clones go under the caller's parent while in use and return to
    /// objGroup when pooled.
    /// </summary>
    public GameObject GetPooledObjectOnParent(Vector3 point, Transform parent)
    {
        GameObject newObj;

        //check if the queue has count 0 for failsafe reasons.
        if (pool.Count == 0) //it will create a new instace if there is none.
        {
            // A fresh clone is created directly under the requested parent at the given world
            // point.
            newObj = GameObject.Instantiate(objToSpawn, point, Quaternion.identity, parent);
        }
        else // we dequeue
        {
            newObj = pool.Dequeue();
            
            if (newObj == null || newObj.transform == null)
            {
                return null;
            }

            // Reparented first, so the clone sits at the world point under the new parent.
            newObj.transform.SetParent(parent, false);
            newObj.transform.position = point;
        }

        return newObj;
    }

    public override void AddPooledObject(GameObject obj)
    {
        // Local transform values are kept on the way back, so the clone moves relative to
        // objGroup.
        obj.transform.SetParent(objGroup, false);
        pool.Enqueue(obj);
    }
}
