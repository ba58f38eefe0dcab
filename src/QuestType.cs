/// <summary>
/// Normal quests are scripted: on loading a game they are rebuilt from their QuestDB template,
/// keeping only id, par1, status and generated objectives (GameData.SetGameData). Generated quests
/// are made at stations and kept as saved. NONE marks a placeholder removed from station boards;
/// SpecialQuest entries are listed first on a board.
/// </summary>
public enum QuestType
{
    NONE,
    Normal,
    Generated,
    SpecialQuest
}
