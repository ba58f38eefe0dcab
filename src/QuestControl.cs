using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's quest log (MainCanvas/QuestControl, its "MainPanel" the log window). It takes
/// quests (a delivery's package goes in the hold, a hunt's target is made), checks the objectives
/// when the character changes, a hideout is cleared or the player docks, completes quests (package
/// and goods handed over, rewards paid into the player's ship and character, chain quests given)
/// and drops quests that no longer apply.
/// Reach objectives: ReachKnowledge par1 knowledge type (PlayerCharacter.KnowledgeUp index),
/// par2 level; ReachLevel par1 character level; ReachReputation par1 faction, par2 rank.
/// NoObjective is met after par4 hours of play; Clear_Eliminate when par4 (left to eliminate) is 0.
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

    CargoSystem Hold
    {
        get
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            return player != null ? player.GetComponent<CargoSystem>() : null;
        }
    }

    static bool IsPackage(CargoItem c, int packageID)
    {
        CI_Data_Package p = c.extraData as CI_Data_Package;
        return p != null && p.packageID == packageID && c.stockStationID == -1;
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
    /// objectives are checked at once. A delivery's package (LoadPackage par2, numbered par1) goes
    /// in the hold; a hunt's generate event makes its target, a ship of the quest's faction (par1)
    /// in the sector at par1/par2, and the step becomes DefeatNPC (par1 the NPC, par3 the sector).
    /// </summary>
    public void AddQuest(Quest quest)
    {
        if (quest == null || Active == null) return;
        if (quest.id == 0) quest.id = QuestDB.NewQuestID();
        quest.timeStarted = GameData.timePlayed;
        for (int j = 0; j < quest.objectives.Length; j++)
        {
            QuestObjective o = quest.objectives[j];
            if (o.type == QuestObjectiveType.LoadPackage)
            {
                Hold.StoreItem(ItemEntry.ENTRY_ITEM, o.par2, ItemDB.GetItem(o.par2).rarity, 1, 0, -1, -1, new CI_Data_Package { packageID = o.par1 });
            }
            if (o.type == QuestObjectiveType.Generate && quest.generateEvents.Length > 0)
            {
                TSector sector = GameData.data.GetExistingSector(o.par1, o.par2);
                GameData.data.NPCs.Add(GameManager.instance.NewShipChar(quest.par1, quest.level));
                sector.NPCs.Add(GameData.data.NPCs.Count - 1);
                quest.objectives[j] = new QuestObjective { type = QuestObjectiveType.DefeatNPC, par1 = GameData.data.NPCs.Count - 1, par3 = sector.Index };
            }
        }
        Active.Add(quest);
        SideInfo.AddMsg(ColorSys.infoText2 + "<b>" + QuestDB.Name(quest) + "</b></color>");
        SoundSys.PlaySound(SoundID.Notification, true);
        VerifyReachObjectives();
        RefreshList();
    }

    // ----- Checking objectives -----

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

    /// <summary>
    /// GoToStation is met while docked at its station (stationID, -1 when not docking); the
    /// package and the asked goods (ObtainItem par1 type, par2 item, par4 amount) in the hold.
    /// </summary>
    bool ObjectiveMet(Quest q, QuestObjective o, int stationID)
    {
        switch (o.type)
        {
            case QuestObjectiveType.NoObjective:
                return GameData.timePlayed - q.timeStarted >= o.par4 * 3600f;
            case QuestObjectiveType.GoToStation:
                return o.par1 == stationID;
            case QuestObjectiveType.LoadPackage:
                return Hold.cargo.Exists(c => IsPackage(c, o.par1));
            case QuestObjectiveType.ObtainItem:
                return Hold.CheckCargoItemQuantity(o.par1, o.par2, -1, false) >= o.par4;
            case QuestObjectiveType.Clear_Eliminate:
                return o.par4 <= 0;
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
    /// Quests with an objective of this type whose objectives are all reached now are completed;
    /// docking at a station (stationID) completes the quests that end there. A DefeatNPC step is
    /// completed by its NPC's NPCDefeatVerify.
    /// </summary>
    public void VerifyQuestsByType(QuestObjectiveType type, int stationID = -1)
    {
        if (Active == null) return;

        for (int i = Active.Count - 1; i >= 0; i--)
        {
            Quest q = Active[i];
            if (QuestDB.GetQuestObjectiveIndex(q, type) >= 0 && System.Array.TrueForAll(q.objectives, o => ObjectiveMet(q, o, stationID)))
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
    /// Completes the active quest with this id (a defeated NPC's), if the player has it.
    /// </summary>
    public bool CompleteQuestIfActive(int id)
    {
        if (Active == null) return false;
        int index = Active.FindIndex(q => q.id == id);
        if (index < 0) return false;
        CompleteQuest(index);
        return true;
    }

    void CompleteQuest(int index)
    {
        Quest q = Active[index];
        Active.RemoveAt(index);
        // The package and the asked goods are handed over.
        foreach (QuestObjective o in q.objectives)
        {
            if (o.type == QuestObjectiveType.LoadPackage) Hold.cargo.RemoveAll(c => IsPackage(c, o.par1));
            if (o.type == QuestObjectiveType.ObtainItem) Hold.ConsumeItem(o.par1, o.par2, o.par4, -1);
        }
        GiveRewards(q);
        SideInfo.AddMsg(ColorSys.infoPos + "<b>" + QuestDB.Name(q) + "</b></color>");
        SoundSys.PlaySound(SoundID.LevelUp, true);
        if (q.chainQuests != null) q.chainQuests.ForEach(AddQuest);
        RefreshList();
    }

    /// <summary>
    /// An Item reward of type 8 teaches the blueprint of par2 (item type) and par3 (item id).
    /// </summary>
    void GiveRewards(Quest q)
    {
        if (q.rewards == null) return;
        CargoSystem cs = Hold;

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
                    if (r.par1 == 8) PChar.Char.AddBlueprint(r.par2, r.par3, 1);
                    else if (cs != null) cs.StoreItem(r.par1, r.par3, r.par2, 1);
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
