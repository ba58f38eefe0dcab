using UnityEngine;

/// <summary>
/// Damage barrier in front of shields and hull: a pool of points that soaks damage until empty.
/// </summary>
public class BufferSystem {

    public float amount;

    // The owner is passed for symmetry with the other ship systems; the pool needs only the amount.
    public BufferSystem(SpaceShip ss, float amount) {
        Set(amount);
    }

    /// <summary>
    /// Fills the barrier to a new full value (0 removes it).
    /// </summary>
    public void Set(float newAmount) {
        amount = Mathf.Max(0, newAmount);
    }

    /// <summary>
    /// Soaks what it can of the damage and returns what is left for shields and hull.
    /// </summary>
    public float Apply(float dmg) {
        if (amount <= 0 || dmg <= 0) {
            return dmg;
        }
        if (dmg <= amount) {
            amount -= dmg;
            return 0;
        }
        dmg -= amount;
        amount = 0;
        return dmg;
    }
}
