using UnityEngine;

/// <summary>
/// Makes one charge every taskTime seconds while the buff runs and puts it in the owner's charge
/// system. Warp charge generators pay each charge with warp distance (warpChargeExpendedMod per
/// charge). The buff expires when the charges are full or there is nothing left to pay with.
/// </summary>
public class BuffChargeGenerator : MonoBehaviour {

    public ChargeType chargeType;
    [Tooltip("Seconds per charge")] public float taskTime = 5f;
    [HideInInspector] public BuffIconControl buffIcon;
    public bool expendWarpCharge;
    public float warpChargeExpendedMod = 1f;

    BuffControl control;
    float count;

    ChargeSystem Charges {
        get {
            if (control.owner == null || chargeType != ChargeType.Flux) return null;
            return control.owner.fluxChargeSys;
        }
    }

    void Update() {
        if (control == null) control = GetComponent<BuffControl>();
        if (control == null || !control.running) {
            count = 0;
            return;
        }
        ChargeSystem charges = Charges;
        if (charges == null) return;
        if (!charges.CanAddCharges()) {
            control.Expire();
            return;
        }
        count += Time.deltaTime;
        if (count < taskTime) return;
        count = 0;

        if (expendWarpCharge) {
            ShipStats stats = control.owner.stats;
            if (stats.warpDistance < warpChargeExpendedMod) {
                if (control.OwnerIsPlayer) {
                    InfoPanelControl.inst.ShowWarning(Lang.Get(0, 121), 1); // "No more warp distance available."
                }
                control.Expire();
                return;
            }
            stats.warpDistance -= warpChargeExpendedMod;
        }
        charges.AddCharge();
        if (buffIcon != null && control.activeEquipment != null && control.activeEquipment.equipment != null) {
            buffIcon.UpdateInfo(control.activeEquipment.equipment.GetNameModified(control.activeEquipment.rarity, 1), charges.charges.ToString("0"), taskTime);
        }
        if (!charges.CanAddCharges()) {
            control.Expire();
        }
    }
}
