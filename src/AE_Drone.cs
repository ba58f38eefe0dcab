/// <summary>
/// Equipment for drone type 1 or 2. Once the factory has set equipment, quantity and key,
/// AfterConstructor has the ship build the drones from the first effect value and energy cost. Each
/// toggle deploys or recalls them, with shift passing false. Type 2 refuses to turn on without a
/// target.
/// </summary>
public class AE_Drone : ActiveEquipment
{
    protected override bool showBuffIcon { get { return isPlayer; } }

    int droneType = 1;
    public AE_Drone(int type, SpaceShip ss, Equipment equip, int qnt)
    {
        this.droneType = type;
    }

    // The drones are made once the factory has set the key.
    public override void AfterConstructor()
    {
        ss.InstantiateDrones(droneType, qnt, (int)equipment.effects[0].value, equipment.energyCost, key, this);
    }

    public override void ActivateDeactivate(bool shiftPressed, UnityEngine.Transform target)
    {
        if (droneType == 2 && !active && target == null) { ipc.ShowWarning(Lang.Get(5,263), 1); return; } // Select a target

        base.ActivateDeactivate(shiftPressed, target);
        ss.DeployRecallDrones(droneType, !shiftPressed, this);
    }

    public override void AfterActivate()
    {
        this.ShowBuffIconGO(this.qnt > 1 ? this.qnt.ToString("0") : string.Empty, 0);
    }
}
