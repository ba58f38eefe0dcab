/*
 * Base for equipment a ship switches on and off. The static factory builds the subclass for the
 * equipment's active index, fills in owner, equipment, rarity, quantity and key, registers it on
 * the ship, then calls AfterConstructor. ActivateDeactivate flips the flag and runs the
 * AfterActivate or AfterDeactivate hook. Saving records or removes the on state per active index.
 * Buff icons are created once and removed on deactivation or uninstall.
 */
using UnityEngine;

public class ActiveEquipment // The equipment activated when H is pressed
{
    public int id;
    public int rarity;
    public bool active;
    public SpaceShip ss; // Just the owner of this active equipment, so we don't need to pass it as a parameter later
    public Equipment equipment;
    public int qnt;
    public KeyCode key;
    public bool isPlayer;

	[Tooltip("Keep active when warping or save/load?")]
	public bool saveState;

    public BuffIconControl buffIconControl;
    public BuffIconControl cooldownIconControl;
    [Tooltip("Save cooldown when changing gear, warping or save/load, to ID:")]
    public int saveCooldownID = -1;

    /// <summary>
    /// When false, AE_BuffBased ignores presses made while active.
    /// </summary>
    public bool canTurnOff = true;

    /// <summary>
    /// Each override here returns isPlayer, so only the player's ship gets buff icons.
    /// </summary>
    protected virtual bool showBuffIcon { get { return false; } }

    protected InfoPanelControl ipc { get { return InfoPanelControl.inst; } }

    /// <summary>
    /// Subclasses call this first and then read active to see which way it went; the hooks run
    /// before the saved state changes.
    /// </summary>
    public virtual void ActivateDeactivate(bool shiftPressed, Transform target = null)
    {
        active = !active;
        if (active)
        {
            if (isPlayer) SoundSys.PlaySound(SoundID.Activate);
            this.AfterActivate();
            // Passive buffs have no equipment to key a saved state by.
            if (equipment != null) this.SaveState();
        }
        else
        {
            if (isPlayer) SoundSys.PlaySound(SoundID.Deactivate);
            this.AfterDeactivate();
            if (equipment != null) this.RemoveSaveState();
        }
    }

    public virtual void Uninstall()
    {
        DisableBuffIcon();
    }

    public static ActiveEquipment AddActivatedEquipment(Equipment equipment, SpaceShip ss, KeyCode key, int rarity, int qnt = 1)
    {
        // Fallback when the index matches no case: a plain instance that only toggles and plays
        // sounds.
        ActiveEquipment act = new ActiveEquipment();
        // Requires at least one effect; each value is scaled by ItemDB's rarity modifier for that
        // effect's mod.
        float effectMod = equipment.effects[0].mod;
        float effectValue = equipment.effects[0].value * ItemDB.GetRarityMod(rarity, equipment.rarityMod, effectMod);
        // The second and third values stay 0 when the equipment has fewer effects.
        float effectValue2 = 0;
        float effectValue3 = 0;
        if (equipment.effects.Count > 1)
        {
            effectMod = equipment.effects[1].mod;
            effectValue2 = equipment.effects[1].value * ItemDB.GetRarityMod(rarity, equipment.rarityMod, effectMod);
        }
        if (equipment.effects.Count > 2)
        {
            effectMod = equipment.effects[2].mod;
            effectValue3 = equipment.effects[2].value * ItemDB.GetRarityMod(rarity, equipment.rarityMod, effectMod);
        }
        switch (equipment.activeEquipmentIndex)
        {
            case 1: act = new AE_Spotlight(ss); break;
            case 2: act = new AE_Drone(1, ss, equipment, qnt); break;
            case 3: act = new AE_Drone(2, ss, equipment, qnt); break;
            case 4: act = new AE_AutoRepair(effectValue); break;
            case 5: act = new AE_Capacitor(effectValue, ss.GetComponent<CargoSystem>()); break;
            case 6: act = new AE_Heatsink(effectValue); break;
            case 7: act = new AE_TractorBeam(effectValue, ss); break;
            case 8: act = new AE_CloakingDevice(effectValue, effectValue2, ss); break;
            case 9: act = new AE_Refinery((int)effectValue, (int)effectValue2); break;
            case 10: act = new AE_WeaponStabilizer(); break;
            case 11: act = new AE_ChargeGenerator(effectValue, ss); break;
            case 12: act = new AE_WarpChargeGenerator(effectValue, ss); break;
            case 13: act = new AE_CollectorBeam(effectValue, effectValue2, qnt, ss); break;
            case 14: act = new AE_EnergyBarrier(effectValue, effectValue2, effectValue3, ss); break;
            case 15: act = new AE_TurboRefinery((int)effectValue, (int)effectValue2); break;
            case 16: act = new AE_Lootfilter(); break;
            case 17: act = new AE_DroneDetonator(); break;
            case 18: act = new AE_WarpDriveActivator(equipment); break;
        }
        // These are assigned only after the constructor, so subclasses defer work that needs them
        // to AfterConstructor or first activation.
        act.id = equipment.id;
        act.rarity = rarity;
        act.key = key;
        act.ss = ss;
        // Player status comes from the ship's tag.
        act.isPlayer = ss != null && ss.CompareTag("Player");
        act.equipment = equipment;
        act.qnt = qnt;
        ss.activeEquips.Add(act);

        // Runs after registration, so overrides such as AE_Drone's see key, quantity and ship.
        act.AfterConstructor();

        return act;
    }

    public virtual void AfterConstructor() { }

    public virtual void AfterActivate()
    {
        this.ShowBuffIconGO(string.Empty, 0);
    }

    public virtual void ShowBuffIconGO(string stringToShow, float countdown)
    {
        // Creates the icon only once; while one exists, later calls change nothing.
        if (this.showBuffIcon && this.equipment != null && this.buffIconControl == null)
        {
            string equipmentString = EquipmentDB.GetEquipmentString(this.equipment.id, rarity, this.ss.shipClass, false);
            this.buffIconControl = BuffIcons.AddBuff(this.equipment.sprite, 0, equipmentString, stringToShow, countdown, true);
        }
    }

    public virtual void AfterDeactivate()
    {
        DisableBuffIcon();
    }

    public virtual void AfterShipUpdate() { }

    /// <summary>
    /// Removes and forgets the icon so the next activation creates a fresh one.
    /// </summary>
    private void DisableBuffIcon()
    {
        if (showBuffIcon && buffIconControl != null)
        {
            BuffIcons.RemoveBuff(buffIconControl, true);
            this.buffIconControl = null;
        }
    }

	/// <summary>
	/// Keyed by active index, so two pieces with the same index share one saved entry; only
	/// equipment with saveState set records anything.
	/// </summary>
	public void SaveState()
	{
		if (saveState && ss != null)
		{
			ss.shipData.SaveAEState(this.equipment.activeEquipmentIndex);
		}
	}

	public void RemoveSaveState()
	{
		if (saveState && ss != null)
		{
			ss.shipData.RemoveAEState(this.equipment.activeEquipmentIndex);
		}
	}

    /// <summary>
    /// AI default is never to activate; subclasses decide from ship or character state.
    /// </summary>
    public virtual bool ShouldBeActivated(AIControl aiControl)
    {
        return false;
    }
}
