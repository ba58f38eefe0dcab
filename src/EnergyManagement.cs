using UnityEngine;

/// <summary>
/// Power distribution of a ship. level holds one setting per system: 0 weapons, 1 shields,
/// 2 engines. A level runs from -3 (system off) up to +3; each step changes the system's output
/// and its energy cost by the ship's step modifier (10% unless the ship's stats say otherwise).
/// </summary>
[System.Serializable]
public class EnergyManagement {

    public const int Off = -3;

    // Shared by reference with SpaceShipData.energyLevels, so the energy UI changes it directly.
    public int[] level = new int[3];

    float step = 0.1f;

    /// <summary>
    /// Reads the per-level step from the ship stats after they are calculated.
    /// </summary>
    public void SetModifier(SpaceShip ss) {
        if (ss != null && ss.stats != null && ss.stats.energyControlModifier > 0) {
            step = ss.stats.energyControlModifier;
        } else {
            step = 0.1f;
        }
    }

    int Level(int index) {
        if (level == null || index < 0 || index >= level.Length) {
            return 0;
        }
        return level[index];
    }

    /// <summary>
    /// Output multiplier of a system: 0 when it is off, 1 + level * step otherwise.
    /// </summary>
    public float valueMod(int index) {
        int l = Level(index);
        if (l <= Off) {
            return 0;
        }
        return 1f + l * step;
    }

    /// <summary>
    /// Energy cost multiplier of a system: nothing when off; higher levels cost more than they give.
    /// </summary>
    float CostMod(int index) {
        int l = Level(index);
        if (l <= Off) {
            return 0;
        }
        return Mathf.Max(0, 1f + l * step * 1.5f);
    }

    /// <summary>
    /// Engine pitch offset for the thruster sound: higher engine levels sound higher.
    /// </summary>
    public float soundMod() {
        return Level(2) * 0.05f;
    }

    // Energy per second used by each running system.
    public float ImpulseCost(ShipStats stats) {
        return stats.impulseEnergyCost * CostMod(2);
    }

    public float StrafeCost(ShipStats stats) {
        return stats.strafeEnergyCost * CostMod(2);
    }

    public float ShieldCost(ShipStats stats) {
        return stats.shieldEnergyCost * CostMod(1);
    }

    public float SpeedBoosterCost(ShipStats stats) {
        return stats.speedBoostCost * CostMod(2);
    }
}
