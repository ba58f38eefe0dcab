using System;
using System.Collections.Generic;

/// <summary>
/// A quest: a template of the QuestDB asset, or a copy of one offered at a station or taken by the
/// player (PlayerCharacter.activeQuests, kept in the save). Templates are found by refCode; every
/// copy gets its own id.
/// </summary>
[Serializable]
public class Quest
{
    public int refCode;
    public int id;
    public QuestType type = QuestType.Normal;
    public QuestKind kind;
    public int level = 1;
    /// <summary>Difficulty tier shown on the board (0 to 2).</summary>
    public int rank;
    public TFaction faction;
    public int par1;
    public int status;
    /// <summary>First of the quest's three lines (name, description, end text) in QuestDB.LangSection.</summary>
    public int textIndex;
    public int startNPC = -1;
    public int finishNPC = -1;
    /// <summary>Minutes of play allowed from timeStarted; 0 for no limit.</summary>
    public int deliveryTime;
    /// <summary>What happens when deliveryTime runs out (0 nothing, 1 the quest fails).</summary>
    public int timeoutAction;
    /// <summary>Play time (GameData.timePlayed) when the player took the quest.</summary>
    public float timeStarted;
    public string spriteOverride1 = string.Empty;

    /// <summary>Knowledge needed to take the quest (index as PlayerCharacter.KnowledgeUp, -1 none) and its level.</summary>
    public int reqKnowledge = -1;
    public int reqKnowledgeLevel;

    /// <summary>Templates only: reaching repTriggerRank (same sign, at least as far) with repTriggerFaction gives the quest.</summary>
    public int repTriggerFaction = -1;
    public int repTriggerRank;

    public QuestObjective[] objectives = new QuestObjective[0];
    public QuestReward[] rewards = new QuestReward[0];
    public QuestEvent[] generateEvents = new QuestEvent[0];
    /// <summary>Quests given to the player when this one is completed (a board's StationQuest.chainQuests).</summary>
    public List<Quest> chainQuests;

    /// <summary>
    /// A copy with its own objective, reward and event arrays.
    /// </summary>
    public Quest Clone()
    {
        Quest q = (Quest)MemberwiseClone();
        q.objectives = objectives != null ? (QuestObjective[])objectives.Clone() : new QuestObjective[0];
        q.rewards = rewards != null ? (QuestReward[])rewards.Clone() : new QuestReward[0];
        q.generateEvents = generateEvents != null ? (QuestEvent[])generateEvents.Clone() : new QuestEvent[0];
        return q;
    }
}

/// <summary>
/// Kind of quest, also the name of its board icon ("Sprites/" + kind).
/// </summary>
public enum QuestKind
{
    Delivery,
    Transport,
    Combat,
    Exploration,
    Crafting,
    Story
}

/// <summary>
/// Something a quest makes happen when it starts (e.g. enemies spawned in the target sector);
/// par2 is the id of the station that gave the quest.
/// </summary>
[Serializable]
public struct QuestEvent
{
    public int type;
    public int par1;
    public int par2;
    public int par3;
}
