/// <summary>
/// Relation ranks, -3 to 3, in the bands of PChar.GetRepRank; the name of a rank is this value's
/// name (EquipmentDB prints (TFactionRelation)rank).
/// </summary>
public enum TFactionRelation
{
    Nemesis = -3,
    Hostile = -2,
    Unfriendly = -1,
    Neutral = 0,
    Friendly = 1,
    Honored = 2,
    Allied = 3
}
