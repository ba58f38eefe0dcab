using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's quest log (MainCanvas/QuestControl, its "MainPanel" the log window). It takes
/// quests, checks the "reach" objectives when the character changes, completes quests (rewards
/// paid into the player's ship and character) and drops quests that no longer apply.
/// Reach objectives: ReachKnowledge par1 knowledge type (PlayerCharacter.KnowledgeUp index),
/// par2 level; ReachLevel par1 character level; ReachReputation par1 faction, par2 rank.
/// </summary>
public class QuestControl : MonoBehaviour
{
    public static QuestControl instance;

    public GameObject mainPanel;
    public Text questListText;

    void Awake()
    {
        instance = this;
        if (mainPanel == null && transform.Find("MainPanel") != null)
        {
            mainPanel = transform.Find("MainPanel").gameObject;
        }
        if (questListText == null && mainPanel != null)
        {
            questListText = mainPanel.GetComponentInChildren<Text>(true);
        }
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    List<Quest> Active
    {
        get { return PChar.Char != null ? PChar.Char.activeQuests : null; }
    }

    // ----- Log window -----

    public void Open()
    {
        if (mainPanel == null) return;
        mainPanel.SetActive(true);
        RefreshList();
        if (UICoverControl.inst != null) UICoverControl.inst.AdjustCoverSize(0);
    }

    public void Close()
    {
        if (mainPanel != null) mainPanel.SetActive(false);
    }

    public void RefreshList()
    {
        if (questListText == null || Active == null) return;
        string s = string.Empty;
        for (int i = 0; i < Active.Count; i++)
        {
            s += QuestDB.NameFull(Active[i], true, true);
            if (Active[i].deliveryTime > 0)
            {
                s += "  " + QuestDB.GetTimeLeftToCompleteStr(Active[i], true);
            }
            s += "\n";
        }
        questListText.text = s;
    }

    // ----- Taking quests -----

    /// <summary>
    /// The player takes the quest (from a station board): timed from now, then its reach
    /// objectives are checked at once.
    /// </summary>
    public void AddQuest(Quest quest)
    {
        if (quest == null || Active == null) return;
        if (quest.id == 0) quest.id = QuestDB.NewQuestID();
        quest.timeStarted = GameData.timePlayed;
        Active.Add(quest);
        SideInfo.AddMsg(ColorSys.infoText2 + "<b>" + QuestDB.Name(quest) + "</b></color>");
        SoundSys.PlaySound(SoundID.Notification, true);
        VerifyReachObjectives();
        RefreshList();
    }

    // ----- Checking objectives -----

    bool IsReachType(QuestObjectiveType type)
    {
        return type == QuestObjectiveType.ReachKnowledge || type == QuestObjectiveType.ReachLevel || type == QuestObjectiveType.ReachReputation;
    }

    /// <summary>
    /// Knowledge by PlayerCharacter.KnowledgeUp index.
    /// </summary>
    int Knowledge(int type)
    {
        PlayerCharacter c = PChar.Char;
        switch (type)
        {
            case 0: return c.techLevel;
            case 1: return c.fighterPilot;
            case 2: return c.fleetCommander;
            case 3: return c.leadership;
            case 4: return c.geology;
            case 5: return c.explorer;
        }
        return 0;
    }

    bool ObjectiveMet(QuestObjective o)
    {
        switch (o.type)
        {
            case QuestObjectiveType.NoObjective:
                return true;
            case QuestObjectiveType.ReachKnowledge:
                return Knowledge(o.par1) >= o.par2;
            case QuestObjectiveType.ReachLevel:
                return PChar.Char.level >= o.par1;
            case QuestObjectiveType.ReachReputation:
                return PChar.GetRepRank(o.par1) >= o.par2;
        }
        return false;
    }

    /// <summary>
    /// Quests with an objective of this type whose objectives are all reached now are completed.
    /// Only objectives that are states of the character (the reach types and no objective) can be
    /// checked here.
    /// </summary>
    public void VerifyQuestsByType(QuestObjectiveType type)
    {
        if (Active == null) return;

        for (int i = Active.Count - 1; i >= 0; i--)
        {
            Quest q = Active[i];
            if (q.objectives == null) continue;

            bool hasType = false;
            bool allMet = true;
            for (int j = 0; j < q.objectives.Length; j++)
            {
                if (q.objectives[j].type == type) hasType = true;
                if (!IsReachType(q.objectives[j].type) && q.objectives[j].type != QuestObjectiveType.NoObjective)
                {
                    allMet = false;
                    break;
                }
                if (!ObjectiveMet(q.objectives[j])) allMet = false;
            }
            if (hasType && allMet)
            {
                CompleteQuest(i);
            }
        }
    }

    void VerifyReachObjectives()
    {
        VerifyQuestsByType(QuestObjectiveType.ReachKnowledge);
        VerifyQuestsByType(QuestObjectiveType.ReachLevel);
        VerifyQuestsByType(QuestObjectiveType.ReachReputation);
    }

    public void VerifyLevelReachQuests()
    {
        VerifyQuestsByType(QuestObjectiveType.ReachLevel);
    }

    /// <summary>
    /// Reputation changes come in bursts (spill-over to allies and enemies); the check waits for
    /// the burst to end.
    /// </summary>
    public void VerifyReputationReachQuests_Delayed()
    {
        CancelInvoke("VerifyReputationReachQuests");
        Invoke("VerifyReputationReachQuests", 0.5f);
    }

    void VerifyReputationReachQuests()
    {
        VerifyQuestsByType(QuestObjectiveType.ReachReputation);
    }

    // ----- Completing and removing -----

    /// <summary>
    /// Completes the active quest with this refCode (scripted events), if the player has it.
    /// </summary>
    public bool CompleteQuestIfActive(int refCode)
    {
        if (Active == null) return false;
        int index = Active.FindIndex(q => q.refCode == refCode);
        if (index < 0) return false;
        CompleteQuest(index);
        return true;
    }

    void CompleteQuest(int index)
    {
        Quest q = Active[index];
        Active.RemoveAt(index);
        GiveRewards(q);
        SideInfo.AddMsg(ColorSys.infoPos + "<b>" + QuestDB.Name(q) + "</b></color>");
        SoundSys.PlaySound(SoundID.LevelUp, true);
        RefreshList();
    }

    void GiveRewards(Quest q)
    {
        if (q.rewards == null) return;
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        CargoSystem cs = player != null ? player.GetComponent<CargoSystem>() : null;

        for (int i = 0; i < q.rewards.Length; i++)
        {
            QuestReward r = q.rewards[i];
            switch (r.type)
            {
                case QuestRewardType.Credits:
                    if (cs != null) cs.credits += r.par1;
                    else GameData.data.credits += r.par1;
                    break;
                case QuestRewardType.Experience:
                    PChar.EarnXP(r.par1, 0, q.level);
                    break;
                case QuestRewardType.Reputation:
                    PChar.AddRep(r.par1 < 0 ? (int)q.faction : r.par1, r.par2);
                    break;
                case QuestRewardType.Item:
                    if (cs != null) cs.StoreItem(r.par1, r.par3, r.par2, 1);
                    break;
                case QuestRewardType.Weapon:
                    if (cs != null)
                    {
                        int weaponIndex = r.par1 >= 0 ? r.par1 : WeaponForLevel(q.level);
                        if (weaponIndex >= 0) cs.StoreItem(1, weaponIndex, r.par2, 1);
                    }
                    break;
                case QuestRewardType.Equipment:
                    if (cs != null) cs.StoreItem(2, r.par1, r.par2, 1);
                    break;
            }
        }
    }

    /// <summary>
    /// The strongest weapon in the list not above the quest's level, -1 if none.
    /// </summary>
    int WeaponForLevel(int level)
    {
        int best = -1;
        List<TWeapon> list = GameData.data.weaponList;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i].itemLevel <= level && (best < 0 || list[i].itemLevel > list[best].itemLevel))
            {
                best = i;
            }
        }
        return best;
    }

    /// <summary>
    /// Quests whose time limit ran out and that fail on time-out (timeoutAction 1) are dropped.
    /// </summary>
    public void VerifyQuestTimeouts()
    {
        if (Active == null) return;
        int removed = Active.RemoveAll(q => q.timeoutAction == 1 && QuestDB.GetTimeLeftToComplete(q) <= 0f);
        if (removed > 0)
        {
            SoundSys.PlaySound(SoundID.Error, true);
            RefreshList();
        }
    }

    /// <summary>
    /// Leaving a sector drops the distress call quests (refCode) aimed at it: the ships calling
    /// for help are gone.
    /// </summary>
    public void RemoveDistressSignalQuests(int refCode, int sectorIndex)
    {
        if (Active == null) return;
        int removed = Active.RemoveAll(delegate (Quest q)
        {
            if (q.refCode != refCode || q.objectives == null) return false;
            for (int j = 0; j < q.objectives.Length; j++)
            {
                if (q.objectives[j].par3 == sectorIndex) return true;
            }
            return false;
        });
        if (removed > 0) RefreshList();
    }
}
