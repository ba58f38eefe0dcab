// Board quests done and paid (issue 25): J9 reputation, J14 the board's rows, J33 the hunt's NPC defeat.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class QuestJobTests
{
    static readonly System.Func<Quest, bool>[] Wanted = { q => q.kind == QuestKind.Delivery, q => q.refCode == 7 || q.refCode == 8, q => q.refCode == 11 };

    static CargoSystem Hold() { return GameObject.FindGameObjectWithTag("Player").GetComponent<CargoSystem>(); }

    internal static void Hit(SpaceShip e, float dmg)
    {
        e.Apply_Damage(dmg, TDamage.baseNone, DamageType.IgnoreShields, e.transform.position, Hold().GetComponent<SpaceShip>(), WeaponImpact.normal);
    }

    // A station (its sector generated as on arrival) whose board offers a delivery, goods and a hunt.
    static bool Offers(Station s)
    {
        TSector sector = GameData.data.sectors[s.sectorIndex];
        if (!sector.generated) sector.GenerateSectorData(2);
        return Wanted.All(w => s.quests.Any(sq => w(sq.quest)));
    }

    // Beside the station, the dock key.
    static DockingUI DockAt(Station st)
    {
        GameObject.FindGameObjectWithTag("Player").transform.position = st.posV3 + new Vector3(5f, 0f, 5f);
        Harness.Run(0.2f);
        Harness.Press(GameOptions.defaultKeys.dockShip);
        DockingUI dock = GameObject.FindGameObjectWithTag("MainCanvas").transform.Find("StationDocking").GetComponent<DockingUI>();
        Assert.True(dock.playerDocked, "docked at " + st.stationName);
        return dock;
    }

    internal static DockingUI TravelAndDock(Station st)
    {
        GameManager.instance.gameData.MovePlayerToStation(st);
        SceneManager.LoadScene("Scene_1");
        Harness.Run(0.5f);
        return DockAt(st);
    }

    // The board's row of the first quest that matches, then Accept.
    internal static Quest Take(DockingUI dock, System.Func<Quest, bool> which)
    {
        int i = dock.station.quests.FindIndex(sq => which(sq.quest));
        Quest q = dock.station.quests[i].quest;
        dock.questContent.GetComponentsInChildren<StationQuestSlot>()[i].transform.Find("Button").GetComponent<Button>().onClick.Invoke();
        dock.questInfoPanel.transform.Find("BtnAccept").GetComponent<Button>().onClick.Invoke();
        Assert.Contains(q, PChar.Char.activeQuests);
        return q;
    }

    // A delivery, a goods quest and a hunt taken from a board: the package is put in the hold, the hunt's target
    // made in its sector; the package docked at its station, the target beaten there and the goods docked back
    // each complete their quest, and the board's faction pays credits, XP and reputation.
    [Fact]
    public void DeliveryGoodsAndHuntTakenFromABoardAreDoneAndPaid()
    {
        try
        {
            Station giver = null;
            for (int seed = 1; giver == null && seed < 20; seed++)
            {
                Harness.NewGame(seed);
                giver = GameData.data.stationList.FirstOrDefault(s => s.factionIndex > 0 && s.factionIndex < 5 && PChar.GetRepRank(s.factionIndex) > -3 && Offers(s));
            }
            DockingUI dock = TravelAndDock(giver);
            Quest delivery = Take(dock, Wanted[0]), goods = Take(dock, Wanted[1]), hunt = Take(dock, Wanted[2]);
            Assert.Contains(Hold().cargo, c => c.itemID == delivery.objectives[0].par2 && ((CI_Data_Package)c.extraData).packageID == delivery.objectives[0].par1);
            QuestObjective target = hunt.objectives[0];
            Assert.Equal(QuestObjectiveType.DefeatNPC, target.type);
            Assert.Contains(target.par1, GameData.data.sectors[target.par3].NPCs);
            Assert.Equal(hunt.par1, ((AICharacter)GameData.data.NPCs[target.par1]).factionIndex);
            float credits = Hold().credits, xp = PChar.Char.xpCount[0];
            int rep = PChar.Char.rep.value[giver.factionIndex];

            TravelAndDock(StationSystem.GetStation(delivery.objectives[1].par1, false));
            Assert.DoesNotContain(delivery, PChar.Char.activeQuests);
            Assert.DoesNotContain(Hold().cargo, c => c.extraData is CI_Data_Package);

            TSector huntSector = GameData.data.sectors[target.par3];
            GameManager.instance.gameData.GoToSector(huntSector.x, huntSector.y, 0f, 0f);
            Harness.Run(0.5f);
            SpaceShip npc = Object.FindObjectsOfType<AIControl>().Single(a => a.Char == GameData.data.NPCs[target.par1]).GetComponent<SpaceShip>();
            for (int i = 0; i < 20 && npc.currHP >= npc.baseHP * 0.3f; i++) Hit(npc, npc.baseHP * 0.2f);   // beaten, not destroyed
            Harness.Run(0.6f);
            Assert.DoesNotContain(hunt, PChar.Char.activeQuests);

            QuestObjective asked = goods.objectives[0];
            Hold().StoreItem(asked.par1, asked.par2, ItemDB.GetItem(asked.par2).rarity, asked.par4);
            int had = Hold().CheckCargoItemQuantity(asked.par1, asked.par2, -1, false);
            TravelAndDock(giver);
            Assert.DoesNotContain(goods, PChar.Char.activeQuests);
            Assert.Equal(had - asked.par4, Hold().CheckCargoItemQuantity(asked.par1, asked.par2, -1, false));
            Assert.True(Hold().credits > credits, "credits paid");
            Assert.True(PChar.Char.xpCount[0] > xp, "XP paid");
            Assert.True(PChar.Char.rep.value[giver.factionIndex] > rep, "reputation paid");
        }
        finally { Harness.End(); }
    }

    // A quest of that code put on the station's board, its steps set as the station sets them.
    internal static Quest Offer(Station st, int code, System.Action<QuestObjective[]> set)
    {
        Quest q = QuestDB.GetQuestForStation(code, 1, 0, 1, st.factionIndex);
        set(q.objectives);
        st.quests.Add(new StationQuest { quest = q });
        return q;
    }

    // Docking completes nothing whose steps are not met: goods short of the amount asked, a delivery whose package
    // is gone, a workshop's blueprint order before its hours (after them it teaches its blueprint), a clear-out
    // while a ship of its hideout is left (the last one destroyed clears the hideout and the quest, whose chain
    // quest docking back completes).
    [Fact]
    public void QuestsWhoseStepsAreNotMetStayOnDocking()
    {
        try
        {
            Harness.NewGame(3);
            TSector sector = GameData.data.GetCurrentSector();
            Station home = StationSystem.GetStation(sector.stationIDs[0], false);
            sector.hideouts.Add(new Hideout { type = HideoutType.Marauder, x = 600f, y = 0f, level = 1 });
            Item water = ItemDB.GetItem(1);
            Quest goods = Offer(home, 7, o => { o[0].par2 = water.id; o[0].par4 = 2; o[1].par1 = home.id; });
            Quest delivery = Offer(home, 3, o => { o[0].par1 = 4321; o[0].par2 = 55; o[1].par1 = home.id; });
            Quest order = Offer(home, 30, o => { o[0].par4 = 1; o[1].par1 = home.id; });
            order.rewards = new[] { new QuestReward { type = QuestRewardType.Item, par1 = 8, par2 = ItemEntry.ENTRY_SHIP, par3 = 2 } };
            Quest clear = Offer(home, 5, o => { o[0].par1 = sector.x; o[0].par2 = sector.y; o[0].par3 = 0; });
            Quest back = QuestDB.GetQuestForStation(6, 1, 0, 1, home.factionIndex);
            back.objectives[0].par1 = home.id;
            home.quests.Last().chainQuests.Add(back);
            SceneManager.LoadScene("Scene_1");
            Harness.Run(0.5f);
            AIControl[] marauders = Object.FindObjectsOfType<AIControl>().Where(a => Vector3.Distance(a.transform.position, new Vector3(600f, 0f, 0f)) < 100f).ToArray();
            Assert.Equal(3, marauders.Length);

            DockingUI dock = DockAt(home);
            Quest[] taken = { Take(dock, q => q == goods), Take(dock, q => q == delivery), Take(dock, q => q == order), Take(dock, q => q == clear) };
            Hold().cargo.RemoveAll(c => c.extraData is CI_Data_Package);
            int had = Hold().CheckCargoItemQuantity(3, water.id, -1, false);
            Hold().StoreItem(3, water.id, water.rarity, 1);
            Harness.Press(GameOptions.defaultKeys.launchShip);
            DockAt(home);
            Assert.All(taken, q => Assert.Contains(q, PChar.Char.activeQuests));
            Assert.Equal(had + 1, Hold().CheckCargoItemQuantity(3, water.id, -1, false));

            Harness.Press(GameOptions.defaultKeys.launchShip);
            Hold().StoreItem(3, water.id, water.rarity, 1);
            GameData.data.totalTimePlayed += 3600f;
            Assert.Null(PChar.Char.GetBlueprint(ItemEntry.ENTRY_SHIP, 2, true));
            for (int i = 0; i < 2; i++) Hit(marauders[i].GetComponent<SpaceShip>(), 1e6f);
            Assert.False(sector.hideouts[0].cleared);
            DockAt(home);
            Assert.Equal(new[] { delivery, clear }, PChar.Char.activeQuests.Intersect(taken));
            Assert.Equal(had, Hold().CheckCargoItemQuantity(3, water.id, -1, false));
            Assert.NotNull(PChar.Char.GetBlueprint(ItemEntry.ENTRY_SHIP, 2, true));

            Hit(marauders[2].GetComponent<SpaceShip>(), 1e6f);
            Assert.True(sector.hideouts[0].cleared);
            Assert.DoesNotContain(clear, PChar.Char.activeQuests);
            Assert.Contains(back, PChar.Char.activeQuests);
            Harness.Press(GameOptions.defaultKeys.launchShip);
            DockAt(home);
            Assert.DoesNotContain(back, PChar.Char.activeQuests);
        }
        finally { Harness.End(); }
    }
}
