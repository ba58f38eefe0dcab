using System;
using UnityEngine;

/// <summary>
/// Extend ObjectPoolSystem to allow custom instantiation
/// </summary>
[Serializable()]
public class ProjPool : ObjectPoolSystem
{
    public string projectileName;
    /// <summary>
    /// Setup runs here, so the pool is ready straight after construction, with no separate Setup
    /// call needed.
    /// </summary>
    public ProjPool(string newName, GameObject newObj, Transform group)
    {
        this.projectileName = newName;
        this.objToSpawn = newObj;
        Setup(group);
    }

    public override void PreInstantiateObject()
    {
        //Instantiate without rotation values and inside objGroup.
        GameObject newObj = GameObject.Instantiate(objToSpawn, Vector3.zero, Quaternion.identity, objGroup);
        // Each clone is linked to this pool before queueing, on both creation paths, presumably so
        // ProjectileControl can return it.
        newObj.GetComponent<ProjectileControl>().Setup(this);
        //Once cloned add it to the pool queue.
        pool.Enqueue(newObj);

        //When added to the queue we set SetActive equal to false effectively making it hidden.
        newObj.SetActive(false);
    }
    
    /// <summary>
    /// Unlike the base version, there is no check for destroyed clones, so a clone destroyed while
    /// queued throws here.
    /// </summary>
    public override GameObject GetPooledObject(Vector3 position, Quaternion rotation)
    {
        GameObject newObj;

        //check if the queue has count 0 for failsafe reasons.
        if (pool.Count == 0) //it will create a new instace if there is none.
        {
            newObj = GameObject.Instantiate(objToSpawn, position, rotation, objGroup);

            // Setup happens only for new clones; reused ones keep the link they got when first
            // created.
            newObj.GetComponent<ProjectileControl>().Setup(this);
        }
        else // we dequeue
        {
            newObj = pool.Dequeue();
            // The dequeued clone stays inactive; the caller has to activate it.
            newObj.transform.SetPositionAndRotation(position, rotation);
        }

        return newObj;
    }
}
