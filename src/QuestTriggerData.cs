using System;

/// <summary>
/// A quest to hand to the player once the play time reaches triggerTime
/// (GameDataInfo.AddQuestTrigger / VerifyQuestTriggers).
/// </summary>
[Serializable]
public class QuestTriggerData
{
    public int refCode;
    public float triggerTime;

    public QuestTriggerData(int refCode, float triggerTime)
    {
        this.refCode = refCode;
        this.triggerTime = triggerTime;
    }

    /// <summary>
    /// Gives the quest when its time has come; true when the trigger is spent and can be dropped.
    /// A quest the player already has or may not take is dropped without being given.
    /// </summary>
    public bool VerifyQuestTrigger()
    {
        if (GameData.timePlayed < triggerTime) return false;
        if (PChar.Char == null) return false;
        QuestDB.GiveQuestToPlayer(refCode);
        return true;
    }
}
