/// <summary>
/// Cargo space that equipment sets aside for one item (its required item, e.g. ammunition racks).
/// That item fills this space first, and only the rest counts against the normal cargo space.
/// </summary>
public class ExtraItemCargoSpace
{
    public int itemID;
    public float space;

    public ExtraItemCargoSpace(int itemID, float space)
    {
        this.itemID = itemID;
        this.space = space;
    }
}
