/// <summary>
/// One-shot: when the toggle turns it on, every attack drone outside the hangar self-destructs,
/// with a beep for the player if any did. Active is then cleared so each press acts once.
/// </summary>
public class AE_DroneDetonator : ActiveEquipment
{
    public override void ActivateDeactivate(bool shiftPressed, UnityEngine.Transform target)
    {
        base.ActivateDeactivate(shiftPressed, target);
        if (active)
        {
            bool droneDestroyed = false;
            for (int i = 0; i < ss.attackDrones.Count; i++)
            {
                if (!ss.attackDrones[i].inHangar)
                {
                    droneDestroyed = true;
                    ss.attackDrones[i].SelfDestruct();
                }
            }
            if (droneDestroyed && isPlayer) SoundSys.PlaySound(SoundID.Beep1, true);
        }

        this.active = false;
    }
}
