using UnityEngine;

/// <summary>
/// An asteroid of an asteroid field. It takes damage like any entity (melee weapons deal a quarter),
/// but it only breaks when the player's geology reaches requiredGeology.
/// </summary>
public class Asteroid : Entity
{
    public int asteroidFieldIndex = -1;
    public int requiredGeology;
    public bool minable = true;

    void OnEnable()
    {
        Mining.Register(this, PChar.Char != null ? PChar.Geology(true) : 0);
    }

    void OnDisable()
    {
        Mining.Unregister(this);
    }

    public void VerifyRequisite(int geology)
    {
        minable = geology >= requiredGeology;
    }

    public override bool CanDie()
    {
        return minable;
    }
}
