using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads models, prefabs, sprites, materials and sounds through Resources, once per path.
/// A path with no asset gives null (art types get the engine's placeholder).
/// </summary>
public static class ObjManager
{
    static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

    static T Get<T>(string path) where T : Object
    {
        Object obj;
        string key = typeof(T).Name + ":" + path;
        if (cache.TryGetValue(key, out obj) && obj != null)
        {
            return (T)obj;
        }

        T loaded = Resources.Load<T>(path);
        if (loaded == null)
        {
            Debug.LogWarning("ObjManager: nothing found at Resources/" + path);
            return null;
        }
        cache[key] = loaded;
        return loaded;
    }

    public static AudioClip GetAudio(string path)
    {
        return Get<AudioClip>(path);
    }

    public static Sprite GetSprite(string path)
    {
        return Get<Sprite>(path);
    }

    public static Material GetMaterial(string path)
    {
        return Get<Material>(path);
    }

    public static GameObject GetObj(string path)
    {
        return Get<GameObject>(path);
    }

    public static GameObject GetShip(string path)
    {
        return Get<GameObject>(path);
    }

    public static GameObject GetProj(string path)
    {
        return Get<GameObject>(path);
    }

    /// <summary>
    /// A laser beam asset (LaserBeam is a ScriptableObject).
    /// </summary>
    public static LaserBeam GetLaser(string path)
    {
        return Get<LaserBeam>(path);
    }
}
