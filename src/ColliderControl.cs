using UnityEngine;

/// <summary>
/// Sits on an extra collider (tagged "Collider") of a bigger object and points hits on it back to
/// the entity that owns it.
/// </summary>
public class ColliderControl : MonoBehaviour {

    public Entity ownerEntity;

    void Awake() {
        // Unset in the prefab: the owner is the nearest entity up the hierarchy.
        if (ownerEntity == null && transform.parent != null) {
            ownerEntity = transform.parent.GetComponentInParent<Entity>();
        }
    }
}
