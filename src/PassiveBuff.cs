/*
 * Defines always-on buffs attached to a ship, together with the player's icons for them.
 * AddPassiveBuff picks a subclass by id, fills the shared fields, adds the buff to the ship's
 * passiveBuffs list and only then calls AfterConstructor. Subclasses supply the prefab, localized
 * name, description and sprite. The base class turns these into a tooltip and shows buff and
 * cooldown icons only for the player's ship. The file also holds Predefinitions, an asset of lists
 * set in the inspector.
 */
using UnityEngine;

public class PassiveBuff : AE_BuffBased 
{
    /// <summary>
    /// Icons appear only for the player's ship.
    /// </summary>
    protected override bool showBuffIcon
    {
        get
        {
            return isPlayer;
        }
    }
    protected virtual string BuffName
    {
        get { return "Passive Buff - No Name"; }
    }

    protected virtual string BuffDescription
    {
        get { return "Description..."; }
    }

    protected virtual Sprite BuffImage
    {
        get { return ObjManager.GetSprite("Sprites/engrenagem"); }
    }

    string NameAndDescription
    {
        get { return ColorSys.cyan + "<b>" + BuffName + "</b></color>\n\n" + BuffDescription; }
    }
    /// <summary>
    /// Ids 1 to 3 give a subclass, and any other id keeps the plain PassiveBuff. The fields are set
    /// after construction, so constructors cannot read ss or id, which is why PB_DebrisCamouflage
    /// takes the ship as an argument.
    /// </summary>
    public static PassiveBuff AddPassiveBuff(int id, SpaceShip ss, int qnt = 1)
    {
        PassiveBuff pb = new PassiveBuff();
        switch (id)
        {
            case 1: pb = new PB_DebrisCamouflage(ss); break;
            case 2: pb = new PB_ScavengersWit(); break;
            case 3: pb = new PB_GearCharges(); break;            
        }
        pb.id = id;
        pb.ss = ss;
        // Player status comes from the GameObject tag.
        pb.isPlayer = (ss != null) && ss.CompareTag("Player");
        pb.qnt = qnt;
        
        ss.passiveBuffs.Add(pb);
        pb.AfterConstructor();
        return pb;
    }

    protected override bool AfterInstantiateBuffGO()
    {
        // The stack count is shown only when it is above 1, and the icon starts still.
        ShowBuffIconGO((qnt > 1) ? qnt.ToString("0") : string.Empty, 0);
        if (buffIconControl)
        {
            buffIconControl.SetAnimated(false);
        }
        return base.AfterInstantiateBuffGO();
    }
    /// <summary>
    /// Creates the icon in slot 0 the first time; afterwards it updates the icon's text and
    /// animates it.
    /// </summary>
    public override void ShowBuffIconGO(string stringToShow, float countdown)
    {
        string tooltip = NameAndDescription;
        if (showBuffIcon)
        {
            if (buffIconControl == null)
            {
                buffIconControl = BuffIcons.AddBuff(BuffImage, 0, tooltip, stringToShow, countdown, true);
            }
            else
            {
                buffIconControl.UpdateInfo(tooltip, stringToShow, countdown);
                buffIconControl.SetAnimated(true);
            }
        }
    }

    

    /// <summary>
    /// With a cooldown, the deactivation time is stored before the cooldown icon is shown. An
    /// existing buff icon is cleared and stops animating.
    /// </summary>
    public override void AfterDeactivate()
    {
        if (cooldownTime > 0)
        {
            timeDeactivated = Time.time;
            ShowCooldownIcon();
        }
        if (buffIconControl != null)
        {
            ShowBuffIconGO(string.Empty, 0);
            buffIconControl.SetAnimated(false);
        }

    }

    /// <summary>
    /// Only the player sees cooldowns longer than 2 seconds, shown in slot 1 and labeled with the
    /// remaining time rounded to whole seconds.
    /// </summary>
    public override void ShowCooldownIcon()
    {
        if (isPlayer && cooldownTime > 2)
        {
            float countdown = cooldownRemaining;
            string tooltip = NameAndDescription;            
            
            if (cooldownIconControl == null)
            {
                cooldownIconControl = BuffIcons.AddBuff(BuffImage, 1, tooltip, countdown.ToString("0"), countdown, true);
            }
            else
            {
                cooldownIconControl.UpdateInfo(tooltip, countdown.ToString("0"), countdown);
            }
                
            
        }        
    }
    
  
}



public class PB_DebrisCamouflage : PassiveBuff
{
    public override GameObject GetBaseBuffGO
    {
        get { return ObjManager.GetObj("Buffs/DebrisCamouflage"); }
    }

    protected override string BuffName
    {
        get { return Lang.Get(5, 426); }
    }

    protected override string BuffDescription
    {
        get { return Lang.Get(5, 427); }
    }

    protected override Sprite BuffImage
    {
        get { return ObjManager.GetSprite("Sprites/Debris"); }
    }
    
    public PB_DebrisCamouflage(SpaceShip ss)
    {
        targetIsSelf = true;
        saveState = true;
        // The cooldown grows by 4 per ship class step: class 0 gives 2 and class 3 gives 14.
        cooldownTime = 2 + (ss.shipClass * 4);
        saveCooldownID = 30;
    }

    
}

public class PB_GearCharges : PassiveBuff
{
    public override GameObject GetBaseBuffGO
    {
        get { return ObjManager.GetObj("Buffs/GearCharges"); }
    }
    protected override string BuffName
    {
        get { return Lang.Get(5, 432); }
    }
    protected override string BuffDescription
    {
        get { return Lang.Get(5, 438); }
    }
    protected override Sprite BuffImage
    {
        get { return ObjManager.GetSprite("Sprites/gear_charge"); }
    }    

    public PB_GearCharges()
    {
        targetIsSelf = true;
        saveState = true;
    }

    /// <summary>
    /// Ignores the text passed in and shows the ship's gear charge count.
    /// </summary>
    public override void ShowBuffIconGO(string stringToShow, float countdown)
    {
        base.ShowBuffIconGO(ss.shipData.gearChargeCount.ToString("0"), 0f);
    }
}

public class PB_ScavengersWit : PassiveBuff
{
    public readonly int baseChance = 20;

    public override GameObject GetBaseBuffGO
    {
        get { return ObjManager.GetObj("Buffs/ScavengersWit"); }
    }

    protected override string BuffName
    {
        get { return Lang.Get(5, 429); }
    }

    protected override string BuffDescription
    {
        // Shows a 20% base plus 0.4% per gear charge; 5 charges show +2%.
        get { return Lang.Get(5, 430, "<b>" + baseChance + "%</b>", "<b>+0.4%</b>", "<b>" + Lang.Get(5, 431) + "</b>") +
                "\n\n" + Lang.Get(5, 432) + ": <b>" + ss.shipData.gearChargeCount + " (+" + (ss.shipData.gearChargeCount * 0.4f).ToString("0.#") + "% " + Lang.Get(23, 155) + ")</b>";
        }
    }

    protected override Sprite BuffImage
    {
        get { return ObjManager.GetSprite("Sprites/ScavengersWit"); }
    }

    public PB_ScavengersWit()
    {
        targetIsSelf = true;
        saveState = true;
    }

    

}

[System.Serializable]
public class Predefinitions : ScriptableObject
{
    public ShipRoleDefinition[] shipRoleDefinitions; //Setup on inspector as we can't instatiate here
    public TWeapon[] weapons = new TWeapon[1];
    public Faction[] factions = new Faction[1];
    public ImageSet[] bgImageSets = new ImageSet[1];
    /// <summary>
    /// Defaults to seven entries, filled in the inspector.
    /// </summary>
    public ShipClassDefinition[] shipClassDefinitions = new ShipClassDefinition[7];
    public Item[] arenaItems = new Item[1];
    public AICharacter[] Characters = new AICharacter[1];
    public CrewMember[] crewMembers = new CrewMember[1];
}
