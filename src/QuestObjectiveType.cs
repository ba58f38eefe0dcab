/// <summary>
/// Kinds of objective a quest step can have, starting with none.
/// </summary>
public enum QuestObjectiveType
{
    NoObjective,
    GoToStation,
    LoadPackage,
    ObtainItem,
    Clear_Eliminate,
    DefeatNPC,
    Generate,
    ReachKnowledge,
    ReachLevel,
    ReachReputation
}
