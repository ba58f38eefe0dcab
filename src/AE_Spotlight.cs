/*
 * Toggles the ship's spotlights by passing 1 or 0; the player's start from the saved lights
 * setting.
 */
using UnityEngine;

public class AE_Spotlight : ActiveEquipment
{
    public AE_Spotlight(SpaceShip ss)
    {
        if (ss.CompareTag("Player"))
        {
            this.active = GameData.data.lightsOn;
        }
    }

    public override void ActivateDeactivate(bool shiftPressed, Transform target)
    {
        base.ActivateDeactivate(shiftPressed, target);
        ss.TurnSpotlightsOnOff(active ? 1 : 0);
    }
}
