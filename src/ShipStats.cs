using System;
using UnityEngine;

/// <summary>
/// Stats that gear, crew bonuses and buffs add up in small amounts, read with GetVarStatValue.
/// </summary>
public enum VariableStatType
{
    LootSoundWarning,
    LootDetectStrong,
    CollectorRange,
    CollectorSpeed
}

/// <summary>
/// The computed stats of one ship (or station). SpaceShip builds a fresh object on every refit
/// (ResetBaseStatsValues) and CalculateShipStats fills it from the model, gear, character, perks
/// and crew, so the defaults here are the neutral values: multipliers start at 1, bonuses at 0.
/// </summary>
public class ShipStats
{
    private SpaceShip ss;

    public ShipModelData modelData;
    public float modelWidth;

    // Hull, energy and shields
    public float baseHP;
    public string armorName = string.Empty;
    public float baseEnergy;
    public float currEnergy;
    public float energyGenerated;
    public float energyExpend;
    public float rawEnergyBonus;
    public float rawFlatEnergyBonus;
    // Raised and lowered by buffs (the cloak takes its share off while on).
    public float energyGenerateBaseModifier = 1f;
    public float energyControlModifier;
    public float baseShield;
    public float currShield;
    public float shieldRecharge;
    public float shieldRechargeHPBased;
    public float shieldAbsorb;
    public float hpRegen;
    public float hpRegenCurrentBased;
    public float repairCost = 1f;
    public float eWarpRepair;
    public bool massSupremacy;
    public int noFlux_Armor;

    // Energy costs
    public float impulseEnergyCost;
    public float shieldEnergyCost;
    public float strafeEnergyCost;
    public float spotlightEnergyCost;
    public float speedBoostCost;
    public float cloakEnergyCostMod;

    // Flight
    public float mass;
    public float acceleration;
    public float maxSpeed;
    public float speedBoost;
    public float strafeSpeed;
    public float turnSpeed;
    public float breakDragValue;
    public float stabilization;
    public bool canRoll;

    // Warp
    public float warpDistance;
    public float warpCostPerSector;
    public float warpCooldownTime;
    public int warpTowageCapacity;
    public int scannerJumpGateBonus;

    // Sensors and weapons
    public int scannerPower;
    public float sensorPower = 1f;
    public int lootDetectionRange = 100; // base range every ship has; gear (effect 58) and Explorer add to it
    public float weaponCooling;
    public bool weaponStabilized;
    public bool hasAimObj;

    // Flux charges
    public int maxFluxCharges;
    public float flux_maxSpeedBonus;
    public float flux_speedBoostBonus;
    public float flux_critChanceBonus;
    public float flux_critDamageBonus;

    // Work bonuses (fractions, 0.1 = +10%)
    public float miningSpeedBonus;
    public float miningLootBonus;
    public float scavengeLootBonus;
    public int scavengeTLBonus;
    public float specialMetalBonus;
    public float tradeMod;
    public float globalEfficiencyBonus;
    public float soloGlobalEfficiencyBonus;
    public float enhancementModBonus;

    // Knowledge bonuses the ship gives its pilot
    public int techLevelBonus;
    public int spacePilotBonus;
    public int fleetCommanderBonus;
    public int geologyBonus;
    public int explorerBonus;

    public DroneModifiers droneMods;

    private float[] varStats = new float[Enum.GetValues(typeof(VariableStatType)).Length];

    public ShipStats(SpaceShip ss)
    {
        this.ss = ss;
    }

    /// <summary>
    /// Energy generation factor from buffs; never below 0.
    /// </summary>
    public float energyGenerationMultiplier {
        get {
            return Mathf.Max(0f, energyGenerateBaseModifier);
        }
    }

    public void AddVarStat(VariableStatType type)
    {
        AddVarStat(type, 1f);
    }

    public void AddVarStat(VariableStatType type, float value)
    {
        varStats[(int)type] += value;
    }

    public float GetVarStatValue(VariableStatType type)
    {
        return varStats[(int)type];
    }

    /// <summary>
    /// Creates the drone modifiers the first time gear or a bonus changes them.
    /// </summary>
    public void ValidateDroneMods()
    {
        if (droneMods == null) {
            droneMods = new DroneModifiers();
        }
    }

    /// <summary>
    /// The player's Space Pilot knowledge sharpens handling: +1% turn and strafe speed per point,
    /// up to +30%. Runs after the ship bonuses, before perks and fleet bonuses.
    /// </summary>
    public void ApplyCharacter()
    {
        // Only when the player character flies this ship, not a fleet ship under player control.
        if (PChar.Char == null || ss == null || ss.shipData == null || !ss.shipData.isPlayerCharacter) {
            return;
        }
        float mod = 1f + Mathf.Min(PChar.SpacePilot() * 0.01f, 0.3f);
        turnSpeed *= mod;
        strafeSpeed *= mod;
    }

    /// <summary>
    /// Elite and champion AI pilots (rank 1 and 2) fly tougher ships: +15% hull, shields and
    /// shield recharge per rank.
    /// </summary>
    public void ApplyAIBonus(AICharacter aiChar)
    {
        if (aiChar == null || aiChar.rank <= 0) {
            return;
        }
        float mod = 1f + aiChar.rank * 0.15f;
        baseHP *= mod;
        baseShield *= mod;
        shieldRecharge *= mod;
    }
}
