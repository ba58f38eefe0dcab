using UnityEngine;

/// <summary>
/// Marks an object whose motion is driven by its own scripts or prefab setup (for example a
/// towed or drifting object), so spawn code such as Collectible leaves its rotation alone.
/// </summary>
public class MovingObject : MonoBehaviour {
}
