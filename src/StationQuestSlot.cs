/*
 * One entry in a station's quest list. Setup fills the name, knowledge and optional reputation
 * requirement, level, rank badges and kind icon from a Quest and its StationQuest. A click hands
 * the stored index back to DockingUI.OpenStationQuest. Child references are looked up lazily in
 * Validate, so Setup or a click can safely come before Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class StationQuestSlot : MonoBehaviour
{
    public int stationQuestIndex; // Index of the questData held by the StationQuest class.
    private DockingUI dockingUI;
    private GameObject imageRank1, imageRank2;
    private Image imageKind;
    private Text levelText;
    private Text questName;
    private Text requirement;

    void Start()
    {
        Validate();
        transform.GetChild(0).GetChild(0).gameObject.SetActive(false);
    }

    void Validate()
    {
        // dockingUI doubles as the marker that the lookups have run, since every field is set in
        // the same pass. DockingUI is expected exactly four parents up.
        if(dockingUI == null)
        {
            dockingUI = transform.parent.parent.parent.parent.GetComponent<DockingUI>();
            questName = transform.Find("Button").Find("QuestName").GetComponent<Text>();
            requirement = transform.Find("Button").Find("Requirement").GetComponent<Text>();
            levelText = transform.Find("Button").Find("LevelText").GetComponent<Text>();
            imageKind = transform.Find("Button").Find("ImageKind").GetComponent<Image>();
            imageRank1 = transform.Find("Button").Find("ImageRank1").gameObject;
            imageRank2 = transform.Find("Button").Find("ImageRank2").gameObject;
        }
    }

    public void Setup(int questIndex, Quest quest, StationQuest sQuest)
    {
        stationQuestIndex = questIndex;

        Validate();
        questName.text = QuestDB.NameFull(quest, false, false);
        requirement.text = QuestDB.GetKnowledgeRequirementString(quest);

        // Reputation text is appended to the knowledge text only when a positive reputation is
        // required.
        if (sQuest.requiredRep > 0) { requirement.text += QuestDB.GetReputationRequirementString(sQuest); }
        levelText.text = quest.level.ToString();
        // Ranks 1 and 2 each have their own badge; any other rank shows neither.
        imageRank1.SetActive(quest.rank == 1);
        imageRank2.SetActive(quest.rank == 2);

        // The icon is loaded from "Sprites/" plus the kind's name and hidden when no sprite is
        // found.
        Sprite spriteKind = ObjManager.GetSprite("Sprites/" + quest.kind.ToString());
        imageKind.sprite = spriteKind;
        imageKind.gameObject.SetActive(spriteKind != null);
    }

    public void SlotClick()
    {
        Validate();
        dockingUI.OpenStationQuest(stationQuestIndex);        
    }

}
