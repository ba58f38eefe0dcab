using UnityEngine;

/// <summary>
/// A debris field in the scene, placed by GameManager from the sector's DebrisField (its trigger's
/// radius is the field's). A ship holding the debris camouflage buff gets it switched on while inside
/// once its cooldown has passed, and off when it leaves.
/// </summary>
public class DebrisFieldControl : MonoBehaviour
{
    void OnTriggerStay(Collider other)
    {
        Camouflage(other, true);
    }

    void OnTriggerExit(Collider other)
    {
        Camouflage(other, false);
    }

    static void Camouflage(Collider other, bool inside)
    {
        SpaceShip ss = other.attachedRigidbody != null ? other.attachedRigidbody.GetComponent<SpaceShip>() : other.GetComponent<SpaceShip>();
        if (ss == null || ss.passiveBuffs == null) return;
        for (int i = 0; i < ss.passiveBuffs.Count; i++)
        {
            PB_DebrisCamouflage camo = ss.passiveBuffs[i] as PB_DebrisCamouflage;
            if (camo == null || camo.active == inside) continue;
            if (inside && camo.cooldownRemaining > 0) continue;
            camo.ActivateDeactivate(false);
        }
    }
}
