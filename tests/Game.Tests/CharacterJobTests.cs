// Character jobs (issue 7): J8 progression, J10 tutorials, J11 messages, J12 sound, J15 crew, each run in Scene_1
// after a new game started from the Menu, through the handlers the player's clicks and keys reach.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class CharacterJobTests
{
    // ---------- helpers ----------

    static Transform Canvas(string path)
    {
        // Each call searches again from the object tagged MainCanvas, so every path the tests pass
        // is relative to that canvas.
        return GameObject.FindGameObjectWithTag("MainCanvas").transform.Find(path);
    }

    // The lines of the side message log, in slot order.
    static List<Text> SideLines()
    {
        Transform side = Canvas("SideInfo");
        List<Text> lines = new List<Text>();
        // Each slot of SideInfo holds its Text on its first child, and the list keeps the child
        // order, which the tests read as oldest first: when the log is full, index 0 is the line
        // that drops out.
        for (int i = 0; i < side.childCount; i++) lines.Add(side.GetChild(i).GetChild(0).GetComponent<Text>());
        return lines;
    }

    static AudioSource Source(bool second)
    {
        Transform gm = GameObject.FindGameObjectWithTag("GameManager").transform;
        // The first source is the one on the GameManager object itself and the second is on its
        // child AudioSource2; the tests expect one-shot sounds on the second and clip playback on
        // the first.
        return second ? gm.Find("AudioSource2").GetComponent<AudioSource>() : gm.GetComponent<AudioSource>();
    }

    // A click on a skill slot: the left button released over it.
    static void ClickSkill(SkillSlot slot)
    {
        // The left button is held for one frame and released before the slot's EventTrigger gets
        // the click, and one more frame runs after it, so the slot sees the same order of input
        // and frames as a real click.
        Input.SetMouseButton(0, true);
        Harness.Run(Harness.Frame);
        Input.SetMouseButton(0, false);
        slot.GetComponent<EventTrigger>().OnPointerClick(null);
        Harness.Run(Harness.Frame);
    }

    // ---------- J8 progression ----------

    [Fact]
    public void XpPastTheNextLevelRaisesTheLevelAndTheSkillTreeSpendsThePoint()
    {
        try
        {
            Harness.NewGame();
            PlayerCharacter ch = PChar.Char;
            int level = ch.level, points = ch.skillPoints;
            // The amount is twice the XP still missing, so it passes the next level whatever the
            // current XP is. For example, with nextLevelXP 100 and currXP 40, 120 goes in; the
            // value EarnXP returns is what the log line must show, rounded to whole units by the
            // "0" format.
            float gained = PChar.EarnXP((PChar.nextLevelXP - ch.currXP) * 2f, 0, -1);

            Assert.Equal(level + 1, ch.level);
            Assert.Equal(points + 1, ch.skillPoints);
            // One level-up is checked through three signals: the side log line with the gained XP,
            // a floating text with its message, and the notification sound as a one-shot on the
            // second source.
            Assert.Contains(SideLines(), t => t.text == gained.ToString("0") + " " + Lang.Get(5, 1));
            Assert.Contains(Object.FindObjectsOfType<FloatingText>(), f => f.GetComponentInChildren<Text>().text.Contains(Lang.Get(5, 6)));
            Assert.Same(ObjManager.GetAudio("Audio/notif_2"), Source(true).lastOneShot);
            int stat;
            Assert.False(Steamworks.SteamUserStats.GetStat("stat_max_char_level", out stat));   // the store is not logged in
            Assert.Equal(0, stat);

            // The skill tree: skill 4 needs a point in skill 3.
            Canvas("PlayerUI/BtnCharacter").GetComponent<Button>().onClick.Invoke();   // the HUD button opens the character screen
            // The screen is given a tenth of a second of frames before its SkillSlot objects are
            // searched for.
            Harness.Run(0.1f);
            SkillSlot[] slots = Object.FindObjectsOfType<SkillSlot>();
            SkillSlot s3 = slots.First(s => s.skillReference.id == 3), s4 = slots.First(s => s.skillReference.id == 4);
            // Skill 0 serves only as the reference colour of an open slot: skill 4 is compared
            // against it before and after skill 3 is taken.
            SkillSlot s0 = slots.First(s => s.skillReference.id == 0);
            s4.GetComponent<EventTrigger>().OnPointerEnter(null);   // hover: the skill's tooltip
            Assert.True(Canvas("Tooltip").gameObject.activeSelf);
            Assert.Contains(SkillDB.GetSkill(4).skillName, Canvas("Tooltip/Text").GetComponent<Text>().text);
            s4.GetComponent<EventTrigger>().OnPointerExit(null);
            // Two points are set directly so each click can be counted: 2 stays 2 after the
            // refused click on skill 4, drops to 1 after skill 3, then to 0 after skill 4.
            ch.skillPoints = 2;
            Assert.NotEqual(s0.GetComponent<Image>().color, s4.GetComponent<Image>().color);   // skill 4 dimmed
            ClickSkill(s4);
            Assert.Equal(0, ch.SK[4]);                                    // prerequisite not met: refused
            Assert.Equal(2, ch.skillPoints);
            ClickSkill(s3);
            Assert.Equal(1, ch.SK[3]);
            Assert.Equal(1, ch.skillPoints);
            Assert.Equal("1", s3.transform.Find("Points/Text").GetComponent<Text>().text);
            Assert.Equal(s0.GetComponent<Image>().color, s4.GetComponent<Image>().color);   // skill 4 repainted as open
            ClickSkill(s4);
            Assert.Equal(1, ch.SK[4]);
            Assert.Equal(0, ch.skillPoints);
            ClickSkill(s3);
            Assert.Equal(1, ch.SK[3]);                                    // no point left: refused

            // Leadership (26) and Outstanding Pilot (46) exclude each other: taking one closes the other.
            SkillSlot s26 = slots.First(s => s.skillReference.id == 26), s46 = slots.First(s => s.skillReference.id == 46);
            // Five points, then three clicks (3, 3, 2) spend three of them. GetSkillTreeLevel(0)
            // then reads 5 because tree 0 already held one point each in skills 3 and 4, and 2
            // points remain.
            ch.skillPoints = 5;
            foreach (int id in new[] { 3, 3, 2 }) ClickSkill(slots.First(s => s.skillReference.id == id));
            Assert.Equal(5, ch.GetSkillTreeLevel(0));
            ClickSkill(s26);
            Assert.Equal(1, ch.SK[26]);
            // The first exclusive group records 1 once Leadership is taken. The following click on
            // 46 is refused with the point kept, so 1 of the 5 points is still left for NavCom.
            Assert.Equal(1, ch.exclusiveGroup[0]);
            ClickSkill(s46);
            Assert.Equal(0, ch.SK[46]);
            Assert.Equal(1, ch.skillPoints);
            ClickSkill(slots.First(s => s.skillReference.id == 43));   // NavCom follows Leadership
            Assert.Equal(1, ch.SK[43]);
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void KnowledgeGainsRaiseTheirValueWithAMessageAndFarLowerSourcesTeachNothing()
    {
        try
        {
            Harness.NewGame();
            PlayerCharacter ch = PChar.Char;
            int geology = ch.geology;
            // One call of GeologyUp need not raise the value, so up to 20 calls are made and the
            // loop stops at the first rise; the assert then demands exactly one step.
            for (int i = 0; i < 20 && ch.geology == geology; i++) PChar.GeologyUp();
            Assert.Equal(geology + 1, ch.geology);
            Assert.Contains(SideLines(), t => t.text.Contains("+1</b> " + Lang.Get(0, 96) + "!"));
            // The Geology tutorial (29) comes up as a side effect of the gain, yet its seen flag
            // stays 0, unlike ShowTutorial(14), which marks its flag at once.
            Assert.Equal("Geology", Canvas("Tutorial/Panel/Tittle").GetComponent<Text>().text);   // tutorial 29, shown
            Assert.Equal(0, ch.tutorialSeen[29]);                                                    // but not marked seen

            int tech = ch.techLevel;
            // A source three levels below the current tech teaches nothing and returns false. A
            // source one level above may still need several calls, hence the same 20-try loop.
            Assert.False(PChar.TechLevelUp(tech - 3, 0, 0f));
            Assert.Equal(tech, ch.techLevel);
            bool up = false;
            for (int i = 0; i < 20 && !up; i++) up = PChar.TechLevelUp(tech + 1, 0, 0f);
            Assert.Equal(tech + 1, ch.techLevel);
            Assert.Contains(SideLines(), t => t.text.Contains("+1</b> " + Lang.Get(0, 87) + "!"));

            // A perk earned and lost, each with its line in the log.
            PerkDB.AcquirePerk(302);
            Assert.True(PChar.HasPerk(302));
            Assert.Contains(SideLines(), t => t.text.Contains(Lang.Get(PerkDB.LangSection, 10, "<b>" + PerkDB.GetName(302) + "</b>")));
            // Removing the perk twice: the first call returns true and logs its line, and the
            // second returns false because the perk is already gone.
            Assert.True(PChar.RemovePerk(302));
            Assert.False(PChar.HasPerk(302));
            Assert.Contains(SideLines(), t => t.text.Contains(Lang.Get(0, 264, PerkDB.GetName(302) + "</b></color>")));
            Assert.False(PChar.RemovePerk(302));
        }
        finally { Harness.End(); }
    }

    // ---------- J10 tutorials ----------

    [Fact]
    public void ATutorialOpensWithItsTextPausesOnceAndClosesWithUIClose()
    {
        try
        {
            Harness.NewGame();
            TutorialControl tc = Canvas("Tutorial").GetComponent<TutorialControl>();
            Transform panel = Canvas("Tutorial/Panel");
            // Tutorial 14 fills the title and main text, sets Time.timeScale to 0 and marks
            // tutorialSeen[14] as 1 in the same call.
            PChar.ShowTutorial(14);
            Assert.True(tc.panelStatus);
            Assert.Equal("Weapon Overheat", panel.Find("Tittle").GetComponent<Text>().text);
            Assert.StartsWith("Firing a weapon slot for too long", panel.Find("MainText").GetComponent<Text>().text);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(1, PChar.Char.tutorialSeen[14]);

            // UIClose is held for one frame and then released; the panel closes and time runs at
            // scale 1 again.
            Input.SetButton("UIClose", true);
            Harness.Run(Harness.Frame);
            Input.SetButton("UIClose", false);
            Assert.False(tc.panelStatus);
            Assert.Equal(1f, Time.timeScale);
            PChar.ShowTutorial(14);
            Assert.False(tc.panelStatus);                                 // seen: not shown again
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void TutorialTogglesSaveThePauseOptionAndTurnTutorialsOff()
    {
        try
        {
            Harness.NewGame();
            TutorialControl tc = Canvas("Tutorial").GetComponent<TutorialControl>();
            Toggle pause = Canvas("Tutorial/Panel/PauseToggle").GetComponent<Toggle>();
            Toggle show = Canvas("Tutorial/Panel/ShowToggle").GetComponent<Toggle>();

            PChar.ShowTutorial(15);                                       // on the ignore list: no pause
            Assert.True(tc.panelStatus);
            Assert.Equal(1f, Time.timeScale);
            // Close is called directly here, not through UIClose, so the next tutorial starts from
            // a closed panel.
            tc.Close();
            Assert.False(tc.panelStatus);

            PChar.ShowTutorial(30);
            Assert.Equal(0f, Time.timeScale);
            pause.isOn = false;                                           // the player unticks "pause"
            Assert.Equal(1f, Time.timeScale);
            // The value is read again after PlayerPrefs.Reload. The default of 1 passed to GetInt
            // would show if the key had not been kept.
            Assert.Equal(0, PlayerPrefs.GetInt("PauseOnTutorial", 1));
            PlayerPrefs.Reload();
            Assert.Equal(0, PlayerPrefs.GetInt("PauseOnTutorial", 1));
            tc.Close();
            PChar.ShowTutorial(34);
            Assert.True(tc.panelStatus);
            Assert.Equal(1f, Time.timeScale);                             // shown as an info board

            show.isOn = false;                                            // the player turns tutorials off
            Assert.False(tc.panelStatus);
            Assert.False(PChar.Char.showTutorial);
            PChar.ShowTutorial(14);
            Assert.False(tc.panelStatus);
        }
        finally { PlayerPrefs.DeleteKey("PauseOnTutorial"); Harness.End(); }
    }

    // ---------- J11 messages ----------

    [Fact]
    public void SideMessagesFadeAfterFourSecondsAndUnlockCardsShowTheirTitles()
    {
        try
        {
            SpaceShip ship = Harness.NewGame();
            // Six seconds of frames run before the message is added.
            Harness.Run(6f);
            SideInfo.AddMsg("Hello pilot");
            Text line = SideLines().First(t => t.text == "Hello pilot");
            // Timeline from the message: at 3.5 s its alpha is still 1, at 4.5 s it has begun to
            // fall, and at 5.5 s it is 0.2 to three decimals, so the line fades without being
            // removed.
            Harness.Run(3.5f);
            Assert.Equal(1f, line.color.a);
            Harness.Run(1f);
            Assert.True(line.color.a < 1f, "fading");
            Harness.Run(1f);
            Assert.Equal(0.2f, line.color.a, 3);
            // A full log shifts up: the oldest line goes, the newest is at the bottom.
            int slots = SideLines().Count;
            for (int i = 0; i < slots + 2; i++) SideInfo.AddMsg("Line " + i);
            Assert.Equal("Line 2", SideLines()[0].text);
            Assert.Equal("Line " + (slots + 1), SideLines()[slots - 1].text);

            Transform side = Canvas("SidePanel");
            int cards = side.childCount;
            Perk perk = PerkDB.Get(0);
            SidePanel.ShowPerk(0, 1, true);
            ShipModelData model = ShipDB.GetModel(ship.shipData.shipModelID);
            SidePanel.ShowShipUnlock(model.id);
            CrewMember cm = CrewDB.CreateCrewMember(3, 1, 1, PersonalityType.Cheerful, false);
            SidePanel.ShowCrewmanUnlock(cm.id);
            // Each Show call adds one card as a new child of SidePanel in call order, so the three
            // new cards sit at indexes cards, cards + 1 and cards + 2.
            Assert.Equal(cards + 3, side.childCount);
            Assert.Contains(perk.Name(), side.GetChild(cards).Find("Title").GetComponent<Text>().text);
            Assert.Contains(model.modelName, side.GetChild(cards + 1).Find("Title").GetComponent<Text>().text);
            Assert.Contains(cm.aiChar.name, side.GetChild(cards + 2).Find("Title").GetComponent<Text>().text);
        }
        finally { Harness.End(); }
    }

    // ---------- J12 sound ----------

    [Fact]
    public void SoundsPlayByIdOnTheirSourceAtTheSfxVolume()
    {
        try
        {
            Harness.NewGame();
            int changes = 0;
            System.Action count = () => changes++;
            // The counter is attached only around SetSFXVolume and removed in a finally, so it
            // cannot stay subscribed to the static event. One volume change must raise the event
            // exactly once.
            SoundSys.OnChangeVolume += count;
            try { SoundSys.SetSFXVolume(0.4f); }
            finally { SoundSys.OnChangeVolume -= count; }
            Assert.Equal(1, changes);

            // Sound 21 plays as a one-shot on the second source, while PlaySound(3, false) sets
            // the first source's clip and plays it. Both sources carry the 0.4 SFX volume set
            // above.
            SoundSys.PlaySound(21);
            Assert.Same(ObjManager.GetAudio("Audio/cash"), Source(true).lastOneShot);
            Assert.Equal(0.4f, Source(true).volume, 3);
            SoundSys.PlaySound(3, false);
            Assert.Same(ObjManager.GetAudio("Audio/error_1"), Source(false).clip);
            Assert.True(Source(false).isPlaying);
            Assert.Equal(0.4f, Source(false).volume, 3);
        }
        finally { Harness.End(); }
    }

    // ---------- J15 crew ----------

    [Fact]
    public void CrewSeatedByTheDialogsCarryTheirBonusesToTheShip()
    {
        try
        {
            SpaceShip ship = Harness.NewGame();
            PlayerControl pc = ship.GetComponent<PlayerControl>();
            // A pilot with one acceleration bonus, tier 1 (greedy: a trade trait, nothing on speed), in the cargo as hired.
            CrewMember pilot = CrewDB.CreateCrewMember(1, 1, 1, PersonalityType.Greedy, false);
            CrewSkill skill = new CrewSkill((int)CrewPosition.Pilot, 0, 1, 1, pilot, true, null);
            // SkillShipBonus takes the bonus id and the tier, so this is bonus 2 (acceleration,
            // cast as CB_Acceleration further down) at tier 1.
            skill.bonuses[0] = new SkillShipBonus(2, 1);
            pilot.skills = new List<CrewSkill> { skill };
            // The pilot goes into the cargo as a crew entry; seating him must remove that entry,
            // which is checked once the seat is taken.
            ship.cs.StoreItem(ItemEntry.ENTRY_CREW, pilot.id, pilot.rarity, 1, 0, -1, -1);
            void Press(Transform parent, string path) { parent.Find(path).GetComponent<Button>().onClick.Invoke(); }
            // The inventory's row of the hired pilot opens the crew dialog; its seat buttons seat him.
            Press(Canvas(""), "PlayerUI/BtnInventory");
            // The pilot's row is the only cargo row whose BtnAssign is active. Single throws if
            // the cargo holds no such row or more than one.
            Transform pilotRow = Canvas("Inventory/Panel/Cargo").GetComponentsInChildren<CargoSlot>().Single(r => r.transform.Find("BtnAssign").gameObject.activeSelf).transform;
            Press(pilotRow, "BtnAssign");
            CrewAssignDialog dialog = Canvas("CrewAssignDialog").GetComponent<CrewAssignDialog>();
            Assert.True(dialog.gameObject.activeSelf);
            Harness.Run(0.1f);
            // The start ship's pilot seat is taken by the starting crew: refused with a warning.
            Assert.Equal(ship.crew.GetCapacity(CrewPosition.Pilot), ship.shipData.members.Count(m => m.position == CrewPosition.Pilot));
            Press(Canvas(""), "CrewAssignDialog/Panel/Positions/Pilot");
            Assert.True(dialog.gameObject.activeSelf);
            Assert.Equal(Lang.Get(SkillDB.LangSection, 230, CrewDB.GetPositionName(CrewPosition.Pilot)), Canvas("InfoPanel/Text").GetComponent<Text>().text);
            Assert.DoesNotContain(ship.shipData.members, m => m.crewMemberID == pilot.id);
            // With the seat freed (the starting pilot gone), the click seats the new pilot.
            ship.shipData.members.RemoveAll(m => m.position == CrewPosition.Pilot);
            pc.CalculateShip(true);
            float accel = ship.stats.acceleration;
            Press(Canvas(""), "CrewAssignDialog/Panel/Positions/Pilot");
            Assert.False(dialog.gameObject.activeSelf);
            Assert.Contains(ship.shipData.members, m => m.crewMemberID == pilot.id && m.position == CrewPosition.Pilot);
            Assert.DoesNotContain(ship.cs.cargo, c => c.itemType == ItemEntry.ENTRY_CREW && c.itemID == pilot.id);
            CB_Acceleration cb = (CB_Acceleration)ShipBonusDB.Get(2);
            // Expected gain is the tier-1 bonus × the pilot's rolled modifier × the class base
            // mass / 100. For example, a bonus of 10, a modifier of 1.0 and a base mass of 300
            // give +30; the class table is indexed from Puncher.
            float expected = cb.bonus[0] * pilot.skills[0].bonuses[0].modifier * GameDefinitions.shipClassDef[ship.shipClass - ShipClass.Puncher].baseMass / 100f;
            Assert.Equal(accel + expected, ship.stats.acceleration, 2);

            // A captain for a fleet ship: the row shows the crew member, hover shows the tooltip, click confirms.
            CrewMember captain = CrewDB.CreateCrewMember(1, 1, 1, PersonalityType.Cautious, false);
            CrewSkill turning = new CrewSkill((int)CrewPosition.Pilot, 0, 1, 1, captain, true, null);
            turning.bonuses[0] = new SkillShipBonus(4, 1);
            captain.skills = new List<CrewSkill> { turning };
            ship.cs.StoreItem(ItemEntry.ENTRY_CREW, captain.id, captain.rarity, 1, 0, -1, -1);
            // fighterPilot is set to the captain's requirement before the fleet dialog lists crew.
            PChar.Char.fighterPilot = captain.GetRequirement(true);
            PlayerFleetMember member = new PlayerFleetMember { name = "Wing", level = 1 };
            PChar.Char.mercenaries.Add(member);
            // The wing spawns 20 units to the right and joins the player's mercenaries. Half a
            // second of frames then runs before its turnSpeed is taken as the baseline.
            SpaceShip wing = GameManager.instance.SpawnShip(member, ship.transform.position + Vector3.right * 20f).GetComponent<SpaceShip>();
            pc.mercenaries.Add(wing.gameObject);
            Harness.Run(0.5f);
            float wingTurn = wing.stats.turnSpeed;
            // The HUD's fleet button shows the fleet; the wing's captain button opens the dialog.
            Press(Canvas(""), "PlayerUI/BtnFleet");
            Transform fleetRow = Canvas("Fleet/List").GetComponentsInChildren<FleetRow>().Single().transform;
            Press(fleetRow, "BtnCaptain");
            AssignCaptainDialog acd = Canvas("AssignCaptainDialog").GetComponent<AssignCaptainDialog>();
            Assert.True(acd.gameObject.activeSelf);
            Harness.Run(0.1f);
            CrewAssignSlot row = acd.GetComponentsInChildren<CrewAssignSlot>().Single();
            Assert.Contains(captain.aiChar.name, row.transform.Find("Button/CrewName").GetComponent<Text>().text);
            row.transform.Find("Button").GetComponent<EventTrigger>().OnPointerEnter(null);
            Assert.True(Canvas("Tooltip").gameObject.activeSelf);
            Assert.Contains(captain.aiChar.name, Canvas("Tooltip/Text").GetComponent<Text>().text);
            Press(row.transform, "Button");
            // Clicking the row stores the captain's id on the fleet member, takes him out of the
            // cargo, and raises the spawned ship's turnSpeed through his bonus 4, which the next
            // test ties to turnSpeed.
            Assert.Equal(captain.id, member.crewMemberID);
            Assert.True(wing.stats.turnSpeed > wingTurn, "the flying fleet ship carries its captain's bonus");
            Assert.False(acd.gameObject.activeSelf);
            Assert.DoesNotContain(ship.cs.cargo, c => c.itemType == ItemEntry.ENTRY_CREW && c.itemID == captain.id);
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void ACrewRowsTooltipListsEachOfTheMembersBonuses()
    {
        try
        {
            Harness.Dock(Harness.NewGame());
            // Docking opens the station panel, and the first CrewHireSlot found in its crew list
            // is the row under test.
            CrewHireSlot row = Canvas("StationDocking/DockingPanel/Crew/Content").GetComponentInChildren<CrewHireSlot>();
            row.GetComponent<EventTrigger>().OnPointerEnter(null);
            string tip = Canvas("Tooltip/Text").GetComponent<Text>().text;
            List<SkillShipBonus> bonuses = row.crewMember.GetAllSkillShipBonus();
            Assert.NotEmpty(bonuses);
            // Every bonus of the member must appear in the tooltip as its tier tag followed by
            // that bonus's own GetStr text, built with the member's level and modifier.
            foreach (SkillShipBonus b in bonuses) Assert.Contains("[T" + b.level + "] </b></color>" + b.GetShipBonus().GetStr(b.level, b.modifier, ColorSys.infoText3, true), tip);
        }
        finally { Harness.End(); }
    }

    [Fact]
    public void EveryCrewBonusRaisesItsStatByLevelAndModifierAndShowsItsLine()
    {
        try
        {
            SpaceShip ship = Harness.NewGame();
            ShipStats st = ship.stats;
            // The mass factor is the class base mass / 100; only acceleration (2) and strafe (5)
            // scale with it.
            float mass = GameDefinitions.shipClassDef[ship.shipClass - ShipClass.Puncher].baseMass / 100f;
            const int level = 2;
            const float mod = 1.1f;
            // warpDistance starts at 10 so that there is a drive for the warp bonus to add to; it
            // is set to 0 later to show the bonus then adds nothing.
            st.warpDistance = 10f;
            // Bonus id, the stat it moves, the stat expected from the old value and v = bonus x modifier, the shown value.
            System.Action<int, System.Func<float>, System.Func<float, float, float>, System.Func<float, string>> check = (id, stat, expect, shown) =>
            {
                CrewBonus cb = (CrewBonus)ShipBonusDB.Get(id);
                float v = cb.bonus[level - 1] * mod, before = stat();
                cb.ApplyBonus(ship, level, mod);
                Assert.True(System.Math.Abs(expect(before, v) - stat()) < 1e-3f, cb.GetType().Name + ": " + before + " -> " + stat());
                string line = cb.GetStr(level, mod, "<color=#ffffff>");
                Assert.Contains(shown(v), line);
                // The shown line must hold neither a doubled plus sign nor the text LANG.
                Assert.DoesNotContain("++", line);
                Assert.DoesNotContain("LANG", line);
            };
            check(0, () => st.baseEnergy, (b, v) => b * (1 + v), v => "+" + (v * 100).ToString("0") + "%");
            check(1, () => st.rawEnergyBonus, (b, v) => b + v, v => "+" + (v * 100).ToString("0") + "%");
            check(2, () => st.acceleration, (b, v) => b + v * mass, v => "+" + v.ToString("0"));
            check(3, () => st.maxSpeed, (b, v) => b * (1 + v), v => "+" + (v * 100).ToString("0") + "%");
            check(4, () => st.turnSpeed, (b, v) => b + v, v => "+" + v.ToString("0.#"));
            check(5, () => st.strafeSpeed, (b, v) => b + v * mass, v => "+" + v.ToString("0.#"));
            // Scanner, sensor and tech bonuses add whole numbers: v is rounded, so 1.65 adds 2 and
            // shows +2.
            check(6, () => st.scannerPower, (b, v) => b + Mathf.RoundToInt(v), v => "+" + v.ToString("0"));
            check(7, () => st.sensorPower, (b, v) => b + Mathf.RoundToInt(v), v => "+" + v.ToString("0"));
            check(8, () => st.warpDistance, (b, v) => b + v, v => "+" + v.ToString("0"));
            Assert.Contains("+1", ((CrewBonus)ShipBonusDB.Get(8)).GetStr(1, 0.7f, ""));   // the least navigation bonus shows
            check(9, () => st.techLevelBonus, (b, v) => b + Mathf.RoundToInt(v), v => "+" + v.ToString("0"));
            check(10, () => st.tradeMod, (b, v) => b + v, v => "+" + (v * 100).ToString("0.#") + "%");
            check(11, () => st.specialMetalBonus, (b, v) => b + v, v => "+" + (v * 100).ToString("0") + "%");
            st.warpDistance = 0f;                                         // no warp drive: no warp bonus
            check(8, () => st.warpDistance, (b, v) => b, v => "+" + v.ToString("0"));

            // Crew roll their bonuses from the crew bonus assets only, never from the workshop's ship enhancements.
            foreach (CrewPosition p in System.Enum.GetValues(typeof(CrewPosition)))
                Assert.All(CrewDB.GetBonusPool(p), id => Assert.False(ShipBonusDB.Get(id).isEnhancement, "enhancement " + id));

            // A crew member's bonus: modifier rolled in 0.7..1.2, the tier and its line; Prodigy lifts the second in command.
            SkillShipBonus sb = new SkillShipBonus(2, 2);
            Assert.InRange(sb.modifier, 0.7f, 1.2f);
            CB_Acceleration accel = (CB_Acceleration)ShipBonusDB.Get(2);
            string text = sb.GetString("<color=#ffffff>", ship, true, false);
            Assert.Contains("[T2]", text);
            // Tier 2 reads bonus[1], and the shown value is that entry times the rolled modifier
            // in whole units.
            Assert.Contains("+" + (accel.bonus[1] * sb.modifier).ToString("0"), text);
            // With Prodigy at 1, the line shows T3, and the value becomes the tier-3 entry
            // bonus[2] times a fixed 1.5 instead of the rolled modifier.
            PChar.Char.SK[(int)Skill.SkillID.Prodigy] = 1;
            text = sb.GetString("<color=#ffffff>", ship, true, false);
            Assert.Contains("T3", text);
            Assert.Contains("+" + (accel.bonus[2] * 1.5f).ToString("0"), text);
            // With the third argument false, the same bonus still shows [T2], so the Prodigy lift
            // is not shown in that case.
            Assert.Contains("[T2]", sb.GetString("<color=#ffffff>", ship, false, false));
        }
        finally { Harness.End(); }
    }
}
