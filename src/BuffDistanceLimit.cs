using UnityEngine;

/// <summary>
/// Ends the buff when its target gets farther than maxDistance from the buff's owner.
/// </summary>
public class BuffDistanceLimit : MonoBehaviour {

    public float maxDistance = 50f;

    BuffControl control;

    void Update() {
        if (control == null) control = GetComponent<BuffControl>();
        if (control == null || !control.running || control.owner == null || control.Target == null) return;
        if (Vector3.Distance(control.owner.transform.position, control.Target.position) > maxDistance) {
            if (control.OwnerIsPlayer) {
                InfoPanelControl.inst.ShowWarning(Lang.Get(6, 52), 1, true); // "Too far from ship."
            }
            control.Expire();
        }
    }
}
