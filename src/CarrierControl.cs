using UnityEngine;

/// <summary>
/// Hangar of a carrier ship (a model with hangar ship space). Keeps where fleet ships launch and
/// land (the model's "Hangar" child, else the ship) and how much fleet space it has.
/// Added and set up by the ship when its model has a hangar, removed when it has none.
/// </summary>
public class CarrierControl : MonoBehaviour {

    public Transform hangar;
    [Tooltip("Fleet space of the hangar")] public float capacity;

    /// <summary>
    /// Binds the hangar to the ship's current model: its "Hangar" point, else the ship itself.
    /// Runs on every refit, so a new model replaces the old model's hangar point.
    /// </summary>
    public void Setup(SpaceShip ss, ShipModelData data, bool newCC) {
        capacity = data.hangarShipSpace;
        Transform modelHangar = null;
        Transform models = ss.transform.Find("ShipModel");
        if (models != null && models.childCount > 0) {
            // The newest model is the last child; old ones wait for their end-of-frame destroy.
            modelHangar = models.GetChild(models.childCount - 1).Find("Hangar");
        }
        hangar = modelHangar != null ? modelHangar : ss.transform;
    }
}
