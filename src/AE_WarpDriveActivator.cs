/*
 * One-shot warp trigger. When turned on, it warps to the galaxy map's selected sector, or with
 * shift and an emergency warp effect to the nearest sector, if PlayerControl approves the jump;
 * otherwise it warns. Active is always cleared afterwards.
 */
using System;
using UnityEngine;

public class AE_WarpDriveActivator : ActiveEquipment
{
	// Verifica se tem alguma efeito na equipart que define se ela pode iniciar um salto de emergencia
	bool hasEmergencyWarp;

	public AE_WarpDriveActivator(Equipment equip)
	{
		this.hasEmergencyWarp = equip.effects.Find(e => e.type == (int)EffectType.EmergencyWarp) != null;
	}

    public override void ActivateDeactivate(bool shiftPressed, Transform target)
    {
        base.ActivateDeactivate(shiftPressed, target);
        if (active)
        {
            TSector sec;
			if (shiftPressed && hasEmergencyWarp)
			{
				sec = GameData.data.GetNearestSector();
				if (sec != null && PlayerControl.inst.CheckWarpTo(sec.realX, sec.realY) > 0)
				{
					GalaxyMap.instance.SelectSector(sec);
					GalaxyMap.instance.Warp();
				}
				else
				{
					ipc.ShowWarning(Lang.Get(6, 121), 1, true);
				}
			}
			else
			{
				sec = GalaxyMap.instance.GetSelectedSector();
				// The selected sector must differ from the current one, so pressing without a new
				// selection only warns.
				if (sec != null && sec != GameData.data.GetCurrentSector() && PlayerControl.inst.CheckWarpTo(sec.realX, sec.realY) > 0)
				{
					GalaxyMap.instance.Warp();
				}
				else {
					ipc.ShowWarning(Lang.Get(6, 118), 1, true); // "No sector selected."
				}
			}
        }
        active = false;
    }
}
