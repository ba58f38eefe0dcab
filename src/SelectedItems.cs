using System;

/// <summary>
/// One weapon component or modifier chosen in the workshop, with how many copies. Kept in weapon
/// presets, so it is saved.
/// </summary>
[Serializable]
public struct SelectedItems
{
    public int id;
    public int qnt;
}
