using UnityEngine;

/// <summary>
/// Sits on the root of each ship model prefab and holds the model's data.
/// </summary>
public class ShipModel : MonoBehaviour
{
    public ShipModelData data;
}
