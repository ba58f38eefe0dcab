using UnityEngine;

/// <summary>
/// Changes the buff owner's energy by energyChange per second while the buff runs (negative: the
/// equipment's running cost). When the owner can no longer pay, the buff expires.
/// </summary>
public class BuffEnergyChange : MonoBehaviour {

    [Tooltip("Energy per second; negative drains")] public float energyChange;

    const float tick = 0.5f;

    BuffControl control;
    float count;

    void Update() {
        if (control == null) control = GetComponent<BuffControl>();
        if (control == null || !control.running || control.owner == null || control.owner.stats == null) {
            count = 0;
            return;
        }
        count += Time.deltaTime;
        if (count < tick) return;

        ShipStats stats = control.owner.stats;
        float change = energyChange * count;
        count = 0;
        if (change < 0 && stats.currEnergy + change < 0) {
            if (control.OwnerIsPlayer) {
                InfoPanelControl.inst.ShowWarning(Lang.Get(6, 45), 1); // "You don't have enough energy."
            }
            control.Expire();
            return;
        }
        stats.currEnergy = Mathf.Min(stats.currEnergy + change, stats.baseEnergy);
    }
}
