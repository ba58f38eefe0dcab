/*
 * ApplyBonus adds this asset's drone modifiers, scaled by level times mod, onto ss.stats.droneMods
 * after ValidateDroneMods. GetStr describes the same scaled values as tab-indented, colour-tagged
 * lines. Numbers add up across calls, while the two flags only ever turn on.
 */
using UnityEngine;

/// <summary>
/// Ship bonus for the ship's drones: adds its modifiers, times level and mod, to the ship's drone
/// modifiers (read by each drone when it launches).
/// </summary>
[CreateAssetMenu(menuName = "Ship Bonus/Drone Modifiers")]
public class SB_DroneModifiers : ShipBonus
{
    public DroneModifiers mods = new DroneModifiers();

    public override void ApplyBonus(SpaceShip ss, int level, float mod = 1f)
    {
        ss.stats.ValidateDroneMods();
        DroneModifiers d = ss.stats.droneMods;
        // Scaling is linear: dmgMod 0.1 at level 3 with mod 1 adds 0.3.
        float m = level * mod;
        d.dmgMod += mods.dmgMod * m;
        d.HPbonus += mods.HPbonus * m;
        d.speedBonus += mods.speedBonus * m;
        d.explodeOnDestroyMod += mods.explodeOnDestroyMod * m;
        // Flags are only set, never cleared, so a bonus without them keeps one set by another
        // bonus.
        if (mods.partsRecovery) d.partsRecovery = true;
        if (mods.autoTargeting) d.autoTargeting = true;
    }

    public override string GetStr(int level, float mod, string colorStr)
    {
        float m = level * mod;
        string s = "";
        if (mods.dmgMod != 0) {
            // dmgMod is a fraction shown as a percent, so a scaled 0.3 reads +30%. The sign comes
            // from the unscaled value.
            s += "\n\t" + colorStr + Lang.Get(5, 138) + ":</color> <b>" + (mods.dmgMod > 0 ? "+" : "") + (mods.dmgMod * m * 100).ToString("0.#") + "%</b>";
        }
        if (mods.HPbonus != 0) {
            s += "\n\t" + colorStr + Lang.Get(0, 399) + ":</color> <b>" + (mods.HPbonus > 0 ? "+" : "") + (mods.HPbonus * m).ToString("0.#") + "</b>";
        }
        if (mods.speedBonus != 0) {
            s += "\n\t" + colorStr + Lang.Get(5, 143) + ":</color> <b>" + (mods.speedBonus > 0 ? "+" : "") + (mods.speedBonus * m).ToString("0.#") + "</b>";
        }
        if (mods.explodeOnDestroyMod != 0) {
            s += "\n\t" + colorStr + Lang.Get(4, 63, (mods.explodeOnDestroyMod * m).ToString("0.##") + "x") + "</color>";
        }
        if (mods.autoTargeting) {
            s += "\n\t" + colorStr + Lang.Get(4, 67) + "</color>";
        }
        if (mods.partsRecovery) {
            s += "\n\t" + colorStr + Lang.Get(4, 68) + "</color>";
        }
        // The first line goes on the caller's line.
        return s.Length > 2 ? s.Substring(2) : s;
    }
}
