/// <summary>
/// Shape of a fixed-size galaxy. GameData.CreateGalaxy sets Sphere while
/// GameDataInfo.IsQuadrantInsideGalaxyShape fills only Circular (and SetMainQuadrantForFaction
/// retries until a quadrant is inside), so the two name the same round shape.
/// </summary>
public enum GalaxyShape
{
    Circular = 0,
    Sphere = Circular
}
