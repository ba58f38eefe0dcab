/// <summary>
/// Kind of hideout in a sector; only Marauder hideouts are offered as station contacts and quests.
/// </summary>
public enum HideoutType
{
    Marauder,
    Outlaw
}
