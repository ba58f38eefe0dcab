/*
 * Polls the ship on this object every half second and, the first time its HP falls below
 * HPthreashold of baseHP, runs the defeat consequences in order: add the deed, drop the special
 * loot, warp away if configured, complete the quest. The executed flag keeps them from repeating.
 */
using UnityEngine;

public class NPCDefeatVerify : MonoBehaviour {
	public NPCDefeatedAction actionWhenDefeated;
	public float HPthreashold = 0.3f;
	public int dropSpecialLootQnt;
	public LootStruct drop;
	public int questIDtoComplete = -1;
	public string deedToAddOnDefeat = "";
	public bool executed;
	private SpaceShip targetSS;

	private void Awake()
	{
		targetSS = transform.GetComponent<SpaceShip>();
		InvokeRepeating("VerifyNPCDefeated", 0.5f, 0.5f);
	}

	private void VerifyNPCDefeated()
	{
		if (targetSS == null) return;
		// With the default 0.3 and baseHP 200, this triggers once HP is below 60.
		if (!executed && targetSS.currHP < targetSS.baseHP * HPthreashold) {
			if (deedToAddOnDefeat != "") {
				GameData.data.AddDeed(deedToAddOnDefeat);
			}
			DropSpecialLoot();
			ExecuteDefeatedAction();
			// A negative quest ID, the default -1, means no quest is completed.
			if (questIDtoComplete >= 0)
				QuestControl.instance.CompleteQuestIfActive(questIDtoComplete);
			executed = true;
		}
	}

	private void DropSpecialLoot()
	{
		if (dropSpecialLootQnt > 0) {
			GameManager.instance.GetComponent<LootSystem>().InstantiateDrop(drop.itemType, drop.itemID, drop.rarity, transform.position, dropSpecialLootQnt, 0, 0, -1);
		}
	}

	private void ExecuteDefeatedAction()
	{
		if (actionWhenDefeated == NPCDefeatedAction.WarpAway) {
			AIControl ai = targetSS.GetComponent<AIControl>();
			if (ai) {
				ai.WarpDisappear(true);
			}
		}
	}
}
