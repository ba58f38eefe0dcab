using UnityEngine;

/// <summary>
/// An unlock card of the side panel (Resources/UI/SidePanelPerk, made by SidePanelControl): it goes
/// after lifeTime seconds, as a pop-up does.
/// </summary>
public class SidePanelCard : MonoBehaviour {

    public float lifeTime = 8f;

    void Start() {
        Destroy(gameObject, lifeTime);
    }
}
