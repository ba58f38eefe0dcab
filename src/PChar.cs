/*
 * Holds the player character and the player's ship in static state and turns them into game
 * numbers: effective skills, fleet and carrier space, mining and loot bonuses, experience,
 * knowledge gains, reputation and perks. Most values add a ship-side stats bonus, taken from the
 * ship found through the "Player" tag, to a base stored on Char. Experience flows through EarnXP
 * into LevelUp and UpdateChar, which refresh the cached level thresholds and clamp stats to
 * maxLevel. Reputation changes go through AddRep, which can also shift allied and enemy factions
 * and then refresh the map and quests. Most members read Char without a null check, so Char is
 * expected to be set before they are called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class PChar
{
    /// <summary>
    /// Cache for the ship looked up by the ss property. It stays null until an object tagged
    /// "Player" exists.
    /// </summary>
    private static SpaceShip playerSpaceShip;

    public static PlayerCharacter Char { get; set; }

    /// <summary>
    /// A character counts as a marauder only while holding perk 305. RemovePerk clears a deed when
    /// that same perk is dropped.
    /// </summary>
    public static bool IsMarauder
    {
        get
        {
            return PChar.HasPerk(305);
        }
    }

    /// <summary>
    /// Either condition is enough. A character below itemLevel can still equip the item if the
    /// effective tech level, ship bonus included, reaches itemTL.
    /// </summary>
    public static bool CanEquipItem(int itemLevel, int itemTL)
    {
        return PChar.TechLevel() >= itemTL || PChar.Char.level >= itemLevel;
    }

    /// <summary>
    /// This is the effective tech level, which adds the ship's techLevelBonus. The techLevel
    /// property below returns only the stored base value.
    /// </summary>
    public static int TechLevel()
    {
        return PChar.Char.techLevel + PChar.ss.stats.techLevelBonus;
    }

    public static int techLevel
    {
        get
        {
            return PChar.Char.techLevel;
        }
    }

    /// <summary>
    /// Lazily finds the player ship by tag and caches it once found. If no object carries the tag,
    /// it returns null and the search is repeated on the next access.
    /// </summary>
    private static SpaceShip ss
    {
        get
        {
            if (PChar.playerSpaceShip == null && GameObject.FindGameObjectWithTag("Player"))
            {
                PChar.playerSpaceShip = GameObject.FindGameObjectWithTag("Player").GetComponent<SpaceShip>();
            }
            return PChar.playerSpaceShip;
        }
    }

    /// <summary>
    /// Space pilot is the stored fighterPilot value plus the ship's spacePilotBonus. Solo bonuses
    /// and crew hiring use this sum.
    /// </summary>
    public static int SpacePilot()
    {
        return PChar.Char.fighterPilot + PChar.ss.stats.spacePilotBonus;
    }

    /// <summary>
    /// Fleet capacity is built from the base value plus the ship bonus, plus 10 when the NavCom
    /// skill is exactly 1 and withBonus is set, plus the hull's hangar space. The hangar space is
    /// added whether or not withBonus is set. Example: base 20, ship bonus 5, NavCom taken, hangar
    /// 4 gives 39.
    /// </summary>
    public static int FleetCommander(bool withBonus)
    {
        int fleetCommander = PChar.Char.fleetCommander;
        fleetCommander += PChar.ss.stats.fleetCommanderBonus;
        if (PChar.Char.SK[(int)Skill.SkillID.NavCom] == 1 && withBonus)
        {
            fleetCommander += 10;
        }
        fleetCommander += PChar.ss.stats.modelData.hangarShipSpace;
        return fleetCommander;
    }

    public static int leadership
    {
        get
        {
            return PChar.Char.leadership;
        }
    }

    /// <summary>
    /// With withBonus false, only the stored geology is returned and the ship's geologyBonus is
    /// left out.
    /// </summary>
    public static int Geology(bool withBonus)
    {
        return PChar.Char.geology + ((!withBonus) ? 0 : PChar.ss.stats.geologyBonus);
    }

    public static int Explorer(bool withBonus)
    {
        return PChar.Char.explorer + ((!withBonus) ? 0 : PChar.ss.stats.explorerBonus);
    }

    /// <summary>
    /// The strong-signal multiplier is 1.5 times one plus the LootDetectStrong stat. Example: a
    /// stat of 0.2 gives 1.8, so a 100 range becomes 180 for strong signals and stays 100
    /// otherwise.
    /// </summary>
    public static float LootScannerRange(bool strongSignal)
    {
        float strongMultiplier = PChar.ss.stats.GetVarStatValue(VariableStatType.LootDetectStrong);
        strongMultiplier = 1.5f * (1f + strongMultiplier);
        return PChar.ss.stats.lootDetectionRange * ((!strongSignal) ? 1f : strongMultiplier);
    }

    public static bool HasLootSoundWarning()
    {
        return PChar.ss.stats.GetVarStatValue(VariableStatType.LootSoundWarning) > 0f;
    }

    public static int CarrierSpace()
    {
        return PChar.ss.stats.modelData.hangarShipSpace;
    }

    /// <summary>
    /// Only mercenaries flagged hangarDocked count toward carrier space, each adding its model's
    /// fleetSpaceOcupied.
    /// </summary>
    public static int GetCarrierSpaceOcupied()
    {
        int occupied = 0;
        for (int i = 0; i < PChar.Char.mercenaries.Count; i++)
        {
            if (PChar.Char.mercenaries[i].hangarDocked)
            {
                occupied += PChar.Char.mercenaries[i].ModelData().fleetSpaceOcupied;
            }
        }
        return occupied;
    }

    /// <summary>
    /// Counts only mercenaries whose runtime type is PlayerFleetMember. Hangar docking does not
    /// matter here.
    /// </summary>
    public static int GetFleetSpaceOcupied()
    {
        int occupied = 0;
        for (int i = 0; i < PChar.Char.mercenaries.Count; i++)
        {
            if (PChar.Char.mercenaries[i] is PlayerFleetMember)
            {
                occupied += PChar.Char.mercenaries[i].ModelData().fleetSpaceOcupied;
            }
        }
        return occupied;
    }

    /// <summary>
    /// Capacity includes the NavCom bonus. The result goes negative when the fleet occupies more
    /// than the capacity.
    /// </summary>
    public static int GetFreeFleetSpace()
    {
        return PChar.FleetCommander(true) - PChar.GetFleetSpaceOcupied();
    }

    /// <summary>
    /// Returns the list index of the first mercenary with IsSamHolo set, or -1 when none is found
    /// or the list is null.
    /// </summary>
    public static int IsSamHoloInTheFleet()
    {
        AIMercenaryCharacter mercenary = null;
        if (PChar.Char.mercenaries != null)
        {
            mercenary = PChar.Char.mercenaries.Find((AIMercenaryCharacter m) => m.IsSamHolo);
        }

        if (mercenary == null)
        {
            return -1;
        }

        return PChar.Char.mercenaries.IndexOf(mercenary);
    }

    /// <summary>
    /// A match needs both imgIndex and name to be equal. The index of the first match is returned,
    /// or -1.
    /// </summary>
    public static int IsCharacterInTheFleet(string name, int imgIndex)
    {
        AIMercenaryCharacter mercenary = null;
        if (PChar.Char.mercenaries != null)
        {
            mercenary = PChar.Char.mercenaries.Find((AIMercenaryCharacter m) => m.imgIndex == imgIndex && m.name == name);
        }

        if (mercenary == null)
        {
            return -1;
        }

        return PChar.Char.mercenaries.IndexOf(mercenary);
    }

    /// <summary>
    /// Looks up by the predefined index stored in Ind and returns the list index, or -1.
    /// </summary>
    public static int IsCharacterInTheFleet(int predefIndex)
    {
        AIMercenaryCharacter mercenary = null;
        if (PChar.Char.mercenaries != null)
        {
            mercenary = PChar.Char.mercenaries.Find((AIMercenaryCharacter m) => m.Ind == predefIndex);
        }

        if (mercenary == null)
        {
            return -1;
        }

        return PChar.Char.mercenaries.IndexOf(mercenary);
    }

    /// <summary>
    /// The base mining rate is 6, scaled by the Mining skill modifier and the ship's
    /// miningSpeedBonus. Example: a skill mod of 0.2 and a ship bonus of 0.1 give 6 × 1.2 × 1.1 =
    /// 7.92.
    /// </summary>
    public static float asteroidBonus
    {
        get
        {
            return 6f * (1f + PChar.SKMod((int)Skill.SkillID.Mining)) * (1f + PChar.ss.stats.miningSpeedBonus);
        }
    }

    public static string asteroidBonusStr
    {
        get
        {
            // An exact, unmodified 6 is shown plainly as "6x". Any other value is highlighted with
            // one decimal, so 7.92 shows as "7.9x".
            if (PChar.asteroidBonus == 6f)
            {
                return PChar.asteroidBonus + "x";
            }
            return string.Concat(new string[]
            {
                ColorSys.infoPos,
                "<b>",
                PChar.asteroidBonus.ToString("0.0"),
                "x</b></color>"
            });
        }
    }

    public static float miningLootBonus
    {
        get
        {
            // Each point in passive[3] adds 0.03. Example: a ship bonus of 0.1 and passive 4 give
            // 0.22.
            return PChar.ss.stats.miningLootBonus + PChar.Char.passive[3] * 0.03f;
        }
    }

    public static float scavengeBonus
    {
        get
        {
            return PChar.ss.stats.scavengeLootBonus;
        }
    }

    public static int scavengeTLChance
    {
        get
        {
            // Each Scavenger skill point adds 3 to the ship's scavengeTLBonus.
            return PChar.ss.stats.scavengeTLBonus + PChar.Char.SK[(int)Skill.SkillID.Scavenger] * 3;
        }
    }

    /// <summary>
    /// Skill modifiers only apply while the current ship is flagged as the player character's own.
    /// Otherwise the result is 0. The result is skill points times the skill's mod.
    /// </summary>
    public static float SKMod(int skillIndex)
    {
        if (!PChar.ss.shipData.isPlayerCharacter)
        {
            return 0f;
        }
        return PChar.Char.SK[skillIndex] * SkillDB.Skills[skillIndex].mod;
    }

    /// <summary>
    /// Converts the trade codex percentage into a fraction. For example, 15 becomes 0.15.
    /// </summary>
    public static float PriceDiscount()
    {
        return PChar.Char.GetTradeCodex() / 100f;
    }

    /// <summary>
    /// Returns 0 without granting anything when no player ship exists. Crew and fleet XP are split
    /// off before the max-level check, so they still earn at level 50.
    /// </summary>
    public static float EarnXP(float amount, int type, int baseLevel)
    {
        if (PChar.ss == null)
        {
            return 0f;
        }
        // Game mode 2 boosts all XP by half before the character's xpMod is applied.
        if (GameData.data.gameMode == 2)
        {
            amount *= 1.5f;
        }
        amount *= 1f + PChar.Char.xpMod;
        // Crew and fleet get 1.2 times the scaled amount, and the character keeps 0.65 times it.
        // Example: 100 in mode 2 with xpMod 0.2 is 180, so the crew gets 216 and the character
        // 117.
        float crewXP = amount * 1.2f;
        PChar.ss.crew.EarnXP(crewXP, type, baseLevel);
        GameManager.instance.AddXpToFleet(crewXP);
        amount *= 0.65f;
        if (PChar.Char.level >= PChar.maxLevel)
        {
            return 0f;
        }
        float textSize = 1f;
        string typeLabel = "";
        // Type 0 uses 5% per point of passive[0] and larger floating text. Example: 117 with
        // passive 2 becomes 128.7.
        if (type == 0)
        {
            amount *= 1f + PChar.Char.passive[type] * 0.05f;
            textSize = 1.5f;
            typeLabel = " " + Lang.Get(5, 1);
        }
        if (type == 1 || type == 2)
        {
            amount *= 1f + PChar.Char.passive[type] * 0.03f;
            if (type == 1)
            {
                typeLabel = " " + Lang.Get(5, 2);
            }
        }
        // Types 3 and 4 both scale with passive[3], and only type 4 adds a side-message label.
        if (type == 3 || type == 4)
        {
            amount *= 1f + PChar.Char.passive[3] * 0.03f;
            textSize = 1.5f;
            if (type == 4)
            {
                typeLabel = " " + Lang.Get(5, 3);
            }
        }
        // Type 5 reads passive[0] at 3% per point, not the 5% rate that type 0 uses.
        if (type == 5)
        {
            amount *= 1f + PChar.Char.passive[0] * 0.03f;
            typeLabel = " " + Lang.Get(5, 4);
        }
        if (type == 6)
        {
            amount *= 1f + PChar.Char.passive[4] * 0.03f;
            typeLabel = " " + Lang.Get(5, 5);
        }
        // The floor of 1 is applied before the low-level penalty below, so an outdated source can
        // still end below 1.
        if (amount < 1f)
        {
            amount = 1f;
        }
        int icon_Index = 5;
        // A baseLevel of -1 skips every level comparison, so no penalty, bonus or icon change is
        // applied.
        if (baseLevel != -1)
        {
            int minimumRelevantLevel = PChar.Char.GetMinimumRelevantLevel(PChar.Char.level);
            // A source below the character's minimum relevant level keeps only 5% of the amount
            // and uses icon 7. For type 2, tutorial 30 is shown without being marked as seen.
            if (baseLevel < minimumRelevantLevel)
            {
                icon_Index = 7;
                amount *= 0.05f;
                if (type == 2)
                {
                    PChar.ShowTutorial(30, false);
                }
            }
            // For type 1, each level the source is above the character adds 4%, capped at 20%.
            // Example: 7 levels above gives 0.28, capped to 0.2, so ×1.2 with icon 4.
            if (type == 1)
            {
                if (baseLevel > PChar.Char.level)
                {
                    float higherLevelBonus = (baseLevel - PChar.Char.level) * 0.04f;
                    if (higherLevelBonus > 0.2f)
                    {
                        higherLevelBonus = 0.2f;
                    }
                    amount *= 1f + higherLevelBonus;
                    icon_Index = 4;
                }
            }
        }
        // Only types that set a label post a side message. Type 2 and type 3 do not.
        if (typeLabel != "")
        {
            SideInfo.AddMsg(amount.ToString("0") + typeLabel);
        }
        PChar.Char.currXP += amount;
        PChar.Char.AddXpCount(type, amount);
        if (PChar.ss == null)
        {
            PChar.UpdateChar();
        }
        PChar.ss.hpBarControl.ShowFloatingText(amount.ToString("0") + " " + Lang.Get(5, 0), icon_Index, textSize);
        // Crossing the cached next-level threshold triggers LevelUp and asks for a ship
        // recalculation. Reaching level 26 or higher also abandons quest reference 1603.
        if (PChar.Char.currXP >= PChar.nextLevelXP)
        {
            PChar.LevelUp();
            PChar.ss.GetComponent<PlayerControl>().calculateShipASAP = true;
            if (PChar.Char.level >= 26)
            {
                PChar.Char.AbandonQuestRef(1603);
            }
        }
        return amount;
    }

    /// <summary>
    /// Knowledge from combat goes to space pilot when the player flies alone and to fleet commander
    /// when any mercenary is attached. The matching XP modifier is used for each.
    /// </summary>
    public static void VerifyCombatKnowledgeUp(AICharacter aiChar)
    {
        if (PChar.ss == null)
        {
            return;
        }
        int rank = aiChar.rank;
        int initialLevelBonus = 0;
        if (aiChar.level > PChar.Char.level)
        {
            initialLevelBonus = 1;
        }
        int knowledge = PChar.Char.fighterPilot;
        float modOverride = PChar.Char.spacePilotXpMod;
        bool solo = PChar.ss.GetComponent<PlayerControl>().mercenaries.Count == 0;
        if (!solo)
        {
            knowledge = PChar.Char.fleetCommander;
            modOverride = PChar.Char.fleetCommanderXpMod;
        }
        // A rank of zero or less means the enemy gives no knowledge. It is checked before the rank
        // multipliers, so a 0 stays 0.
        int relevantLevelRank = PChar.Char.GetRelevantLevelRank(knowledge, aiChar.level, initialLevelBonus, modOverride);
        if (relevantLevelRank <= 0)
        {
            return;
        }
        // Elite ranks multiply the gain: rank 1 doubles it and rank 2 multiplies it by five.
        // Example: 3 becomes 15 against a rank 2 enemy.
        if (rank == 1)
        {
            relevantLevelRank *= 2;
        }
        if (rank == 2)
        {
            relevantLevelRank *= 5;
        }
        if (solo)
        {
            PChar.SpacePilotUp(relevantLevelRank);
            return;
        }
        PChar.FleetCommanderUp(relevantLevelRank);
    }

    /// <summary>
    /// A modOverride of exactly 0 stands for "use the character's techLevelXpMod". The notice,
    /// sound and quest check follow only when KnowledgeUp reports success for slot 0.
    /// </summary>
    public static bool TechLevelUp(int basedTechLevel, int flatBonus, float modOverride)
    {
        if (modOverride == 0f)
        {
            modOverride = PChar.Char.techLevelXpMod;
        }
        int relevantLevelRank = PChar.Char.GetRelevantLevelRank(PChar.Char.techLevel, basedTechLevel, flatBonus, modOverride);
        if (relevantLevelRank <= 0)
        {
            return false;
        }
        if (!PChar.Char.KnowledgeUp(0, relevantLevelRank))
        {
            return false;
        }
        SideInfo.AddMsg(ColorSys.infoPos + "<b>+1</b> " + Lang.Get(0, 87) + "!</color>");
        SoundSys.PlaySound(SoundID.Knowledge, true);
        QuestControl.instance.VerifyQuestsByType(QuestObjectiveType.ReachKnowledge);
        return true;
    }

    /// <summary>
    /// Knowledge slot 1 is space pilot. The announcement and quest check run only when KnowledgeUp
    /// returns true.
    /// </summary>
    public static void SpacePilotUp(int value)
    {
        if (!PChar.Char.KnowledgeUp(1, value))
        {
            return;
        }
        SideInfo.AddMsg(ColorSys.infoPos + "<b>+1</b> " + Lang.Get(0, 90) + "!</color>");
        // Every multiple of 5 in effective space pilot unlocks a solo bonus rank. Example: 25
        // announces rank 5 and marks the ship for recalculation so ApplySoloFlyingBonuses can take
        // effect.
        if (PChar.SpacePilot() % 5 == 0)
        {
            string arg = ColorSys.silver + "<b>" + PChar.GetSpacePilotBonusDescription(PChar.SpacePilot() / 5) + "</b></color>";
            SideInfo.AddMsg(Lang.Get(0, 352, arg));
            PChar.ss.GetComponent<PlayerControl>().calculateShipASAP = true;
        }
        SoundSys.PlaySound(SoundID.Knowledge, true);
        QuestControl.instance.VerifyQuestsByType(QuestObjectiveType.ReachKnowledge);
    }

    public static void FleetCommanderUp(int value)
    {
        if (!PChar.Char.KnowledgeUp(2, value))
        {
            return;
        }
        SideInfo.AddMsg(ColorSys.infoPos + "<b>+1</b> " + Lang.Get(0, 93) + "!</color>");
        SoundSys.PlaySound(SoundID.Knowledge, true);
        QuestControl.instance.VerifyQuestsByType(QuestObjectiveType.ReachKnowledge);
    }

    public static void GeologyUp()
    {
        // The gain is 8 scaled by geologyXpMod and rounded. Example: a mod of 0.25 gives 10.
        int value = Mathf.RoundToInt(8f * (1f + PChar.Char.geologyXpMod));
        if (!PChar.Char.KnowledgeUp(4, value))
        {
            return;
        }
        SideInfo.AddMsg(ColorSys.infoPos + "<b>+1</b> " + Lang.Get(0, 96) + "!</color>");
        SoundSys.PlaySound(SoundID.Knowledge, true);
        QuestControl.instance.VerifyQuestsByType(QuestObjectiveType.ReachKnowledge);
        PChar.ShowTutorial(29, false);
        // After a successful gain, mining items are checked against the new geology value, ship
        // bonus included.
        Mining.VerifyItemWithRequisite(PChar.Geology(true));
    }

    /// <summary>
    /// Same override rule as TechLevelUp, using explorerXpMod. Unlike tech level, the gain is
    /// raised to at least 1, so every call feeds KnowledgeUp.
    /// </summary>
    public static void ExplorerUp(int levelBased, int flatBonus, float modOverride)
    {
        if (modOverride == 0f)
        {
            modOverride = PChar.Char.explorerXpMod;
        }
        int gain = PChar.Char.GetRelevantLevelRank(PChar.Char.explorer, levelBased, flatBonus, modOverride);
        if (gain <= 1)
        {
            gain = 1;
        }
        if (!PChar.Char.KnowledgeUp(5, gain))
        {
            return;
        }
        SideInfo.AddMsg(ColorSys.infoPos + "<b>+1</b> " + Lang.Get(0, 99) + "!</color>");
        PChar.ss.GetComponent<PlayerControl>().calculateShipASAP = true;
        SoundSys.PlaySound(SoundID.Knowledge, true);
        QuestControl.instance.VerifyQuestsByType(QuestObjectiveType.ReachKnowledge);
    }

    /// <summary>
    /// The first branch levels up once per call. The ship refresh, map and quest updates, and Steam
    /// stat run only after the last pending level.
    /// </summary>
    public static void LevelUp()
    {
        if (PChar.Char.level >= PChar.maxLevel)
        {
            return;
        }
        PChar.ss.hpBarControl.ShowFloatingText("<size=16>" + Lang.Get(5, 6) + "</size>", 5, 1.5f);
        SoundSys.PlaySound(SoundID.LevelUp, true);
        PChar.Char.LevelUP();
        // Pending level-ups come before UpdateChar, which clamps currXP below the next level.
        if (PChar.Char.level < PChar.maxLevel && PChar.Char.currXP >= PChar.Char.GetlevelEXP(PChar.Char.level + 1))
        {
            PChar.LevelUp();
        }
        else
        {
            PChar.UpdateChar();
            // Assumes objects tagged "GalaxyMap" and "MainCanvas" exist. A missing object would
            // make these lookups fail.
            GameObject.FindGameObjectWithTag("GalaxyMap").GetComponent<GalaxyMap>().ApplyCharacterChanges();
            GameObject.FindGameObjectWithTag("MainCanvas").transform.Find("QuestControl").GetComponent<QuestControl>().VerifyLevelReachQuests();
            // The Steam stat is only raised, never lowered, and only when
            // GameData.data.levelUnlocks is set.
            int currData;
            Steamworks.SteamUserStats.GetStat("stat_max_char_level", out currData);
            if (GameData.data.levelUnlocks && PChar.Char.level > currData)
            {
                Steamworks.SteamUserStats.SetStat("stat_max_char_level", PChar.Char.level);
                Steamworks.SteamUserStats.StoreStats();
            }
            // Perk 324 unlocks on reaching exactly level 10 when no deed "BoughtEquipmentOrShip"
            // exists and no faction reputation exceeds 999, that is, no faction is at rank 1 or
            // above.
            if (PChar.Char.level == 10 && !GameData.HasDeed("BoughtEquipmentOrShip") && !PChar.HasAnyRepOverValue(999))
            {
                PerkDB.Unlock(324);
            }
        }
        // Set on every call, including the nested calls for pending levels.
        GameManager.instance.checkLevelUpCount = 0.2f;
    }

    /// <summary>
    /// Strips "Alpha" from key names, so Alpha1 displays as "1".
    /// </summary>
    public static string ModifyKey(string key)
    {
        return key.Replace("Alpha", "");
    }

    public static string ModifyKey(KeyCode key)
    {
        return PChar.ModifyKey(key.ToString());
    }

    /// <summary>
    /// Either effective space pilot or fleet commander, with NavCom included, may meet the crew
    /// member's requirement.
    /// </summary>
    public static bool CanHireCrew(CrewMember crewMember)
    {
        int requirement = crewMember.GetRequirement(false);
        return PChar.SpacePilot() >= requirement || PChar.FleetCommander(true) >= requirement;
    }

    public static void VerifyLevelPerkUnlocks()
    {
        // Perk 202 is acquired when the level equals the cap exactly.
        if (PChar.Char.level == PChar.maxLevel)
        {
            PerkDB.AcquirePerk(202);
        }
    }

    /// <summary>
    /// Expires timed perks against GameData.timePlayed and decrements a deed every 300 seconds of
    /// play.
    /// </summary>
    public static void VerifyTimedUpdates()
    {
        float timePlayed = GameData.timePlayed;
        Perk perk = null;
        if (PChar.Char.perks != null)
        {
            for (int i = 0; i < PChar.Char.perks.Count; i++)
            {
                // Removing shifts the next perk into index i, so i steps back.
                perk = PerkDB.Get(PChar.Char.perks[i].perkID);
                // A perk with duration 0 or less never expires. Otherwise it is removed once play
                // time passes timeAcquired plus duration.
                if (perk.duration > 0f && timePlayed > PChar.Char.perks[i].timeAcquired + perk.duration)
                {
                    PChar.RemovePerk(PChar.Char.perks[i].perkID);
                    i--;
                }
            }
        }
        // A stored time of 0 is treated as unset, so the first call only starts the five-minute
        // window.
        if (PChar.Char.lastFiveMinuteCheckTime == 0f)
        {
            PChar.Char.lastFiveMinuteCheckTime = timePlayed;
        }
        // The deed is reduced once per elapsed window and the window restarts from the current
        // time, so a long gap still counts as one step.
        if (timePlayed - PChar.Char.lastFiveMinuteCheckTime >= 300f)
        {
            GameData.data.SubDeed("DestroyedIndSyndPMCShip");
            PChar.Char.lastFiveMinuteCheckTime = timePlayed;
        }
    }

    /// <summary>
    /// Spends one point and raises the skill. Passives are refreshed before CalculateShip so the
    /// recalculated ship sees the new values.
    /// </summary>
    public static void AddSkillPoint(int skillID)
    {
        PChar.Char.skillPoints--;
        PChar.Char.SK[skillID]++;
        PChar.Char.UpdatePassives();
        PChar.ss.GetComponent<PlayerControl>().CalculateShip(true);
        // Taking a Cartography point reveals connected sectors on the galaxy map.
        if (skillID == (int)Skill.SkillID.Cartography)
        {
            GameObject.FindGameObjectWithTag("GalaxyMap").GetComponent<GalaxyMap>().RevealConnectedSectors();
        }
        SoundSys.PlaySound(SoundID.Beep4, false);
    }

    public static float GetXPProgress()
    {
        if (PChar.Char != null)
        {
            // A cached next-level value of 0 means UpdateChar has not yet run. It is called to
            // fill both thresholds before dividing.
            if (PChar.nextLevelXP == 0f)
            {
                PChar.UpdateChar();
            }
            // Progress is the fraction of the current level's span already earned. Example:
            // thresholds 1000 and 2000 with 1500 XP give 0.5.
            return (PChar.Char.currXP - PChar.currLevelXP) / (PChar.nextLevelXP - PChar.currLevelXP);
        }
        return 0f;
    }

    public static string GetXpStats()
    {
        return PChar.Char.GetXpCount();
    }

    public static string GetGeneralStats()
    {
        // Builds the statistics panel from deed counters, with blank lines separating the combat,
        // exploration and mining groups.
        string text = string.Empty;
        text = text + Lang.Get(0, 390, "<b>" + GameData.data.GetDeedCount("DestroyedShip") + "</b>") + "\n";
        text = text + Lang.Get(0, 321, GameData.data.GetDeedCount("DefeatedHigherLevelEnemy")) + "\n";
        text = text + Lang.Get(0, 322, GameData.data.GetDeedCount("DefeatedHigherLevelBoss")) + "\n";
        text = text + Lang.Get(0, 391, "<b>" + GameData.data.GetDeedCount("DefeatedBossWithYachtOrShuttle") + "</b>") + "\n";
        text = text + Lang.Get(0, 392, "<b>" + GameData.data.GetDeedCount("DogfightWin") + "</b>") + "\n";
        text += "\n";
        text = text + Lang.Get(0, 393, "<b>" + GameData.data.GetDeedCount("ExploredNewSector") + "</b>") + "\n";
        text = text + Lang.Get(0, 394, "<b>" + GameData.data.GetDeedCount("FullyExploredSector") + "</b>") + "\n";
        text += "\n";
        text = text + Lang.Get(0, 395, "<b>" + GameData.data.GetDeedCount("ClearedAsteroidField") + "</b>") + "\n";
        return text + Lang.Get(0, 396, "<b>" + GameData.data.GetDeedCount("DestroyedJunk") + "</b>") + "\n";
    }

    public static void UpdateChar()
    {
        // Caches the current and next level thresholds for GetXPProgress and EarnXP. This must run
        // after any level change.
        PChar.currLevelXP = PChar.Char.GetlevelEXP(PChar.Char.level);
        PChar.nextLevelXP = PChar.Char.GetlevelEXP(PChar.Char.level + 1);
        if (PChar.Char.level == PChar.maxLevel)
        {
            // At the cap, XP is pinned to the max level's threshold.
            PChar.Char.currXP = PChar.Char.GetlevelEXP(PChar.maxLevel);
        }
        else
        {
            // Out-of-range XP is pulled back inside the current level: below the floor it becomes
            // floor plus 1, and at or above the next threshold it becomes that threshold minus
            // 500.
            if (PChar.Char.currXP < PChar.Char.GetlevelEXP(PChar.Char.level))
            {
                PChar.Char.currXP = PChar.Char.GetlevelEXP(PChar.Char.level) + 1f;
            }
            if (PChar.Char.currXP >= PChar.Char.GetlevelEXP(PChar.Char.level + 1))
            {
                PChar.Char.currXP = PChar.Char.GetlevelEXP(PChar.Char.level + 1) - 500f;
            }
        }
        // Reputation limits are rechecked only when a reputation object exists.
        if (PChar.Char.rep != null)
        {
            PChar.Char.UpdatePerkRepLimits();
            PChar.Char.rep.VerifyReputationLimits();
        }
        // Every knowledge stat is capped at maxLevel, 50.
        if (PChar.Char.techLevel > PChar.maxLevel)
        {
            PChar.Char.techLevel = PChar.maxLevel;
        }
        if (PChar.Char.fighterPilot > PChar.maxLevel)
        {
            PChar.Char.fighterPilot = PChar.maxLevel;
        }
        if (PChar.Char.fleetCommander > PChar.maxLevel)
        {
            PChar.Char.fleetCommander = PChar.maxLevel;
        }
        if (PChar.Char.geology > PChar.maxLevel)
        {
            PChar.Char.geology = PChar.maxLevel;
        }
        if (PChar.Char.explorer > PChar.maxLevel)
        {
            PChar.Char.explorer = PChar.maxLevel;
        }
        if (PChar.Char.leadership > PChar.maxLevel)
        {
            PChar.Char.leadership = PChar.maxLevel;
        }
    }

    /// <summary>
    /// Supports at most two prerequisites, since a skill with three would overflow the two-slot
    /// array. With zero prerequisites the result is false, because preReqMet[0] and preReqMet[1]
    /// default to false. A taken exclusive group always blocks the skill.
    /// </summary>
    public static bool VerifyPreReq(int skillID)
    {
        // Each prerequisite starts as met and is cleared when its Skill or SkillTree requirement
        // falls short. Other types stay met.
        Skill skill = SkillDB.GetSkill(skillID);
        bool[] preReqMet = new bool[2];
        for (int i = 0; i < skill.preReq.Count; i++)
        {
            preReqMet[i] = true;
            SkillPreReq skillPreReq = skill.preReq[i];
            if (skillPreReq.type == PreReqType.Skill && PChar.Char.SK[skillPreReq.skillID] < skillPreReq.qnt)
            {
                preReqMet[i] = false;
            }
            if (skillPreReq.type == PreReqType.SkillTree && PChar.Char.GetSkillTreeLevel(skillPreReq.skillID) < skillPreReq.qnt)
            {
                preReqMet[i] = false;
            }
        }
        if (skill.exclusiveGroup >= 0 && PChar.Char.exclusiveGroup[skill.exclusiveGroup] == 1)
        {
            return false;
        }
        // With exactly one prerequisite only slot 0 decides. Otherwise AND needs both slots and
        // the other mode needs either.
        if (skill.preReqMode == PreReqMode.AND)
        {
            return (skill.preReq.Count != 1) ? (preReqMet[0] && preReqMet[1]) : preReqMet[0];
        }
        return (skill.preReq.Count != 1) ? (preReqMet[0] || preReqMet[1]) : preReqMet[0];
    }

    /// <summary>
    /// Checks a single prerequisite by position. A type other than Skill or SkillTree always
    /// passes.
    /// </summary>
    public static bool VerifyPreReq(int skillID, int index)
    {
        SkillPreReq skillPreReq = SkillDB.GetSkill(skillID).preReq[index];
        return (skillPreReq.type != PreReqType.Skill || PChar.Char.SK[skillPreReq.skillID] >= skillPreReq.qnt) && (skillPreReq.type != PreReqType.SkillTree || PChar.Char.GetSkillTreeLevel(skillPreReq.skillID) >= skillPreReq.qnt);
    }

    /// <summary>
    /// Creates a default character named "Player" and an empty reputation when they are missing, so
    /// reputation reads do not hit null.
    /// </summary>
    public static void ValidateRep()
    {
        if (PChar.Char == null)
        {
            PChar.Char = new PlayerCharacter("Player");
        }
        if (PChar.Char.rep == null)
        {
            PChar.Char.rep = new Reputation();
        }
    }

    /// <summary>
    /// A negative faction id returns neutral 0 without indexing the array.
    /// </summary>
    public static int GetRep(int factionID)
    {
        PChar.ValidateRep();
        if (factionID >= 0)
        {
            return PChar.Char.rep.value[factionID];
        }
        return 0;
    }

    /// <summary>
    /// Maps reputation to ranks -3 to 3, with thresholds at ±1000, ±3000 and ±9000. Values from
    /// -999 to 999 give 0. Example: 2500 gives 1, -3000 gives -2, 9000 gives 3.
    /// </summary>
    public static int GetRepRank(int factionID)
    {
        int rep = PChar.GetRep(factionID);
        if (rep <= -9000)
        {
            return -3;
        }
        if (rep > -9000 && rep <= -3000)
        {
            return -2;
        }
        if (rep > -3000 && rep <= -1000)
        {
            return -1;
        }
        if (rep >= 1000 && rep < 3000)
        {
            return 1;
        }
        if (rep >= 3000 && rep < 9000)
        {
            return 2;
        }
        if (rep >= 9000)
        {
            return 3;
        }
        return 0;
    }

    public static string GetRepName(int id)
    {
        return FactionDB.GetRelationName(PChar.GetRep(id));
    }

    /// <summary>
    /// Returns the first faction index whose reputation is at least value, or -1. Index 0 is
    /// skipped for marauders.
    /// </summary>
    public static int GetAnyFactionWithMinReputation(int value)
    {
        for (int i = 0; i < PChar.Char.rep.value.Length; i++)
        {
            if (PChar.Char.rep.value[i] >= value && (i != 0 || !PChar.IsMarauder))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// The comparison is strict, so a faction at exactly value does not count.
    /// </summary>
    public static bool HasAnyRepOverValue(int value)
    {
        PChar.ValidateRep();
        for (int i = 0; i < PChar.Char.rep.value.Length; i++)
        {
            if (PChar.Char.rep.value[i] > value)
            {
                return true;
            }
        }
        return false;
    }

    public static string GetReputationString()
    {
        if (PChar.Char.rep == null)
        {
            PChar.Char.rep = new Reputation();
        }
        string text = "";
        // Faction 0 is left out of the listing, matching AddRep, which ignores it.
        for (int i = 1; i < FactionDB.count; i++)
        {
            int repRank = PChar.GetRepRank(i);
            string factionName = FactionDB.GetFaction(i).factionName;
            text += "\n\n";
            text = text + factionName + ": " + FactionDB.GetRelationName(PChar.Char.rep.value[i]) + " <b>(" + ColorSys.gray + "<size=14>" + PChar.Char.rep.value[i] + " / " + FactionDB.GetNextRankPoints(repRank) + "</size></color>)</b><size=14>\n";
            string pricesEffect = ColorSys.darkGray + Lang.Get(5, 28) + "</color>";
            string rewardsEffect = pricesEffect;
            // Each rank point is worth 3% on prices and 10% on rewards. Example: rank 2 shows 6%
            // and 20%, and rank -1 shows 3% and 10% in the negative wording.
            if (repRank > 0)
            {
                pricesEffect = ColorSys.infoPos + repRank * 3 + "%</color> " + Lang.Get(5, 29);
                rewardsEffect = ColorSys.infoPos + repRank * 10 + "%</color> " + Lang.Get(5, 29);
            }
            if (repRank < 0)
            {
                pricesEffect = ColorSys.infoNeg + repRank * -3 + "%</color> " + Lang.Get(5, 30);
                rewardsEffect = ColorSys.infoNeg + repRank * -10 + "%</color> " + Lang.Get(5, 30);
            }
            text = text + ColorSys.gray + "         " + Lang.Get(5, 31) + ": " + pricesEffect + "</color></size>";
            text = text + "<size=14>" + ColorSys.gray + "         " + Lang.Get(5, 32) + ": " + rewardsEffect + "</color></size>";
        }
        return text;
    }

    /// <summary>
    /// Moves reputation toward newValue through AddRep only when the change keeps its sign:
    /// increases only toward a positive target and decreases only toward a negative one. Example:
    /// -500 with a target of 0 does nothing. The final value depends on ApplyRepChange.
    /// </summary>
    public static void SetRep(int factionID, int newValue, bool allowSkills)
    {
        int difference = newValue - PChar.Char.rep.value[factionID];
        if (difference > 0 && newValue > 0)
        {
            PChar.AddRep(factionID, difference, false, -1, allowSkills);
            return;
        }
        if (difference < 0 && newValue < 0)
        {
            PChar.AddRep(factionID, difference, false, -1, allowSkills);
        }
    }

    /// <summary>
    /// Game mode 1 ignores all reputation changes, and faction 0 or a zero amount are ignored in
    /// every mode.
    /// </summary>
    public static void AddRep(int factionID, int baseAmount, bool reflect = false, int posRankLimit = -1, bool allowSkills = true)
    {
        if (GameData.data.gameMode == 1)
        {
            return;
        }
        bool hasShip = PChar.ss != null;
        if (factionID == 0 || baseAmount == 0)
        {
            return;
        }
        int repRank = PChar.GetRepRank(factionID);
        // With posRankLimit set, a gain is refused once the rank is at or beyond the limit on
        // either side. Example: a limit of 2 blocks gains at rank 2 and at rank -2. Losses always
        // pass.
        if (posRankLimit != -1 && baseAmount > 0 && (repRank >= posRankLimit || repRank <= -posRankLimit))
        {
            return;
        }
        // The applied change comes back from ApplyRepChange and may differ from baseAmount.
        // Messages show the returned value.
        int change = PChar.Char.rep.ApplyRepChange(factionID, baseAmount, allowSkills);
        bool rankChanged = false;
        string factionName = FactionDB.GetFaction(factionID).factionName;
        string colorPrefix = ColorSys.infoPos + "<b>+";
        string signPrefix = "+";
        if (change < 0)
        {
            colorPrefix = ColorSys.infoNeg + "<b>";
            signPrefix = "";
        }
        string floatingText = factionName + ": " + colorPrefix + change + "</b></color> " + Lang.Get(5, 33);
        string message = factionName + ": " + signPrefix + change + " " + Lang.Get(5, 33);
        if (hasShip)
        {
            PChar.ss.hpBarControl.ShowFloatingText(floatingText, 6, 1.5f);
        }
        SideInfo.AddMsg(message);
        bool reachedTopRank = false;
        // Ranks are compared before and after the change. On a change, the new relation name is
        // shown, a sound plays only for a rise, and rank-based perk unlocks and quest triggers
        // fire.
        if (repRank != PChar.GetRepRank(factionID))
        {
            SideInfo.AddMsg(factionName + " " + Lang.Get(5, 34) + " <b>" + FactionDB.GetRelationName(PChar.Char.rep.value[factionID]) + "</b>");
            if (repRank < PChar.GetRepRank(factionID))
            {
                SoundSys.PlaySound(SoundID.Notification, true);
            }
            rankChanged = true;
            PerkDB.VerifyUnlockByReputation(factionID, PChar.GetRepRank(factionID));
            QuestDB.TriggerByReputation(factionID, PChar.GetRepRank(factionID));
            if (PChar.GetRepRank(factionID) == 3)
            {
                reachedTopRank = true;
            }
        }
        // With reflect set, each allied faction gets half of baseAmount and each enemy faction
        // gets the opposite half. Example: 5 gives allies 2 and enemies -2, through integer
        // division.
        if (reflect)
        {
            List<Faction> alliedFactions = FactionDB.GetAlliedFactions(factionID);
            for (int i = 0; i < alliedFactions.Count; i++)
            {
                int allyID = (int)alliedFactions[i].faction;
                factionName = alliedFactions[i].factionName;
                repRank = PChar.GetRepRank(allyID);
                int allyChange = PChar.Char.rep.ApplyRepChange(allyID, baseAmount / 2, allowSkills);
                floatingText = factionName + ": " + colorPrefix + allyChange + "</b></color> " + Lang.Get(5, 33);
                string allyMessage = factionName + ": " + signPrefix + allyChange + " " + Lang.Get(5, 33);
                if (hasShip)
                {
                    PChar.ss.hpBarControl.ShowFloatingText(floatingText, 6, 1.5f);
                }
                SideInfo.AddMsg(allyMessage);
                if (repRank != PChar.GetRepRank(allyID))
                {
                    SideInfo.AddMsg(factionName + " " + Lang.Get(5, 34) + " <b>" + FactionDB.GetRelationName(PChar.Char.rep.value[allyID]) + "</b>");
                    if (repRank < PChar.GetRepRank(allyID))
                    {
                        SoundSys.PlaySound(SoundID.Notification, true);
                    }
                    rankChanged = true;
                    PerkDB.VerifyUnlockByReputation(allyID, PChar.GetRepRank(allyID));
                    QuestDB.TriggerByReputation(allyID, PChar.GetRepRank(allyID));
                    if (PChar.GetRepRank(allyID) == 3)
                    {
                        reachedTopRank = true;
                    }
                }
            }

            int enemyAmount = baseAmount / 2 * -1;
            colorPrefix = ColorSys.infoPos + "<b>+";
            signPrefix = "+";
            if (enemyAmount < 0)
            {
                colorPrefix = ColorSys.infoNeg + "<b>";
                signPrefix = "";
            }
            List<Faction> enemyFactions = FactionDB.GetEnemyFactions(factionID);
            int enemyChange = 0;
            for (int j = 0; j < enemyFactions.Count; j++)
            {
                int enemyID = (int)enemyFactions[j].faction;
                factionName = enemyFactions[j].factionName;
                repRank = PChar.GetRepRank(enemyID);
                enemyChange = PChar.Char.rep.ApplyRepChange(enemyID, enemyAmount, allowSkills);
                floatingText = factionName + ": " + colorPrefix + enemyChange + "</b></color> " + Lang.Get(5, 33);
                string enemyMessage = factionName + ": " + signPrefix + enemyChange + " " + Lang.Get(5, 33);
                if (PChar.ss)
                {
                    PChar.ss.hpBarControl.ShowFloatingText(floatingText, 6, 1.5f);
                }
                SideInfo.AddMsg(enemyMessage);
                if (repRank != PChar.GetRepRank(enemyID))
                {
                    SideInfo.AddMsg(factionName + " " + Lang.Get(5, 34) + " <b>" + FactionDB.GetRelationName(PChar.Char.rep.value[enemyID]) + "</b>");
                    if (repRank < PChar.GetRepRank(enemyID))
                    {
                        SoundSys.PlaySound(SoundID.Notification, true);
                    }
                    rankChanged = true;
                    PerkDB.VerifyUnlockByReputation(enemyID, PChar.GetRepRank(enemyID));
                    QuestDB.TriggerByReputation(enemyID, PChar.GetRepRank(enemyID));
                    if (PChar.GetRepRank(enemyID) == 3)
                    {
                        reachedTopRank = true;
                    }
                }
            }
        }
        // After all factions are changed, limits are enforced once, and a rank change refreshes
        // friendly fire and the galaxy map.
        PChar.Char.rep.VerifyReputationLimits();
        if (rankChanged && hasShip)
        {
            PChar.ss.RefreshFriendlyFireSystem();
        }
        // Allied sectors are recomputed when any touched faction reached rank 3.
        if (reachedTopRank)
        {
            GameData.data.UpdateAlliedSectors();
        }
        if (rankChanged && GameObject.FindGameObjectWithTag("GalaxyMap"))
        {
            GameObject.FindGameObjectWithTag("GalaxyMap").GetComponent<GalaxyMap>().ApplyCharacterChanges();
        }
        if (hasShip)
        {
            QuestControl.instance.VerifyReputationReachQuests_Delayed();
        }
    }

    /// <summary>
    /// Nothing is shown without a character, with tutorials turned off, or without a ship. With
    /// setAsSeen false, the same tutorial can appear again.
    /// </summary>
    public static void ShowTutorial(int code, bool setAsSeen = true)
    {
        if (PChar.Char == null || !PChar.Char.showTutorial || PChar.ss == null)
        {
            return;
        }
        Tutorial.Validate();
        // Aim mode 1 swaps the code for its controller variant before the seen check, so the seen
        // flag is stored under the swapped code.
        if (PChar.ss.GetComponent<PlayerControl>().aimMode == 1)
        {
            code = Tutorial.CheckReplaceCodeForController(code);
        }
        if (PChar.Char.tutorialSeen[code] == 0)
        {
            Tutorial.Show(code);
            if (setAsSeen)
            {
                PChar.Char.tutorialSeen[code] = 1;
            }
        }
    }

    /// <summary>
    /// Adding a perk the character already holds does nothing. The perk list is created on first
    /// use.
    /// </summary>
    public static void AddPerk(int perkID)
    {
        if (PChar.HasPerk(perkID))
        {
            return;
        }
        if (PChar.Char.perks == null)
        {
            PChar.Char.perks = new List<CharPerk>();
        }
        PChar.Char.perks.Add(new CharPerk(perkID));
        // Reputation limits are refreshed before the perk's reputation changes are applied, so
        // those changes already run under the new limits.
        PChar.Char.UpdatePerkRepLimits();
        PChar.ApplyPerkRepChanges(PerkDB.Get(perkID));
        if (PChar.ss)
        {
            PChar.ss.GetComponent<PlayerControl>().calculateShipASAP = true;
        }
    }

    public static void ApplyPerkRepChanges(Perk perk)
    {
        if (perk.repChanges != null)
        {
            for (int i = 0; i < perk.repChanges.Length; i++)
            {
                ReputationChange reputationChange = perk.repChanges[i];
                // A set-to-rank entry with rank 0 only lifts negative reputation up to 0. Any
                // other rank sets reputation to that rank's value plus the modifier through
                // SetRep.
                if (reputationChange.setToRank)
                {
                    if (reputationChange.setRankValue == 0)
                    {
                        if (PChar.GetRep((int)reputationChange.faction) < 0)
                        {
                            PChar.AddRep((int)reputationChange.faction, -PChar.GetRep((int)reputationChange.faction), false, -1, false);
                        }
                    }
                    else
                    {
                        PChar.SetRep((int)reputationChange.faction, FactionDB.GetRelationValue(reputationChange.setRankValue) + reputationChange.modifier, true);
                    }
                }
                else if (PChar.ss)
                {
                    PChar.AddRep((int)reputationChange.faction, reputationChange.modifier, false, -1, true);
                }
            }
        }
    }

    public static string GetExplorerBonus()
    {
        string text = "<size=16><b>" + Lang.Get(5, 395) + "</b></size><size=14>\n";
        string labelColor = ColorSys.infoText3;
        // Each explorer point gives +10, +15, 0.75% and -0.5%. Example: 12 shows +120, +180, 9%
        // and -6%.
        int explorer = PChar.Explorer(true);
        text = text + "\n" + labelColor + Lang.Get(5, 396) + ":</color> <b>+" + (explorer * 10).ToString("0") + "</b>\n";
        text = text + "\n" + labelColor + Lang.Get(5, 398) + " (" + Lang.Get(5, 397) + "):</color> <b>+" + (explorer * 15).ToString("0") + "</b>\n";
        text = text + "\n" + labelColor + Lang.Get(5, 402, "</color><b>" + (explorer * 0.75f).ToString("0.##") + "%</b>" + labelColor) + "</color>\n";
        text = text + "\n<b>-" + (explorer * 0.5f).ToString("0.#") + "%</b> " + labelColor + Lang.Get(5, 389) + "</color>\n";
        return text + "</size>";
    }

    public static string GetFleetCommanderBonus()
    {
        string text = "<size=16><b>" + Lang.Get(5, 400) + "</b></size>\n<size=13>";
        string labelColor = ColorSys.infoText3;
        int fleetCommander = PChar.FleetCommander(true);
        text = text + "\n" + labelColor + Lang.Get(5, 401, "</color><b>" + fleetCommander + "</b>");
        // Lists the fleet space used by ship classes 1 to 6, read from definitions 0 to 5 and
        // labeled with text ids 101 to 106.
        for (int i = 1; i < 7; i++)
        {
            int fleetSpaceUsed = GameManager.predefinitions.shipClassDefinitions[i - 1].fleetSpaceUsed;
            text = text + "\n" + labelColor + Lang.Get(5, 100 + i) + ":</color> <b>" + fleetSpaceUsed + "</b>";
        }
        return text + "</size>";
    }

    public static string GetSpacePilotBonus()
    {
        string text = "<size=16><b>" + Lang.Get(0, 350) + "</b></size>\n<size=13>";
        int spacePilot = PChar.SpacePilot();
        // Any fleet member triggers a warning line, since solo bonuses are skipped while a fleet
        // is present.
        if (PChar.Char.GetFleetSize > 0)
        {
            text = text + "\n" + ColorSys.infoNeg + Lang.Get(0, 351) + "</color>\n";
        }
        for (int i = 1; i <= 12; i++)
        {
            text = text + "\n" + PChar.GetSpacePilotBonusString(i, spacePilot);
        }
        return text + "</size>";
    }

    /// <summary>
    /// Rank r needs 5 × r space pilot and is shown as a two-digit requirement. Example: rank 1
    /// displays "(05)". Locked ranks show "?".
    /// </summary>
    public static string GetSpacePilotBonusString(int rank, int playerSpacePilot)
    {
        int requiredPilot = rank * 5;
        string color = ColorSys.mediumGray;
        string description = "<b>?</b>";
        if (playerSpacePilot >= requiredPilot)
        {
            color = ColorSys.silver;
            description = PChar.GetSpacePilotBonusDescription(rank);
        }
        return color + "<b>(" + requiredPilot.ToString("00") + ")</b></color> " + description;
    }

    private static string GetSpacePilotBonusDescription(int rank)
    {
        string labelColor = ColorSys.infoText3;
        string description = string.Empty;
        string critNote = Lang.Get(5, 349) + "</color>";
        string armorNote = Lang.Get(5, 354) + "</color>";
        switch (rank)
        {
            case 1:
                description = labelColor + Lang.Get(5, 229, Lang.Get(5, 236), "+2");
                break;
            case 2:
                description = labelColor + Lang.Get(0, 365) + ":</color> <b>+18</b>";
                break;
            case 3:
                description = labelColor + Lang.Get(5, 323) + ":</color> <b>+3</b>, <b>+3%</b>";
                break;
            case 4:
                description = labelColor + Lang.Get(5, 124) + ":</color> <b>+5</b> " + Lang.perSec;
                break;
            case 5:
                description = labelColor + Lang.Get(23, 155) + ":</color> <b>+3%</b>";
                break;
            case 6:
                description = labelColor + Lang.Get(5, 332, "</color><b>15%</b>" + labelColor) + "</color>";
                break;
            case 7:
                description = labelColor + Lang.Get(0, 399) + ":</color> <b>+100</b>, <b>+5%</b>";
                break;
            case 8:
                description = labelColor + Lang.Get(5, 229, Lang.Get(5, 236), "+6") + "\n\t   " + labelColor + Lang.Get(0, 365) + ":</color> <b>+27</b>";
                break;
            case 9:
                description = labelColor + Lang.Get(5, 334) + ":</color> <b>+2</b>";
                break;
            case 10:
                description = labelColor + Lang.Get(5, 333) + ":</color> <b>+4</b>";
                break;
            case 11:
                {
                    string highlightColor = ColorSys.infoText2;
                    description = highlightColor + Lang.Get(5, 140) + ":</color> <b>+15%</b> " + highlightColor + critNote + "\n\t   " + highlightColor + Lang.Get(0, 365) + ":</color> <b>+60</b> " + highlightColor + armorNote;
                    break;
                }
            case 12:
                // The rank 12 text picks its inner string by ship class: 10 above class 3 and 40
                // otherwise.
                description = ColorSys.infoText2 + Lang.Get(23, 161, "<b>" + Lang.Get(23, (PChar.ss.shipClass > 3) ? 10 : 40) + "</b>") + "</color>";
                break;
        }
        return description;
    }

    /// <summary>
    /// Adds the stat change for one unlocked rank to the current ship. Cargo, weapon space and
    /// equipment space change only on the player character's own ship.
    /// </summary>
    private static void ApplySpacePilotBonus(int rank)
    {
        switch (rank)
        {
            case 1:
                PChar.ss.dmgBonus += 0.02f;
                break;
            case 2:
                PChar.ss.armor += 18;
                break;
            case 3:
                if (PChar.ss.shipData.isPlayerCharacter)
                {
                    // Flat +3 first, then 3% rounded. Example: 100 cargo becomes 103, then 106.
                    PChar.ss.cs.cargoSpace += 3;
                    PChar.ss.cs.cargoSpace = Mathf.RoundToInt(PChar.ss.cs.cargoSpace * 1.03f);
                }
                break;
            case 4:
                PChar.ss.stats.weaponCooling += 5f;
                break;
            case 5:
                PChar.ss.stats.globalEfficiencyBonus += 0.03f;
                break;
            case 6:
                // This rank sets the energy control modifier instead of adding to it.
                PChar.ss.stats.energyControlModifier = 0.15f;
                break;
            case 7:
                // Flat +100 first, then 5% rounded. Example: 1000 HP becomes 1100, then 1155.
                PChar.ss.stats.baseHP += 100f;
                PChar.ss.stats.baseHP = Mathf.RoundToInt(PChar.ss.stats.baseHP * 1.05f);
                break;
            case 8:
                PChar.ss.dmgBonus += 0.06f;
                PChar.ss.armor += 27;
                break;
            case 9:
                if (PChar.ss.shipData.isPlayerCharacter)
                {
                    PChar.ss.shipData.weaponSpace += 2f;
                }
                break;
            case 10:
                if (PChar.ss.shipData.isPlayerCharacter)
                {
                    PChar.ss.shipData.equipmentSpace += 4;
                }
                break;
            case 11:
                PChar.ss.stats.flux_critChanceBonus += 15f;
                PChar.ss.stats.noFlux_Armor += 60;
                break;
        }
    }

    /// <summary>
    /// Solo bonuses need an empty fleet. Every rank up to the effective space pilot divided by 5 is
    /// applied. Example: 23 applies ranks 1 to 4.
    /// </summary>
    public static void ApplySoloFlyingBonuses()
    {
        if (PChar.Char.GetFleetSize > 0)
        {
            return;
        }
        int spacePilot = PChar.SpacePilot();
        for (int i = 1; i < 13; i++)
        {
            if (spacePilot >= i * 5)
            {
                PChar.ApplySpacePilotBonus(i);
            }
        }
        PChar.ss.stats.globalEfficiencyBonus += PChar.ss.stats.soloGlobalEfficiencyBonus;
    }

    /// <summary>
    /// Removes the first perk with this id, announces it and refreshes reputation limits. Returns
    /// false when the character does not hold the perk.
    /// </summary>
    public static bool RemovePerk(int perkID)
    {
        if (PChar.Char.perks != null)
        {
            for (int i = 0; i < PChar.Char.perks.Count; i++)
            {
                if (PChar.Char.perks[i].perkID == perkID)
                {
                    Perk perk = PerkDB.Get(perkID);
                    SideInfo.AddMsg(ColorSys.infoText2 + "<b>" + Lang.Get(0, 264, perk.Name() + "</b></color>"));
                    PChar.Char.perks.RemoveAt(i);
                    PChar.Char.UpdatePerkRepLimits();
                    if (perkID == 305)
                    {
                        GameData.data.RemoveDeed("DestroyedIndSyndPMCShip");
                    }
                    return true;
                }
            }
        }
        return false;
    }

    public static bool HasPerk(int perkID)
    {
        return PChar.Char.HasPerk(perkID);
    }

    /// <summary>
    /// Returns the first held perk of type Background, or null. Ids that PerkDB cannot resolve are
    /// skipped.
    /// </summary>
    public static Perk GetBackgroundPerk()
    {
        if (PChar.Char.perks != null)
        {
            for (int i = 0; i < PChar.Char.perks.Count; i++)
            {
                Perk perk = PerkDB.Get(PChar.Char.perks[i].perkID);
                if (perk != null && perk.type == PerkType.Background)
                {
                    return perk;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Adding seconds to timeAcquired delays expiry in VerifyTimedUpdates by the same amount. Only
    /// the first matching entry is changed.
    /// </summary>
    public static bool ExtendTempPerk(int perkID, float seconds)
    {
        if (PChar.Char.perks != null)
        {
            for (int i = 0; i < PChar.Char.perks.Count; i++)
            {
                if (PChar.Char.perks[i].perkID == perkID)
                {
                    PChar.Char.perks[i].timeAcquired += seconds;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Threshold for the current level, cached by UpdateChar. The 0 default marks the cache as not
    /// yet filled.
    /// </summary>
    public static float currLevelXP = 0f;

    /// <summary>
    /// Threshold for the next level. EarnXP compares against it, and GetXPProgress treats 0 as not
    /// yet computed.
    /// </summary>
    public static float nextLevelXP = 0f;

    /// <summary>
    /// Cap shared by character level and every knowledge stat clamped in UpdateChar.
    /// </summary>
    public static readonly int maxLevel = 50;
}
