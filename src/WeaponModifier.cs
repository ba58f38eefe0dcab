/*
 * Defines a data asset for one weapon modifier. It sets limits on how often and with what the
 * modifier can be fitted, and multipliers and flat values for damage, firing and costs. The class
 * holds fields only and no logic.
 */
using System.Collections.Generic;
using UnityEngine;

// Weapon Modifier scriptable object class
[CreateAssetMenu(menuName = "Objects/Weapon Modifier")]
public class WeaponModifier : ScriptableObject
{
    [HideInInspector]
    public int id;
    [HideInInspector]
    public string modifierName;
    [HideInInspector]
    public string description;

    public Sprite sprite;
    public string exportAcronym = string.Empty;
    /// <summary>
    /// A byte, so techLevel stays within 0–255.
    /// </summary>
    public byte techLevel = 1;
    [Tooltip("How many copies one weapon may take.")]
    public int allowedInstances = 1;
    [Tooltip("Only one modifier of each group (0 to 10) per weapon.")]
    public int exclusiveGroup;
    [Tooltip("Needs this modifier on the weapon first.")]
    public WeaponModifier requiredModifier;
    [Tooltip("Weapon types this modifier cannot be used on.")]
    public List<WeaponType> forbiddenComponents = new List<WeaponType>();
    [Tooltip("Part of the weapon price added to the crafting cost, per copy.")]
    public float valueCost;

    [Header("Damage")]
    public float damageModMulti = 1;
    [Tooltip("Fraction added to damage, 0.1 = +10%.")]
    public float damageModAdd;
    public float aoeMod;
    public float crit;
    public float armorPen;
    public bool massKiller;
    [Tooltip("0 = no change.")]
    public float fluxDamageMod;

    [Header("Firing")]
    [Tooltip("Below 1 fires faster.")]
    public float rateOfFireMod = 1;
    /// <summary>
    /// An sbyte, so burst lies in -128 to 127 and may be negative.
    /// </summary>
    public sbyte burst;
    public float chargeTime;
    public float chargedFireTime;
    public float chargedFireCooldown;
    public float rangeMod = 1;
    public float speedMod = 1;
    public float sizeMod = 1;

    [Header("Costs")]
    public float energyCostMod = 1;
    public float heatGenMod = 1;
    public float spaceMod = 1;
    public float freeBoosterMod = 1;
    public float ammoCostMod = 1;
    public float materialCostMod = 1;

    [Header("Flags")]
    public bool canHitProjectiles;
    public bool timedFuse;
    public bool autoTargeting;
}
