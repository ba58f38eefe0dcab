/// <summary>
/// Shape of a fixed-size galaxy. GameDataInfo.IsQuadrantInsideGalaxyShape fills only Circular.
/// </summary>
public enum GalaxyShape
{
    Circular = 0,
    Sphere = 1
}
