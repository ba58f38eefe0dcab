/*
 * One-shot equipment: each activation consumes the required cargo item and adds energy capped at
 * the ship's base energy, then clears the active flag so the next press fires again. Without the
 * item it turns off and warns the player.
 */
using UnityEngine;

public class AE_Capacitor : ActiveEquipment
{
    float energyGenerated;
    CargoSystem ssCargoSystem;

    public AE_Capacitor(float newEnergyGenerated, CargoSystem cs)
    {
        this.energyGenerated = newEnergyGenerated;
        this.ssCargoSystem = cs;
    }

    public override void ActivateDeactivate(bool shiftPressed, Transform target)
    {
        base.ActivateDeactivate(shiftPressed, target);
        if (active)
        {
            if (!ssCargoSystem.ConsumeItemVerified(3, this.equipment.requiredItemID, this.equipment.requiredQnt))
            {
                this.active = false;
                InfoPanelControl.inst.ShowWarning("<b>" + ItemDB.GetItem(this.equipment.requiredItemID).itemName + "</b> " + Lang.Get(6, 0) + "!", 1, true);
				return;
            }
            if (isPlayer) SoundSys.PlaySound(SoundID.Capacitor, true);
            ss.stats.currEnergy += energyGenerated;
            // Clamp example: base 100, current 90, generated 25 gives 115, stored as 100.
            if (ss.stats.currEnergy > ss.stats.baseEnergy) ss.stats.currEnergy = ss.stats.baseEnergy;

            active = false;
        }
    }
}
