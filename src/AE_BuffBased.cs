using UnityEngine;

/// <summary>
/// Equipment whose effect is a spawned buff object, with start cost, flux charge cost, cooldown,
/// target and distance checks.
/// </summary>
public class AE_BuffBased : ActiveEquipment
{
    protected GameObject buffGO;
    protected bool targetIsSelf;
    protected bool noTargetIsSelf;
    protected float startEnergyCost;
    protected int fluxChargesCost;
    protected float cooldownTime;
    protected float timeDeactivated;
    /// <summary>
    /// Negative once the cooldown has passed; e.g. 30 s cooldown, 12 s after turning off gives 18.
    /// </summary>
    public float cooldownRemaining
    {
        get { return this.cooldownTime - (Time.time - this.timeDeactivated); }
    }

    public virtual GameObject GetBaseBuffGO { get { return equipment.buff; } }
    public virtual GameObject GetCurrBuffGO { get { return buffGO; } }

    /// <summary>
    /// Restores a saved cooldown by backdating timeDeactivated so cooldownRemaining equals the
    /// saved value.
    /// </summary>
    public override void AfterConstructor()
    {
        if (saveCooldownID >= 0)
        {
			this.timeDeactivated = Time.time - cooldownTime + ss.shipData.GetAECooldown(saveCooldownID);
        }

		if (cooldownTime > 2 && cooldownRemaining > 0)
		{
			this.ShowCooldownIcon();
		}
    }

    /// <summary>
    /// Saves the remaining cooldown only while its icon exists, which needs a player and a cooldown
    /// above 2 s.
    /// </summary>
    public override void Uninstall()
    {
        base.Uninstall();

        // If there is a cooldown icon, add it to cooldown    
        if (this.cooldownIconControl != null)
        {
            BuffIcons.RemoveBuff(cooldownIconControl, true);
            this.cooldownIconControl = null;

            // Add to save
            if (saveCooldownID >= 0)
            {
                ss.shipData.SaveAECooldown(saveCooldownID, this.cooldownRemaining);
            }           
        }

        // Remove buff
        if (buffGO != null)
        {
            buffGO.GetComponent<BuffControl>().Terminate(true);
        }
    }
    protected virtual bool AfterInstantiateBuffGO() { return true; }
    protected virtual bool AfterSetup(bool shiftPressed) { return true; }

    /// <summary>
    /// Cost scales with ship class, rarity, quantity and modifier; it is paid once on turning on.
    /// </summary>
    protected void AddStartEnergyCost(float modifier)
    {
        this.startEnergyCost = this.equipment.EnergyCost(ss.shipClass, rarity) * this.qnt * modifier;
    }

    /// <summary>
    /// Sets a continuous drain on the buff; needs buffGO to exist already.
    /// </summary>
    protected float AddEnergyChange(float modifier)
    {
        float energyCost = this.equipment.EnergyCost(ss.shipClass, rarity) * this.qnt * modifier;
        buffGO.GetComponent<BuffEnergyChange>().energyChange = -energyCost;
        return energyCost;
    }

    /// <summary>
    /// Only buffs with a BuffDistanceLimit component enforce a range.
    /// </summary>
    protected virtual bool ValidDistance(Transform target)
    {
        // Distance check
        BuffDistanceLimit distanceLimit = this.GetBaseBuffGO.GetComponent<BuffDistanceLimit>();
        // If it requires distance limit component, check distance
        if (distanceLimit)
        {
            float dist = distanceLimit.maxDistance;
            Debug.Log(dist);
            if (Vector3.Distance(ss.transform.position, target.position) > dist)
            {
                ipc.ShowWarning(Lang.Get(6, 52), 1, true); // "Too far from ship."
                return false;
            }
        }

        return true;
    }

    protected virtual bool ConsumedRequiredItem()
    {
        // Consume required item. If no item, turn off equip
        if (!ss.GetComponent<CargoSystem>().ConsumeItemVerified(3, this.equipment.requiredItemID, this.equipment.requiredQnt))
        {
            this.active = false;
            InfoPanelControl.inst.ShowWarning("<b>" + ItemDB.GetItem(this.equipment.requiredItemID).itemName + "</b> " + Lang.Get(6, 0) + "!", 1, true);
            this.active = false;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks run in order: cooldown, start energy, flux charges, target, distance, required item.
    /// Energy is taken before later checks, so a later failure still costs it.
    /// </summary>
    public override void ActivateDeactivate(bool shiftPressed, Transform target = null)
    {
        if (!this.active)
        {
            // if it has cooldown, show error and return
            if (this.cooldownTime > 0)
            {
                if (this.cooldownRemaining > 0)
                {
                    ipc.ShowWarning(Lang.Get(6, 84), 1); // "Equipment recharging!"
                    return;
                } 
                // else, cooldown finished                
            }

            // If you want to spend tokens/charges to activate
            if (this.startEnergyCost != 0)
            {
                // Check if has enough energy
                if (ss.stats.currEnergy < this.startEnergyCost)
                {
                    ipc.ShowWarning(Lang.Get(6, 45), 1); // "You don't have enough energy."
                    return;
                }
                else ss.stats.currEnergy -= this.startEnergyCost;
            }
            if (this.fluxChargesCost > 0)
            {
                // Check if has enough weapon charges
                if (!ss.fluxChargeSys.ExpendNCharges(this.fluxChargesCost)) // If returns false because don't have an available charge.
                {
                    ipc.ShowWarning(Lang.Get(6, 99, Lang.Get(5,342)), 1, true); //"Cannot activate again because {Flux} needs to be charged first!"
                    return;
                }
            }
        } 
        else
        {
            // Equipment with canTurnOff false ignores deactivation requests.
            if (!canTurnOff) return;
        }

        if (targetIsSelf) target = ss.transform;
        if (target == null)
        {
            if (noTargetIsSelf) target = ss.transform;
            else if (!active) return;
        }

        if (!active)
        {
            // If ss != target, validate distance
            if (target != ss.transform && target != null)
            {
                if (!ValidDistance(target)) return;
            }            

            // Check if there's a required item that's not in the cargo
            if (this.equipment != null && this.equipment.requiredItemID >= 0)
            {
                if (!ConsumedRequiredItem()) return;
            }
        }

        base.ActivateDeactivate(shiftPressed, target);
        if (active)
        {
            // BuffGO has not been declared, so declare it and setup
            if (buffGO == null)
            {
                // The buff object is made once and reused, re-parented when the target changes.
                InstantiateBuffGO(target);
            }
            else
            {
                if (buffGO.transform.parent != target)
                {
                    buffGO.transform.SetParent(target, false);
                    buffGO.GetComponent<BuffControl>().Setup();
                }                
            }

            // A false result leaves the equipment active without calling Begin.
            if (!AfterSetup(shiftPressed)) return; // For buffs that need more stuff, like scanner
            buffGO.GetComponent<BuffControl>().Begin();
        }
        else
        {
            if (buffGO != null)
            {
                buffGO.GetComponent<BuffControl>().End();
            }
        }
    }

    /// <summary>
    /// owner and activeEquipment are set before the subclass hook, and Setup runs after it so it
    /// sees configured values.
    /// </summary>
    public void InstantiateBuffGO(Transform parentTrans)
    {
        this.buffGO = GameObject.Instantiate(GetBaseBuffGO, parentTrans);
        this.buffGO.GetComponent<BuffControl>().owner = this.ss;
        this.buffGO.GetComponent<BuffControl>().activeEquipment = this;
        this.AfterInstantiateBuffGO();
        this.buffGO.GetComponent<BuffControl>().Setup();
    }

    public override void AfterDeactivate()
    {
        base.AfterDeactivate();

        // The cooldown starts when turned off, not when turned on.
        if (cooldownTime > 0)
        {
            this.timeDeactivated = Time.time;
            this.ShowCooldownIcon();
        }
    }

    public virtual void ShowCooldownIcon()
    {
        // Cooldowns of 2 s or less get no icon.
        if (this.isPlayer && this.cooldownTime > 2) // Only show cooldowns for lengthy skills. 2 (in s) is a good number, so short cooldowns on spotlights, etc. won't show.
        {
            float remainingTime = this.cooldownRemaining;
            string name = this.equipment.GetNameModified(this.rarity, 1);
            if (this.cooldownIconControl == null) this.cooldownIconControl = BuffIcons.AddBuff(this.equipment.sprite, 1, name, remainingTime.ToString("0"), remainingTime, true);
            else this.cooldownIconControl.UpdateInfo(name, remainingTime.ToString("0"), remainingTime);
        }
    }
}
