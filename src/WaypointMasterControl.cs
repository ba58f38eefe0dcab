/*
 * Spawns one arrow per tracked target as a child of this object, tinted by typeColors, and keeps
 * each target and arrow as a pair. Once a second, Update walks the pairs and drops those whose
 * target or arrow is destroyed. It also destroys an arrow that is still alive when its target is
 * gone.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holder of the waypoint arrows around the minimap. Arrows whose target is gone are removed.
/// </summary>
public class WaypointMasterControl : MonoBehaviour
{
    public GameObject waypointArrowPrefab;

    /// <summary>
    /// Arrow colour per icon type: 0 arrow, 1 item, 2 crystal, 3 relic, 4 ship, 5 escape pod.
    /// </summary>
    public Color[] typeColors = new Color[] {
        Color.white,
        new Color(0.85f, 0.85f, 0.85f),
        new Color(0.3f, 0.9f, 1f),
        new Color(1f, 0.85f, 0.2f),
        new Color(0.7f, 0.7f, 0.7f),
        new Color(0.3f, 1f, 0.4f)
    };

    readonly List<KeyValuePair<Transform, WaypointArrowControl>> arrows = new List<KeyValuePair<Transform, WaypointArrowControl>>();
    float cleanCount = 1f;

    void Awake()
    {
        if (waypointArrowPrefab == null)
        {
            // Falls back to a prefab loaded through ObjManager when none is set. If that also
            // fails, AddCollectibleIcon returns null.
            waypointArrowPrefab = ObjManager.GetObj("UI/WaypointArrow");
        }
    }

    public WaypointArrowControl AddCollectibleIcon(Transform target, int type)
    {
        if (waypointArrowPrefab == null || target == null)
        {
            return null;
        }
        if (type < 0 || type >= typeColors.Length)
        {
            // An unknown type is shown with the type 1 colour and passed on to Setup as 1.
            type = 1;
        }

        GameObject go = Instantiate(waypointArrowPrefab, transform);
        // Activated in case the prefab is stored inactive.
        go.SetActive(true);
        WaypointArrowControl arrow = go.GetComponent<WaypointArrowControl>();
        arrow.Setup(target, typeColors[type], type);
        arrows.Add(new KeyValuePair<Transform, WaypointArrowControl>(target, arrow));
        return arrow;
    }

    void Update()
    {
        cleanCount -= Time.deltaTime;
        if (cleanCount > 0) return;
        cleanCount = 1f;

        for (int i = arrows.Count - 1; i >= 0; i--)
        {
            // Unity's == null also holds for destroyed objects, so a target destroyed elsewhere
            // lands here.
            if (arrows[i].Key == null || arrows[i].Value == null)
            {
                if (arrows[i].Value != null)
                {
                    Destroy(arrows[i].Value.gameObject);
                }
                arrows.RemoveAt(i);
            }
        }
    }
}
