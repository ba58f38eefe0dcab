using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Serializable class which will be used as container for a reusable object pool.
/// </summary>
[Serializable()]
public class ObjectPoolSystem
{
    /// <summary>
    /// Must be set before any clone is made, since every instantiate path copies this object.
    /// </summary>
    public GameObject objToSpawn;             //Object which will be cloned.

    [HideInInspector]
    public Transform objGroup;               //Group in which spawned clones will be placed.

    /// <summary>
    /// Only a field here; nothing in this class reads it, so callers decide how many times to call
    /// PreInstantiateObject.
    /// </summary>
    public int preInstances = 20;            //Number of Pre instantiated clones in pool
    protected Queue<GameObject> pool;          //Reusable clones are places in here.

    /// <summary>
    /// Use to check if the pool is ready to use.
    /// </summary>
    public bool Initialized
    {
        // A pool counts as ready once Setup has created the queue; ClearPool empties it but leaves
        // it ready.
        get { return pool != null; }
    }

    /// <summary>
    /// Call to setup ObjectPoolSystem.
    /// </summary>
    /// <param name="newGroup">Group in which spawned clones will be placed.</param>
    public void Setup(Transform newGroup)
    {
        // Calling Setup again drops the queued references without destroying those clones, which
        // stay in the scene.
        if (pool != null)
        {
            pool.Clear();
        }
        else
        {
            pool = new Queue<GameObject>();
        }

        objGroup = newGroup;
    }

    public void ClearPool()
    {
        if (pool != null)
            pool.Clear();
    }

    /// <summary>
    /// Create an clone and place it inside the pool list.
    /// </summary>
    public virtual void PreInstantiateObject()
    {
        //Instantiate without rotation values and inside objGroup.
        GameObject newObj = GameObject.Instantiate(objToSpawn, Vector3.zero, Quaternion.identity, objGroup);
        //Once cloned add it to the pool queue.
        pool.Enqueue(newObj);

        //When added to the queue we set SetActive equal to false effectively making it hidden.
        newObj.SetActive(false);
    }

    /// <summary>
    /// Dequeue a fresh clone and return it to the user.
    /// If the user does not place the clone back into the queue
    /// it will never be recalled into the queue
    /// unless a custom function is implemented.
    /// </summary>
    /// <returns>Fresh clone of objToSpawn</returns>
    public virtual GameObject GetPooledObject(Vector3 position, Quaternion rotation)
    {
        // When the queue is empty a new clone is made at the given pose, so the pool grows on
        // demand instead of failing.
        GameObject newObj;

        //check if the queue has count 0 for failsafe reasons.
        if (pool.Count == 0) //it will create a new instace if there is none.
        {
            newObj = GameObject.Instantiate(objToSpawn, position, rotation, objGroup);
        }
        else // we dequeue
        {
            newObj = pool.Dequeue();

            // A clone destroyed while queued reads as null in Unity; it is already dequeued and
            // the caller gets null rather than a retry.
            if (newObj == null || newObj.transform == null)
            {
                return null;
            }

            // Only the transform is reset here; the clone stays inactive, so the caller must
            // activate it.
            newObj.transform.SetPositionAndRotation(position, rotation);
        }

        return newObj;
    }

    /// <summary>
    /// Add an object back into the pool.
    /// </summary>
    /// <param name="obj">Object to be reused.</param>
    public virtual void AddPooledObject(GameObject obj)
    {        
        // No duplicate or null check, so returning the same object twice lets two callers receive
        // it later.
        pool.Enqueue(obj);
    }
}
