using System;

/// <summary>
/// A point of interest of a sector (TSector.generalPOI); derived classes say what it is.
/// </summary>
[Serializable]
public class SectorPOI
{
    public float x;
    public float y;
}
