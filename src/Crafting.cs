/*
 * Keeps a static, lazily loaded registry of weapon components and modifiers taken from Resources
 * folders, and builds rich-text tooltips and material lists from it. Each accessor first calls
 * ValidateDatabase, which creates the lists and loads them on the first call. Each entry's id is
 * its index in the load order, and its name and description come from Lang tables 9 and 10 at
 * entries id*2 and id*2+1. ApplyLanguage refreshes those strings after a language change. The
 * remaining helpers merge CraftMaterial entries into lists and pick material ids by item level,
 * tier or ship-bonus rank.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Crafting 
{
    static List<WeaponComponent> weaponComponents; //type {components, weaponsmiths}
    static List<WeaponModifier> weaponModifiers; //type {cores, weaponsmiths}
    static bool databaseLoaded=false;
    
    /// <summary>
    /// Every public accessor calls this first, so callers never need to load the registry
    /// themselves.
    /// </summary>
    static void ValidateDatabase ()
    {
        if (weaponComponents==null)
        {
            weaponComponents = new List<WeaponComponent>();
        }
        
        if (weaponModifiers==null)
        {
            weaponModifiers = new List<WeaponModifier>();
        }

        if (!databaseLoaded)
        {
            LoadDatabase ();
        }
    }
    
    public static void LoadDatabase ()
    {
        if (databaseLoaded)
            return;
        databaseLoaded=true;
        LoadDatabaseForce();
    }

    /// <summary>
    /// For example, component id 3 reads its name from Lang entry (9, 6) and its description from
    /// (9, 7).
    /// </summary>
    public static void ApplyLanguage() {
        ValidateDatabase ();

        // Weapon Components
        for (int i = 0; i < weaponComponents.Count; i++) {
            weaponComponents[i].componentName = Lang.Get(9, weaponComponents[i].id*2);
            weaponComponents[i].description = Lang.Get(9, weaponComponents[i].id*2+1);
        }

        // Weapon Modifiers
        for (int i = 0; i < weaponModifiers.Count; i++) {
            weaponModifiers[i].modifierName = Lang.Get(10, weaponModifiers[i].id*2);
            weaponModifiers[i].description = Lang.Get(10, weaponModifiers[i].id*2+1);
        }
    }
    
    public static void LoadDatabaseForce ()
    {
        // The flag is set before ValidateDatabase runs, so ValidateDatabase sees the registry as
        // loaded and does not call back into LoadDatabase.
        databaseLoaded=true;
        ValidateDatabase ();

        // Load All Weapon Components
        WeaponComponent[] WComponents = Resources.LoadAll<WeaponComponent> ("Crafting/WeaponComponents");
        for (int i=0; i<WComponents.Length; i++)
        {
            if (!weaponComponents.Contains(WComponents[i]))
            {
                // The id and the localized texts are written onto the loaded asset before it is
                // instantiated, so the copy kept in the list carries them. The list holds copies,
                // not the assets themselves.
                WComponents[i].id=i;
                WComponents[i].componentName = Lang.Get(9, WComponents[i].id*2);
                WComponents[i].description = Lang.Get(9, WComponents[i].id*2+1);
                weaponComponents.Add (UnityEngine.Object.Instantiate(WComponents[i]));
            }
        }
        
        
        // Load All Weapon Modifiers
        WeaponModifier[] WModifiers = Resources.LoadAll<WeaponModifier> ("Crafting/WeaponModifiers");
        for (int i=0; i<WModifiers.Length; i++)
        {
            if (!weaponModifiers.Contains(WModifiers[i]))
            {
                WModifiers[i].id=i;
                WModifiers[i].modifierName = Lang.Get(10, WModifiers[i].id*2);
                WModifiers[i].description = Lang.Get(10, WModifiers[i].id*2+1);
                weaponModifiers.Add (UnityEngine.Object.Instantiate(WModifiers[i]));
            }
        }
    }

    /// <summary>
    /// Resets the flag, so the next accessor call reloads both lists through ValidateDatabase.
    /// </summary>
    public static void ClearDatabase ()
    {
        databaseLoaded=false;
        weaponComponents.Clear ();
        weaponModifiers.Clear ();
    }

    /// <summary>
    /// Does a linear search by id and returns null when no entry matches.
    /// </summary>
    public static WeaponComponent GetWeaponComponent (int id)
    {
        ValidateDatabase ();

        foreach (WeaponComponent weapC in weaponComponents)
        {
            if (weapC.id==id)
            {
                return weapC;
            }
        }
        return null;
    }


    public static WeaponComponent GetWeaponComponentByAcronym (string str)
    {
        ValidateDatabase ();
        
        // List.Find returns null when no acronym matches.
        return weaponComponents.Find (w=>w.exportAcronym==str);
    }
    
    public static WeaponModifier GetWeaponModifier (int id)
    {
        ValidateDatabase ();
        
        foreach (WeaponModifier weapM in weaponModifiers)
        {
            if (weapM.id==id)
            {
                return weapM;
            }
        }
        return null;
    }
    
    public static WeaponModifier GetWeaponModifierByAcronym (string str) {
        ValidateDatabase ();
        
        return weaponModifiers.Find (w=>w.exportAcronym==str);
    }
    
    /// <summary>
    /// Returns an error text instead of null when the id is unknown. Each stat line appears only
    /// when that stat differs from its neutral value.
    /// </summary>
    public static string GetWeaponComponentString (int id, CargoSystem cargoSystem, int stockStationID)
    {
        ValidateDatabase ();

        WeaponComponent wComp = GetWeaponComponent(id);
        
        if (wComp==null)
        {
            return "Component data error.";
        }
        
        string booster ="";
        
        // For boosters, range, speed and fire-rate values are shown with a leading "+".
        if (wComp.isBooster>0)
        {
            booster="+";
        }


		string str=  "<size=14>"+ColorSys.white+"<b>"+wComp.componentName+"</b></color></size>\n\n";

        if (wComp.damage!=0)
        {
		str+=ColorSys.gray+"\n"+Lang.Get(5,138)+": </color><b><size=14>"+ColorSys.damageText+(wComp.damage)+"</color></size></b>";
        }
        if (wComp.damageMod!=1)
        {
            // A multiplier is shown as a percent change, so 1.25 appears as "+25%" and 0.8 as
            // "-20%".
            str+=ColorSys.gray+"\n"+Lang.Get(5,138)+": </color><b><size=14>"+(((wComp.damageMod>1)?"+":""))+ColorSys.damageText+((wComp.damageMod-1)*100).ToString("0.#")+"%</color></size></b>";
            
        }
        if (wComp.crit!=0)
        {
            str+=ColorSys.gray+"\n"+Lang.Get(5,140)+": </color><b>"+((wComp.crit>0)?"+":"")+wComp.crit+"%</b>";
        }
        if (wComp.armorPen>0)
        {
            str+=ColorSys.gray+"\n"+Lang.Get(5,418)+": </color><b>"+((wComp.armorPen)*100).ToString("0.#")+"%</b>";
        }
        if (wComp.rateOfFire!=0)
        {
            // Values above 1 on non-boosters are printed as they are; otherwise the reciprocal is
            // printed, so 0.5 shows as "2" with unit text 147.
            if (wComp.rateOfFire>1 && wComp.isBooster==0)
            {
                str+=ColorSys.gray+"\n"+Lang.Get(5,142)+": </color><b>"+wComp.rateOfFire.ToString("0.#")+" "+Lang.Get(5,160)+"</b>";
            }
            else
            {
                str+=ColorSys.gray+"\n"+Lang.Get(5,142)+": </color><b>"+booster+(1/wComp.rateOfFire).ToString("0.##")+" "+Lang.Get(5,147)+"</b>";
            }
        }
        if (wComp.range!=0)
        {
            str+=ColorSys.gray+"\n"+Lang.Get(5,144)+": </color><b>"+booster+(wComp.range)+"</b>";
            if (wComp.isBooster>0)
            {
                str+=" "+Lang.Get(5,190);
            }
            
        }
        if (wComp.speed!=0)
        {
            str+=ColorSys.gray+"\n"+Lang.Get(5,143)+": </color><b>"+booster+(wComp.speed)+"</b>";
            if (wComp.isBooster>0)
            {
                // The extra booster text receives half the speed value, so speed 10 passes "+5".
                str+=" "+Lang.Get(5,191,booster + (wComp.speed/2));
            }
        }
        
        if (wComp.energyCostMod>1)
        {
            str+=ColorSys.gray+"\n"+Lang.Get(5,192)+": </color><b>"+wComp.energyCostMod*100+"%</b>";
        }
        if (wComp.energyCostMod<1 && wComp.energyCostMod!=0)
        {
            str+=ColorSys.gray+"\n"+Lang.Get(5,192)+": </color><b>"+wComp.energyCostMod*100+"%</b>";
        }
        if (wComp.heatGenMod>1)
        {
            str+=ColorSys.gray+"\n"+Lang.Get(5,193)+": </color><b>"+wComp.heatGenMod*100+"%</b>";
        }
        if (wComp.heatGenMod<1)
        {
            str+=ColorSys.gray+"\n"+Lang.Get(5,193)+": </color><b>"+wComp.heatGenMod*100+"%</b>";
        }
        
        str+=ColorSys.gray+"\n"+Lang.Get(5,194)+": </color><b>"+wComp.space+"</b>";

        // The tech level is drawn in the negative color when it exceeds the player's tech level.
        if (wComp.techLevel>PChar.TechLevel())
        {
            str+=ColorSys.infoNeg+"\n<b>"+Lang.Get(5,149)+": "+wComp.techLevel+"</b></color>\n";
        }
        else
        {
            str+=ColorSys.gray+"\n"+Lang.Get(5,149)+": </color><b>"+wComp.techLevel+"</b>\n";
        }
        
        if (wComp.piercing > 0)
        {
            str+=ColorSys.infoText2+"\n"+Lang.Get(5,361,"<b>"+wComp.piercing+"</b>")+"</color>\n";
        }

        if (wComp.massKiller)
        {
            str+=ColorSys.infoText2+"\n"+Lang.Get(5,419)+": "+Lang.Get(5,420)+"</color>\n";
        }

        if (wComp.isBooster>0)
        {
            str+=ColorSys.infoText2+"\n"+Lang.Get(5,195,wComp.isBooster)+"\n";
        }
        if (wComp.isBooster==0)
        {
            str+=ColorSys.infoText2+"\n"+Lang.Get(5,196)+"\n";
        }

        if (wComp.description!="")
        {
            str+=ColorSys.infoText+"\n"+wComp.description+"</color>\n";
        }

        
        // An ammo itemID of -1 or lower means the component needs no ammo.
        if (wComp.ammo.itemID>-1)
        {
            str+=ColorSys.gray+"\n"+Lang.Get(5,157)+":</color>\n"+ColorSys.silver+"("+wComp.ammo.qnt+")"+ ItemDB.GetItemNameModified(wComp.ammo.itemID, 1)+"</color>";
        }
        
        
        str+=ColorSys.gray+"\n"+Lang.Get(5,135)+": </color>\n";
        
        string reqStr="";
        
        foreach (CraftMaterial mat in wComp.craftMaterials)
        {
            // The first material has no leading comma; each later one is appended after ", ".
            if (reqStr=="")
            {
                reqStr = ColorSys.silver+"("+mat.quantity+")"+ItemDB.GetItemNameModified(mat.itemID, 1)+"</color>";
            }
            else
            {
                reqStr += ", "+ColorSys.silver+"("+mat.quantity+")"+ItemDB.GetItemNameModified(mat.itemID, 1)+"</color>";
            }
        }
        
        str+=reqStr;
        return str;
    }
    
    
    /// <summary>
    /// currWeapon may be null; the heat estimate then uses a base damage of 10 and a heat
    /// multiplier of 1.
    /// </summary>
    public static string GetWeaponModifierString (int id, TWeapon currWeapon)
    {
        ValidateDatabase ();
        
        WeaponModifier wMod = GetWeaponModifier(id);
        
        if (wMod==null)
        {
            return "Modifier data error.";
        }
        
        string str= "<size=14>"+ColorSys.white+"<b>"+wMod.modifierName+"</b></color></size>\n\n\n";

        if (wMod.burst>0)
        {
            str+=ColorSys.infoPos+Lang.Get(5,205,(int)wMod.burst)+"\n";
        }

        if (wMod.id == 4) // Maelstrom
        {
            // For id 4, damage is shown per fire interval: a damageModMulti of 1.5 and a
            // rateOfFireMod of 0.5 give "+200%".
            str+=ColorSys.infoPos+"+"+((wMod.damageModMulti/wMod.rateOfFireMod-1)*100).ToString("0.#")+"%</color> "+Lang.Get(5,206)+"\n";
        }
        else
        {
            if (wMod.damageModMulti>1)
            {
                str+=ColorSys.infoPos+"+"+((wMod.damageModMulti-1)*100).ToString("0.#")+"%</color> "+Lang.Get(5,207)+"\n";
            }
            if (wMod.damageModMulti<1)
            {
                str+=ColorSys.infoNeg+(wMod.damageModMulti*100).ToString("0.#")+"%</color> "+Lang.Get(5,207)+"\n";
            }
            if (wMod.damageModAdd!=0)
            {
                str+=((wMod.damageModAdd>0)?ColorSys.infoPos+"+":ColorSys.infoNeg)+(wMod.damageModAdd*100).ToString("0.#")+"%</color> "+Lang.Get(5,207)+"\n";
            }
        }

        if (wMod.aoeMod>0)
        {
            str+=ColorSys.infoPos+"+"+(wMod.aoeMod).ToString("0")+"</color> "+Lang.Get(5,139)+"\n";
        }
        if (wMod.crit!=0)
        {
            str+=((wMod.crit>0)?ColorSys.infoPos+"+":ColorSys.infoNeg)+wMod.crit.ToString("0.#")+"%</color> "+Lang.Get(5,140)+"\n";
        }
        if (wMod.armorPen>0)
        {
            str+=ColorSys.infoPos+"+"+((wMod.armorPen)*100).ToString("0.#")+"%</color> "+Lang.Get(5,418)+"\n";
        }
        if (wMod.id == 4) // Maelstrom
        {
            str+=Lang.Get(5,208)+"\n";
        }
        else 
        {
            // A rateOfFireMod below 1 means a shorter interval: 0.8 gives 1/0.8-1 = +25%, while
            // 1.25 gives 80%.
            if (wMod.rateOfFireMod<1)
            {
                str+=ColorSys.infoPos+"+"+((1/wMod.rateOfFireMod-1)*100).ToString("0")+"%</color> "+Lang.Get(5,142)+"\n";
            }
            if (wMod.rateOfFireMod>1)
            {
                str+=ColorSys.infoNeg+((1/wMod.rateOfFireMod)*100).ToString("0")+"%</color> "+Lang.Get(5,142)+"\n";
            }
        }
        if (wMod.rangeMod>1)
        {
            str+=ColorSys.infoPos+"+"+((wMod.rangeMod-1)*100)+"%</color> "+Lang.Get(5,144)+"\n";
        }
        if (wMod.rangeMod<1)
        {
            str+=ColorSys.infoNeg+(wMod.rangeMod*100)+"%</color> "+Lang.Get(5,144)+"\n";
        }
        if (wMod.speedMod>1)
        {
            str+=ColorSys.infoPos+"+"+((wMod.speedMod-1)*100)+"%</color> "+Lang.Get(5,143)+"\n";
        }
        if (wMod.speedMod<1)
        {
            str+=ColorSys.infoNeg+(wMod.speedMod*100)+"%</color> "+Lang.Get(5,143)+"\n";
        }

        // Energy cost scales with the damage multiplier as well. For example, energyCostMod 0.8
        // with damageModMulti 1.5 gives 1.2, which is shown as "+20%" in the negative color.
        float adjustedEnergyCostMod = wMod.energyCostMod*wMod.damageModMulti;
        if (wMod.id == 4) // Maelstrom
        {
            str+=ColorSys.infoNeg+"+"+((1-adjustedEnergyCostMod)/0.05f*100).ToString("0")+"%</color> "+Lang.Get(5,209)+"\n";
        }
        else if (adjustedEnergyCostMod != 1)
        {
            if (adjustedEnergyCostMod<1)
            {
                str+=ColorSys.infoPos+(adjustedEnergyCostMod*100).ToString("0")+"%</color> "+Lang.Get(5,210)+"\n";
            }
            if (adjustedEnergyCostMod>1)
            {
                str+=ColorSys.infoNeg+"+"+((adjustedEnergyCostMod-1)*100).ToString("0")+"%</color> "+Lang.Get(5,210)+"\n";
            }
        }

        // Heat is estimated as heatGenMod*(damage*0.75+1) relative to the unmodified weapon, and
        // the weapon's own heat multiplier cancels out. With damage 10 and damageModMulti 2, the
        // result is (15+1)/8.5 ≈ 1.88, or "+88.2%".
        float baseDamage = (currWeapon!=null) ? currWeapon.damage : 10;
        float weaponHeatGenMod = (currWeapon!=null) ? currWeapon.heatGenMod : 1;
        float baseHeat   = weaponHeatGenMod*(baseDamage*0.75f+1);
        float weaponHeat = (weaponHeatGenMod*wMod.heatGenMod*(baseDamage*wMod.damageModMulti*0.75f+1))/baseHeat;             
        if (wMod.id == 4) // Maelstrom
        {
            str+=ColorSys.infoNeg+"+"+((weaponHeat)/0.05f*100).ToString("0.#")+"%</color> "+Lang.Get(5,211)+"\n";
        }
        else if (wMod.heatGenMod != 1)
        {
            if (weaponHeat<1)
            {
                str+=ColorSys.infoPos+(weaponHeat*100).ToString("0.#")+"%</color> "+Lang.Get(5,212)+"\n";
            }
            if (weaponHeat>1)
            {
                str+=ColorSys.infoNeg+"+"+((weaponHeat-1)*100).ToString("0.#")+"%</color> "+Lang.Get(5,212)+"\n";
            }
        }

        if (wMod.spaceMod<1)
        {
            str+=ColorSys.infoPos+(wMod.spaceMod*100).ToString("0")+"%</color> "+Lang.Get(5,213)+"\n";
        }
        if (wMod.spaceMod>1)
        {
            str+=ColorSys.infoNeg+"+"+((wMod.spaceMod-1)*100).ToString("0")+"%</color> "+Lang.Get(5,213)+"\n";
        }
        if (wMod.freeBoosterMod != 1) {
            str += (wMod.freeBoosterMod > 1) ? ColorSys.infoPos+"+"+((wMod.freeBoosterMod-1)*100).ToString("0") : ColorSys.infoNeg+(wMod.freeBoosterMod*100).ToString("0");
            str += "%</color> "+Lang.Get(5,363)+"\n";
        }
        if (wMod.ammoCostMod<1)
        {
            str+=ColorSys.infoPos+(wMod.ammoCostMod*100).ToString("0")+"%</color> "+Lang.Get(5,214)+"\n";
        }
        if (wMod.ammoCostMod>1)
        {
            str+=ColorSys.infoNeg+"+"+((wMod.ammoCostMod-1)*100).ToString("0")+"%</color> "+Lang.Get(5,214)+"\n";
        }
        if (wMod.materialCostMod<1)
        {
            str+=ColorSys.infoPos+(wMod.materialCostMod*100).ToString("0")+"%</color> "+Lang.Get(5,135)+"\n";
        }
        if (wMod.materialCostMod>1)
        {
            str+=ColorSys.infoNeg+"+"+((wMod.materialCostMod-1)*100).ToString("0")+"%</color> "+Lang.Get(5,135)+"\n";
        }

        if (wMod.techLevel>PChar.TechLevel())
        {
            str+=ColorSys.infoNeg+"\n<b>"+Lang.Get(5,149)+": "+wMod.techLevel+"</b></color>\n";
        }
        else
        {
            str+=ColorSys.gray+"\n"+Lang.Get(5,149)+": </color><b>"+wMod.techLevel+"</b>\n";
        }
        if (wMod.massKiller)
        {
            str+=ColorSys.infoText2+"\n"+Lang.Get(5,419)+": "+Lang.Get(5,420)+"</color>\n";
        }
        if (wMod.canHitProjectiles)
        {
            str+=ColorSys.infoText2+"\n"+Lang.Get(5,152)+"</color>\n";
        }


        // The instance count is shown only when more than one copy is allowed.
        if (wMod.allowedInstances>1)
        {
            str+=ColorSys.infoText2+"\n"+Lang.Get(5,195,wMod.allowedInstances)+"\n";
        }

        if (wMod.description!="")
        {
            str+=ColorSys.infoText+"\n"+wMod.description+"</color>";
        }

        return str;
    }
    
    public static int GetWeaponComponentsCount ()
    {
        ValidateDatabase ();
        return weaponComponents.Count;
    }
    public static int GetWeaponModifiersCount ()
    {
        ValidateDatabase ();
        return weaponModifiers.Count;
    }
    
    /// <summary>
    /// Adds qnt to an existing entry with the same itemID, or appends a new entry, so merging never
    /// adds a duplicate id. For example, adding (43, 2) to a list holding (43, 3) makes it (43, 5).
    /// </summary>
    public static void AddMaterialToList (int ind, int qnt, List<CraftMaterial> mats)
    {
        for (int i=0; i<mats.Count; i++)
        {
            if (mats[i].itemID==ind)
            {
                mats[i].quantity+=qnt;
                return;
            }
        }
        mats.Add(new CraftMaterial(ind,qnt));
    }
    
    public static void AddBaseComponentForLevel (int itemLevel, float itemSize, List<CraftMaterial> mats)
    {
        int ind = GetBaseComponentID(itemLevel);

        // The cast truncates, so an item of size 5 needs 2+2 = 4 base components.
        int qnt = 2 + (int)(itemSize/2);

        AddMaterialToList(ind,qnt,mats);
    }

    /// <summary>
    /// Tier 2 adds only base components (1 + space/4, so space 10 gives 3). Tier 3 also adds one
    /// special component, and tier 4 and above add two.
    /// </summary>
    public static void AddComponentsForExtraTier (int tier, GenericCargoItem genItem, List<CraftMaterial> mats)
    {
        if (tier < 2) {
            return;
        }

        int ind = GetBaseComponentID(genItem.itemLevel);
        int qnt = 1 + (int)(genItem.space/4f);
        AddMaterialToList(ind,qnt,mats);

        // The special id is looked up whenever tier is 2 or more, but it is used only from tier 3
        // upward.
        ind = GetSpecialComponentID(genItem.itemType, genItem.itemID);
        if (tier >= 3) {
            qnt = 1;
            if (tier >= 4) {
                qnt++;
            }
            AddMaterialToList(ind,qnt,mats);
        }


    }

    /// <summary>
    /// Levels up to 17 map to 43, levels 18 through 35 to 44, and higher levels to 45.
    /// </summary>
    public static int GetBaseComponentID (int itemLevel)
    {
        if (itemLevel<=17)
        {
            return 43;
        }
        else if (itemLevel>17 && itemLevel<=35)
        {
            return 44;
        }
        else if (itemLevel>35)
        {
            return 45;
        }
        return 43;
    }

    public static int GetSpecialComponentID (int itemType, int itemID)
    {
        // Anything that is not equipment, including weapons and unknown types, gets 50.
        if (itemType==1) { // Weapon
            return 50;
        } else if (itemType==2) { // Equipment
            Equipment eq = EquipmentDB.GetEquipment(itemID);
            // Makes guns made from Ancient Ionic Technologies harder to Crit-Tier
            if ((int)eq.type > (int)EquipmentType.WeaponMount) { // Not Projectile or Missile
                return 51;
            }
            return 50;
        }

        return 50;
    }

    /// <summary>
    /// Levels up to 30 map to 9, and higher levels to 10.
    /// </summary>
    public static int GetCommonMaterialID (int itemLevel) 
    {
        if (itemLevel<=30)
        {
            return 9;
        }
        else if (itemLevel>30)
        {
            return 10;
        }
        return 9;
    }

    // Ship Bonuses ( 0 )
    public static List<CraftMaterial> GetShipBonusCraftingMaterials (ShipBonus shipBonus) {
        List<CraftMaterial> mats = new List<CraftMaterial>();
        int rank = shipBonus.shipEnhancementRank;

        // Rank r needs 1+2r of item 43 plus the rank-specific extras. For example, rank 2 gives
        // 43×5, 45×1, 50×1 and 51×1, while rank 0 gives only 43×1.
        mats.Add(new CraftMaterial(43, 1+rank*2));

        if (rank == 1) {
            mats.Add(new CraftMaterial(44, 1));
        }
        if (rank == 2) {
            mats.Add(new CraftMaterial(45, 1));
        }
        if (rank == 3) {
            mats.Add(new CraftMaterial(46, 2));
        }
        if (rank > 1) {
            mats.Add(new CraftMaterial(50, rank-1));
            mats.Add(new CraftMaterial(51, rank-1));
        }


        return mats;
    }

    /// <summary>
    /// Ranks 0 to 3 cost 0, 2, 5 and 10; any other rank costs 0.
    /// </summary>
    public static int GetShipBonusCraftingCostWithGearCharges (ShipBonus shipBonus) {
        if (shipBonus.shipEnhancementRank == 0) { return 0; }
        if (shipBonus.shipEnhancementRank == 1) { return 2; }
        if (shipBonus.shipEnhancementRank == 2) { return 5; }
        if (shipBonus.shipEnhancementRank == 3) { return 10; }
        return 0;
    }

}
