using UnityEngine;

/// <summary>
/// Loot filter switch: while on, the ship's lootfilter flag is set. The flag is cleared on every
/// ship stat update, so it is set again after one.
/// </summary>
public class AE_Lootfilter : ActiveEquipment
{
    protected override bool showBuffIcon { get { return isPlayer; } }

    public AE_Lootfilter()
    {
        this.saveState = true;
    }

    public override void AfterActivate()
    {
        base.AfterActivate();
        ss.lootfilter = true;
    }

    public override void AfterDeactivate()
    {
        base.AfterDeactivate();
        ss.lootfilter = false;
    }

    public override void AfterShipUpdate()
    {
        base.AfterShipUpdate();
        if (this.active) ss.lootfilter = true;
    }
}
