using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Which prefab a weapon is built from: plain projectile weapon, beam, missile launcher or mine
/// layer.
/// </summary>
public enum WeaponCompType
{
    WeaponObject,
    BeamWeaponObject,
    MissileObject,
    MineObject
}

/// <summary>
/// A weapon design: the predefined weapons and every weapon crafted in the workshop. Stored in
/// GameDataInfo.weaponList (kept in saves); ships refer to it by index. rateOfFire is the time
/// between shots in seconds.
/// </summary>
[Serializable]
public class TWeapon
{
    public string name = string.Empty;
    public int index;
    public WeaponType type;
    public WeaponCompType compType = WeaponCompType.WeaponObject;
    public DamageType damageType = DamageType.Normal;
    public DropLevel dropLevel;
    public ReputationRequisite repReq = new ReputationRequisite();

    public float damage;
    public float critChance;
    public float armorPen;
    public bool massKiller;
    public float aoe;
    public float rateOfFire = 1f;
    public sbyte burst;
    public float chargeTime;
    public float chargedFireTime;
    public float chargedFireCooldown;
    public float fluxDamageMod = 1f;
    public float shortCooldown;

    public int range;
    public float boosterRangeMod = 1f;
    public int speed;
    public float boosterSpeedMod = 1f;
    public int turnSpeed;
    public float energyCostMod = 1f;
    public float heatGenMod = 1f;
    public int piercing;
    public bool explodeOnMaxRange;
    public bool canHitProjectiles;
    public bool timedFuse;
    public bool autoTargeting;

    public float space;
    public float size = 1f;
    public byte techLevel = 1;

    public string spriteName = string.Empty;
    public string projectileName = "Bullet";
    public string audioName = "shot_1";
    public string beamName = "1.BlueLaserBeam";

    public TAmmo ammo = new TAmmo();
    public List<CraftMaterial> materials = new List<CraftMaterial>();

    [NonSerialized]
    private Sprite cachedSprite;

    /// <summary>
    /// Power level used by loot, blueprints and XP: tech level plus the space it takes (rounded
    /// up).
    /// </summary>
    public int itemLevel {
        get {
            return techLevel + Mathf.CeilToInt(space);
        }
    }

    /// <summary>
    /// Same price rule as equipment: 40 + 70 per item level + 40 per space, times the rarity
    /// price multiplier.
    /// </summary>
    public float price(int rarity)
    {
        float basePrice = 40 + itemLevel * 70 + space * 40;
        return basePrice * ItemDB.GetRarityPriceMultiplier(rarity);
    }

    /// <summary>
    /// Damage of one shot at this rarity.
    /// </summary>
    public float Dmg(int rarity)
    {
        return damage * ItemDB.GetRarityMod(rarity, 1f);
    }

    /// <summary>
    /// Damage per second: each volley fires burst shots (1 without burst) every rateOfFire plus
    /// charge seconds.
    /// </summary>
    public float DPS(int rarity)
    {
        float shots = burst > 0 ? burst : 1;
        float cycle = rateOfFire + chargeTime;
        if (cycle <= 0) {
            return Dmg(rarity) * shots;
        }
        return Dmg(rarity) * shots / cycle;
    }

    /// <summary>
    /// Mode 1 writes the name in bold; the colour follows the rarity.
    /// </summary>
    public string GetNameModified(int rarity, int mode)
    {
        if (mode == 1) {
            return ItemDB.GetRarityColor(rarity, true) + "<b>" + name + "</b></color>";
        }
        return ItemDB.GetRarityColor(rarity, true) + name + "</color>";
    }

    /// <summary>
    /// The icon of the weapon core it was made from, found by sprite name among the weapon
    /// components.
    /// </summary>
    public Sprite GetSprite {
        get {
            if (cachedSprite == null && !string.IsNullOrEmpty(spriteName)) {
                int count = Crafting.GetWeaponComponentsCount();
                for (int i = 0; i < count; i++) {
                    WeaponComponent comp = Crafting.GetWeaponComponent(i);
                    if (comp != null && comp.sprite != null && comp.sprite.name == spriteName) {
                        cachedSprite = comp.sprite;
                        break;
                    }
                }
            }
            return cachedSprite;
        }
    }

    public string GetWeaponType(string colorStr)
    {
        string typeName = type == WeaponType.None ? compType.ToString() : type.ToString();
        return colorStr + "<size=12><b>" + typeName + "</b></size></color>";
    }

    /// <summary>
    /// Tooltip text of a weapon. Unless raw is set, the damage includes the ship's damage bonus
    /// for this weapon type and the range includes the slot's range modifiers.
    /// </summary>
    public static string GetWeaponString(TWeapon weapon, int rarity, bool showName, bool isPurchase, SpaceShip ss, WeaponStatsModifier mods, bool raw)
    {
        if (weapon == null) {
            return "Weapon data error.";
        }

        string str = string.Empty;
        if (showName) {
            str += "<size=14>" + weapon.GetNameModified(rarity, 1) + "</size>\n";
        }

        float dmgMod = 1f;
        if (!raw && ss != null) {
            // The bonus for all weapons (0) and the one for this weapon's type multiply.
            dmgMod = ss.DamageMod(0);
            if (weapon.type != WeaponType.None) {
                dmgMod *= ss.DamageMod((int)weapon.type);
            }
        }
        string valColor = (dmgMod > 1f || rarity > 1) ? ColorSys.infoPos : ColorSys.damageText;

        // Beams deal damage continuously, so only their damage per second is shown.
        if (weapon.compType != WeaponCompType.BeamWeaponObject) {
            str += ColorSys.gray + "\n" + Lang.Get(5, 138) + ": </color><b><size=14>" + valColor + (weapon.Dmg(rarity) * dmgMod).ToString("0.#") + "</color></size></b>";
        }
        str += ColorSys.gray + "\n" + Lang.Get(5, 137) + ": </color><b>" + valColor + (weapon.DPS(rarity) * dmgMod).ToString("0.#") + "</color></b>";

        if (weapon.burst > 0) {
            str += "\n" + ColorSys.infoPos + Lang.Get(5, 205, (int)weapon.burst) + "</color>";
        }
        if (weapon.aoe > 0) {
            str += ColorSys.gray + "\n" + Lang.Get(5, 139) + ": </color><b>" + weapon.aoe.ToString("0.#") + "</b>";
        }
        if (weapon.critChance != 0) {
            str += ColorSys.gray + "\n" + Lang.Get(5, 140) + ": </color><b>" + weapon.critChance.ToString("0.#") + "%</b>";
        }
        if (weapon.armorPen > 0) {
            str += ColorSys.gray + "\n" + Lang.Get(5, 418) + ": </color><b>" + (weapon.armorPen * 100).ToString("0.#") + "%</b>";
        }
        if (weapon.rateOfFire > 0) {
            str += ColorSys.gray + "\n" + Lang.Get(5, 142) + ": </color><b>" + (1f / weapon.rateOfFire).ToString("0.##") + " " + Lang.Get(5, 147) + "</b>";
        }

        float range = weapon.range;
        if (!raw && mods != null) {
            range = (range + mods.rangeBonus) * (1f + mods.rangeBonusPerc);
        }
        str += ColorSys.gray + "\n" + Lang.Get(5, 144) + ": </color><b>" + range.ToString("0") + "</b>";

        if (weapon.compType != WeaponCompType.BeamWeaponObject && weapon.speed > 0) {
            str += ColorSys.gray + "\n" + Lang.Get(5, 143) + ": </color><b>" + weapon.speed + "</b>";
        }
        if (weapon.energyCostMod != 1f) {
            str += ColorSys.gray + "\n" + Lang.Get(5, 192) + ": </color><b>" + (weapon.energyCostMod * 100).ToString("0") + "%</b>";
        }
        if (weapon.heatGenMod != 1f) {
            str += ColorSys.gray + "\n" + Lang.Get(5, 193) + ": </color><b>" + (weapon.heatGenMod * 100).ToString("0") + "%</b>";
        }

        if (weapon.piercing > 0) {
            str += ColorSys.infoText2 + "\n" + Lang.Get(5, 361, "<b>" + weapon.piercing + "</b>") + "</color>";
        }
        if (weapon.massKiller) {
            str += ColorSys.infoText2 + "\n" + Lang.Get(5, 419) + ": " + Lang.Get(5, 420) + "</color>";
        }
        if (weapon.canHitProjectiles) {
            str += ColorSys.infoText2 + "\n" + Lang.Get(5, 152) + "</color>";
        }

        if (weapon.ammo != null && weapon.ammo.itemID > -1) {
            str += ColorSys.gray + "\n" + Lang.Get(5, 157) + ": </color>" + ColorSys.silver + "(" + weapon.ammo.qnt + ")" + ItemDB.GetItemNameModified(weapon.ammo.itemID, 1) + "</color>";
        }

        // Tech level in the warning colour when the player cannot use it yet.
        if (weapon.techLevel > PChar.TechLevel()) {
            str += ColorSys.infoNeg + "\n<b>" + Lang.Get(5, 149) + ": " + weapon.techLevel + "</b></color>";
        } else {
            str += ColorSys.gray + "\n" + Lang.Get(5, 149) + ": </color><b>" + weapon.techLevel + "</b>";
        }
        str += ColorSys.gray + "\n" + Lang.Get(5, 150) + ": </color><b>" + weapon.itemLevel + "</b>";

        if (isPurchase && weapon.repReq.repNeeded != 0) {
            string factionName = FactionDB.GetFaction(weapon.repReq.factionIndex).factionName;
            bool passed = PChar.GetRepRank(weapon.repReq.factionIndex) >= weapon.repReq.repNeeded;
            str += (passed ? ColorSys.gray : ColorSys.infoNeg) + "\n" + Lang.Get(5, 117) + " " + factionName + ": <b>" + (TFactionRelation)weapon.repReq.repNeeded + "</b></color>";
        }

        return str;
    }
}
