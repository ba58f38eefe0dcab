using UnityEngine;

/// <summary>
/// Charges a ship holds (flux charges), up to the ship's maxFluxCharges. Charge generators add
/// them, equipment spends them.
/// </summary>
public class ChargeSystem {

    public int charges;
    public ChargeType type;
    SpaceShip ss;

    public ChargeSystem(SpaceShip ss, int startCharges, ChargeType type) {
        this.ss = ss;
        this.type = type;
        charges = Mathf.Max(0, startCharges);
    }

    int MaxCharges {
        get { return ss != null && ss.stats != null ? ss.stats.maxFluxCharges : 0; }
    }

    public int GetCharges() {
        return charges;
    }

    public bool CanAddCharges() {
        return charges < MaxCharges;
    }

    /// <summary>
    /// Adds one charge; false when already full.
    /// </summary>
    public bool AddCharge() {
        if (!CanAddCharges()) {
            return false;
        }
        charges++;
        return true;
    }

    /// <summary>
    /// Spends n charges at once; false and nothing spent when fewer are held.
    /// </summary>
    public bool ExpendNCharges(int n) {
        if (n <= 0) {
            return true;
        }
        if (charges < n) {
            return false;
        }
        charges -= n;
        return true;
    }
}
