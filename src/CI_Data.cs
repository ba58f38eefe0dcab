using System;

/// <summary>
/// Extra data carried by a single cargo item or loot (blueprint target, package number). Saved
/// with the cargo.
/// </summary>
[Serializable]
public class CI_Data
{
    /// <summary>
    /// The item this data stands for, when it stands for one (blueprints); null otherwise.
    /// </summary>
    public virtual GenericCargoItem genItem {
        get { return null; }
    }
}
