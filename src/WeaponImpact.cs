using UnityEngine;

/// <summary>
/// How a hit looks: the hit effect (mode, an ImpactMode value) and how its damage number shows
/// (textMode, an ImpactTextMode value).
/// </summary>
[System.Serializable]
public class WeaponImpact {

    /// <summary>Hit effects by the weapon that causes them; the values are ImpactMode values.</summary>
    public enum ImpactFX {
        LaserBeam = ImpactMode.Beam
    }

    /// <summary>Damage number styles by weapon kind; the values are ImpactTextMode values.</summary>
    public enum HitMark {
        Melee = ImpactTextMode.Persistent
    }

    public int mode;
    public int textMode;

    /// <summary>A single hit with a plain damage number.</summary>
    public static WeaponImpact normal {
        get { return new WeaponImpact((int)ImpactMode.SingleHit, (int)ImpactTextMode.Normal); }
    }

    public WeaponImpact() : this((int)ImpactMode.SingleHit, (int)ImpactTextMode.Normal) { }

    public WeaponImpact(int mode, int textMode) {
        this.mode = mode;
        this.textMode = textMode;
    }

    public WeaponImpact(ImpactFX fx, HitMark mark) : this((int)fx, (int)mark) { }
}
