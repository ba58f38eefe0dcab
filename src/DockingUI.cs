using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Station docking screen ("StationDocking" under the main canvas). While the player is inside a
/// station's docking range, the dock key docks: the ship is hidden and the station's quest board
/// and crew for hire are listed. The launch key (or Undock) leaves.
/// </summary>
public class DockingUI : MonoBehaviour
{
    public Station station;
    public bool playerDocked;

    public GameObject dockingPanel;
    public GameObject dockPrompt;
    public Text stationNameText;
    public Transform questContent;
    public GameObject questSlotPrefab;
    public Transform crewContent;
    public GameObject crewSlotPrefab;
    public GameObject questInfoPanel;
    public Text questInfoText;
    public Text repairPriceText;
    public Text lightRepairPriceText;

    int selectedQuestIndex = -1;

    void Awake()
    {
        if (dockingPanel == null && transform.Find("DockingPanel") != null)
        {
            dockingPanel = transform.Find("DockingPanel").gameObject;
        }
        if (dockPrompt == null && transform.Find("DockPrompt") != null)
        {
            dockPrompt = transform.Find("DockPrompt").gameObject;
        }
        if (dockingPanel != null) dockingPanel.SetActive(false);
        if (dockPrompt != null) dockPrompt.SetActive(false);
        if (questInfoPanel != null) questInfoPanel.SetActive(false);
    }

    SpaceShip PlayerShip()
    {
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        return player != null ? player.GetComponent<SpaceShip>() : null;
    }

    public void EnterStationRange(Station newStation)
    {
        if (playerDocked) return;
        station = newStation;
        if (dockPrompt != null) dockPrompt.SetActive(true);
    }

    public void LeaveStationRange(Station oldStation)
    {
        if (playerDocked || station != oldStation) return;
        station = null;
        if (dockPrompt != null) dockPrompt.SetActive(false);
    }

    /// <summary>
    /// Docks at the station in range. Stations of factions that hate the player (rank -3 or
    /// lower) refuse.
    /// </summary>
    public bool Dock()
    {
        if (playerDocked || station == null || station.destroyed) return false;

        if (PChar.GetRepRank(station.factionIndex) <= -3)
        {
            SoundSys.PlaySound(SoundID.Error, true);
            return false;
        }

        SpaceShip ss = PlayerShip();
        if (ss == null) return false;

        playerDocked = true;
        if (ss.Rb != null)
        {
            ss.Rb.velocity = Vector3.zero;
            ss.Rb.angularVelocity = Vector3.zero;
        }
        ss.HideShip();

        station.UpdateData();
        QuestControl.instance.VerifyQuestsByType(QuestObjectiveType.GoToStation, station.id);
        if (Inventory.instance != null) Inventory.instance.currStation = station;
        GetComponentInChildren<Market>(true).Show(station);
        // The trade codex remembers the item prices of this market.
        if (station.market != null)
        {
            foreach (MarketItem mi in station.market)
            {
                if (mi.itemType == ItemEntry.ENTRY_ITEM) PChar.Char.codex.RegisterPrice(mi.itemID, mi.price, station.id);
            }
        }

        if (dockPrompt != null) dockPrompt.SetActive(false);
        if (dockingPanel != null) dockingPanel.SetActive(true);
        if (stationNameText != null) stationNameText.text = station.stationName + " [" + station.level + "]";
        // A workshop lists the bonuses it gives to the weapons crafted there.
        if (stationNameText != null && station.craftingBonuses != null) stationNameText.text += "\n\n" + station.craftingBonuses.GetStr();
        if (UICoverControl.inst != null) UICoverControl.inst.AdjustCoverSize(1);

        ShowQuests();
        ShowCrewForHire();
        ShowRepairPrices();
        SoundSys.PlaySound(SoundID.Loot, true);
        return true;
    }

    public void Undock()
    {
        if (!playerDocked) return;

        playerDocked = false;
        if (Inventory.instance != null) Inventory.instance.currStation = null;
        GetComponentInChildren<Market>(true).Show(null);
        CloseStationQuest();
        if (dockingPanel != null) dockingPanel.SetActive(false);
        // The workshop works for the docked station only: it closes with the launch.
        if (transform.Find("Workshop") != null) transform.Find("Workshop").gameObject.SetActive(false);

        SpaceShip ss = PlayerShip();
        if (ss != null)
        {
            ss.ShowShip(false);
        }
        SoundSys.PlaySound(SoundID.LaunchShip, true);
    }

    void ClearChildren(Transform parent)
    {
        for (int i = parent.childCount - 1; i >= 0; i--)
        {
            GameObject child = parent.GetChild(i).gameObject;
            child.SetActive(false);
            Destroy(child);
        }
    }

    public void ShowQuests()
    {
        if (questContent == null || questSlotPrefab == null || station == null) return;
        ClearChildren(questContent);
        if (station.quests == null || !station.hasQuests) return;

        for (int i = 0; i < station.quests.Count; i++)
        {
            StationQuest sq = station.quests[i];
            if (sq == null || sq.quest == null) continue;
            GameObject slot = Instantiate(questSlotPrefab, questContent);
            slot.SetActive(true);
            slot.GetComponent<StationQuestSlot>().Setup(i, sq.quest, sq);
        }
    }

    public void ShowCrewForHire()
    {
        if (crewContent == null || crewSlotPrefab == null || station == null) return;
        ClearChildren(crewContent);
        if (station.crewForHireIDs == null || !station.hasCrewForHire) return;

        for (int i = 0; i < station.crewForHireIDs.Count; i++)
        {
            GameObject slot = Instantiate(crewSlotPrefab, crewContent);
            slot.SetActive(true);
            CrewHireSlot chs = slot.GetComponent<CrewHireSlot>();
            chs.crewMember = CrewDB.GetCrewMember(station.crewForHireIDs[i]);
            chs.Setup(this);
        }
    }

    /// <summary>
    /// Hires a crew member offered here: needs the knowledge (PChar.CanHireCrew) and the price in
    /// credits. The hire goes to the ship's cargo as a crew entry and leaves the station's list.
    /// </summary>
    public bool HireCrew(int crewID)
    {
        if (station == null || station.crewForHireIDs == null || !station.crewForHireIDs.Contains(crewID)) return false;

        CrewMember crew = CrewDB.GetCrewMember(crewID);
        SpaceShip ss = PlayerShip();
        if (crew == null || ss == null) return false;

        if (!PChar.CanHireCrew(crew))
        {
            if (InfoPanelControl.inst != null) InfoPanelControl.inst.ShowWarning(crew.GetRequirementString(), 2, true);
            return false;
        }

        float price = crew.GetHirePrice();
        if (ss.cs.credits < price)
        {
            if (InfoPanelControl.inst != null) InfoPanelControl.inst.ShowWarning(Lang.Get(5, 379), 1, true);
            return false;
        }

        ss.cs.credits -= price;
        ss.cs.StoreItem(ItemEntry.ENTRY_CREW, crew.id, crew.rarity, 1, 0, -1, -1);
        station.crewForHireIDs.Remove(crewID);
        if (Inventory.instance != null) Inventory.instance.RefreshIfOpen(null, true, false);

        SoundSys.PlaySound(SoundID.Cash, true);
        ShowCrewForHire();
        return true;
    }

    void ShowRepairPrices()
    {
        SpaceShip ss = PlayerShip();
        if (station == null || ss == null) return;
        if (repairPriceText != null) repairPriceText.text = MarketSystem.GetSimplePriceString(station.GetRepairPrice(true, ss), true);
        if (lightRepairPriceText != null) lightRepairPriceText.text = MarketSystem.GetSimplePriceString(station.GetRepairPrice(false, ss), true);
    }

    /// <summary>
    /// Repairs the ship for the price the station asks (Station.GetRepairPrice): a full repair mends
    /// all the hull, a light one a tenth of it (above 90% hull it is a full one, at the full price).
    /// </summary>
    public bool RepairShip(bool full)
    {
        SpaceShip ss = PlayerShip();
        if (!playerDocked || station == null || ss == null || ss.currHP >= ss.baseHP) return false;

        float price = station.GetRepairPrice(full, ss);
        if (ss.cs.credits < price)
        {
            if (InfoPanelControl.inst != null) InfoPanelControl.inst.ShowWarning(Lang.Get(6, 34), 1, true);
            return false;
        }

        ss.cs.credits -= price;
        ss.Repair(full || ss.currHP > ss.baseHP * 0.9f ? ss.baseHP - ss.currHP : ss.baseHP / 10f);
        SoundSys.PlaySound(SoundID.Cash, true);
        ShowRepairPrices();
        return true;
    }

    /// <summary>
    /// Shows the quest at this index of the station's board; AcceptStationQuest takes it.
    /// </summary>
    public void OpenStationQuest(int questIndex)
    {
        if (station == null || station.quests == null || questIndex < 0 || questIndex >= station.quests.Count) return;

        selectedQuestIndex = questIndex;
        StationQuest sq = station.quests[questIndex];
        if (questInfoText != null)
        {
            questInfoText.text = QuestDB.NameFull(sq.quest, false, false) + "\n" + QuestDB.GetKnowledgeRequirementString(sq.quest);
        }
        if (questInfoPanel != null) questInfoPanel.SetActive(true);
        SoundSys.PlaySound(SoundID.Menu, false);
    }

    public void CloseStationQuest()
    {
        selectedQuestIndex = -1;
        if (questInfoPanel != null) questInfoPanel.SetActive(false);
    }

    /// <summary>
    /// Takes the open quest: it needs the reputation rank the board asks for.
    /// </summary>
    public bool AcceptStationQuest()
    {
        if (station == null || selectedQuestIndex < 0 || selectedQuestIndex >= station.quests.Count) return false;

        StationQuest sq = station.quests[selectedQuestIndex];
        if (sq.requiredRep > 0 && PChar.GetRepRank(station.factionIndex) < sq.requiredRep)
        {
            if (InfoPanelControl.inst != null) InfoPanelControl.inst.ShowWarning(QuestDB.GetReputationRequirementString(sq), 2, true);
            return false;
        }

        sq.quest.chainQuests = sq.chainQuests;
        QuestControl.instance.AddQuest(sq.quest);
        station.quests.RemoveAt(selectedQuestIndex);
        CloseStationQuest();
        ShowQuests();
        return true;
    }
}
