/*
 * Asset that holds one weapon component's base stats, visuals, crafting materials and export
 * acronym, created from the editor's Create menu. IsMainComponent and Space both depend on
 * isBooster: zero marks a main component, and a positive value marks a booster with that many
 * instances allowed. Space lets boosters take half their space when the player's skill entry 35 is
 * 1.
 */
using System.Collections.Generic;
using UnityEngine;

// Weapon Component scriptable object class
[CreateAssetMenu(menuName = "Objects/Weapon Component")]
public class WeaponComponent : ScriptableObject
{
    [HideInInspector]
    public int id;
    /// <summary>
    /// This attribute applies to componentName, the next field declared after the blank line.
    /// </summary>
    [HideInInspector]

    public string componentName;
    public string refComponentName;
    public WeaponType type;
    public float damage = 10;
    public float damageMod = 1;
    public float crit = 5;
    public float rateOfFire = 1;
    public float aoe;
    public int speed = 60;
    public float boosterSpeedMod = 1;
    public int range = 60;
    public float boosterRangeMod = 1;
    public float energyCostMod = 1;
    public float heatGenMod = 1;
    public DamageType damageType = DamageType.Normal;
    public float armorPen;
    public bool massKiller = false;
    public float space = 1f;
    public byte techLevel = 1;

    public string defaultProjectileName = "Bullet";
    public string defaultBeamName = "1.BlueLaserBeam";
    public string defaultAudioName = "shot_1";

    public float chargeTime = 0;
    public float chargedFireTime = 0;

    [Tooltip("How many targets it can pierce?")]
    public int piercing;
    public bool explodeOnMaxRange;
    [Tooltip("0 == No booster. 1 to X = boosters must be used with other MAIN components. This is also equal to max instances allowed when it's a booster.")]
    public int isBooster = 0;
    public Sprite sprite;

    /// <summary>
    /// Preset import reads three characters for each component acronym, so export and import only
    /// match when the acronym has exactly three characters.
    /// </summary>
    public string exportAcronym = string.Empty;

    public WeaponModifier defaultModification;
    public TAmmo ammo;

    [HideInInspector]
    public string description;

    public List<CraftMaterial> craftMaterials;

    // Returns if the component is a main one or a booster
    public bool IsMainComponent
    {
        get
        {
            return isBooster == 0;
        }
    }

    // Returns the space required to install the Weapon Component
    public float Space
    {
        get
        {
            // For example, a booster with space 2 needs 1 when skill 35 is 1. Main components
            // always use the full space.
            return isBooster == 0 ? space : (PChar.Char.SK[35] == 1 ? space / 2 : space);
        }
    }
}
