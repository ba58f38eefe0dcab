/*
 * Keeps one static, lazily loaded catalogue of Equipment assets from the Resources folder
 * "Equipments", along with the thruster trail, exhaust and shield effect assets. Almost every
 * accessor goes through ValidateDatabase, so the first access triggers the load, and ClearDatabase
 * makes the next access reload. GetEquipment resolves an id to an entry, and the other helpers
 * build on it. GetEquipmentByType remaps a base id to a variant that fits a ship class and an AI
 * character. The random pickers widen their filters until enough candidates qualify. The aggregate
 * helpers sum effect values over installed equipment lists, and GetEquipmentString assembles a
 * rich-text tooltip.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System;

public class EquipmentDB {
    /// <summary>
    /// Holds instantiated copies of the loaded assets. After SortList runs, a list position no
    /// longer matches an id, so lookups by id search with Find instead of indexing.
    /// </summary>
    private static List<Equipment> equipments;
    /// <summary>
    /// LoadDatabaseForce sets this flag before it calls ValidateDatabase and SortList. Without that
    /// order, ValidateDatabase would call LoadDatabase, which would call LoadDatabaseForce again,
    /// and the calls would recurse.
    /// </summary>
    private static bool databaseLoaded = false;

    // Effects
    private static Material[] thrusterTrailMats;
    private static Material[] thrusterExhaustMats;
    private static GameObject[] shieldFX;


    public static int count {
        get {
            ValidateDatabase();
            return equipments.Count;
        }
    }


    /// <summary>
    /// Guarantees a non-null list and a completed load before any read, so callers never see an
    /// uninitialised catalogue.
    /// </summary>
    private static void ValidateDatabase() {
        if (equipments == null) {
            equipments = new List<Equipment>();
        }
        if (!databaseLoaded) {
            LoadDatabase();
        }
    }


    /// <summary>
    /// Loads only once. Further calls return immediately until ClearDatabase resets the flag.
    /// </summary>
    public static void LoadDatabase() {
        if (databaseLoaded) {
            return;
        }

        databaseLoaded = true;
        LoadDatabaseForce();
    }


    /// <summary>
    /// Refreshes the localised texts from language table 2, where each id owns two consecutive
    /// entries. For example, id 7 reads its name from entry 14 and its description from entry 15.
    /// </summary>
    public static void ApplyLanguage() {
        ValidateDatabase();

        for (int i = 0; i < equipments.Count; i++) {
            equipments[i].equipName = Lang.Get(2, equipments[i].id * 2);
            equipments[i].description = Lang.Get(2, equipments[i].id * 2 + 1);
        }
    }


    /// <summary>
    /// Loads even if a load already happened. The list is not cleared here, so duplicates are
    /// filtered only by the Contains check.
    /// </summary>
    public static void LoadDatabaseForce() {
        databaseLoaded = true;
        ValidateDatabase();
        LoadEffects();
        Equipment[] loadedEquipments = Resources.LoadAll<Equipment>("Equipments");

        for (int i = 0; i < loadedEquipments.Length; i++) {
            if (equipments.Contains(loadedEquipments[i]) == false) {
                // The id is the asset's position in the array that LoadAll returns, and it is
                // written onto the asset itself before the copy is made.
                loadedEquipments[i].id = i;

                // Language
                loadedEquipments[i].equipName = Lang.Get(2, loadedEquipments[i].id * 2);
                loadedEquipments[i].description = Lang.Get(2, loadedEquipments[i].id * 2 + 1);


                // Stores a copy made by Instantiate. Later edits to list entries therefore do not
                // change the loaded assets.
                equipments.Add(GameObject.Instantiate(loadedEquipments[i]));
            }
        }

        // Reorders the catalogue by type and then by main effect, which is why the list index
        // differs from the id.
        SortList();
    }


    /// <summary>
    /// Indexes 0 to 2 of the trail and exhaust arrays hold the blue, purple and red variants, and
    /// the shield array holds a general and a Venghi effect. These are reloaded on every forced
    /// load.
    /// </summary>
    private static void LoadEffects() {
        thrusterTrailMats = new Material[3];
        thrusterTrailMats[0] = Resources.Load<Material>("Materials/Trail_Blue");
        thrusterTrailMats[1] = Resources.Load<Material>("Materials/Trail_Purple");
        thrusterTrailMats[2] = Resources.Load<Material>("Materials/Trail_Red");

        thrusterExhaustMats = new Material[3];
        thrusterExhaustMats[0] = Resources.Load<Material>("Materials/Exhaust_Blue");
        thrusterExhaustMats[1] = Resources.Load<Material>("Materials/Exhaust_Purple");
        thrusterExhaustMats[2] = Resources.Load<Material>("Materials/Exhaust_Red");

        shieldFX = new GameObject[2];
        shieldFX[0] = Resources.Load<GameObject>("Effects/Shield_General_FX");
        shieldFX[1] = Resources.Load<GameObject>("Effects/Shield_Venghi_FX");
    }


    /// <summary>
    /// Only indices at or beyond the array length are caught. They log an error and return null, so
    /// index 3 returns null here.
    /// </summary>
    public static Material GetThrusterTrailMat(int index) {
        ValidateDatabase();

        if (index < thrusterTrailMats.Length) {
            return thrusterTrailMats[index];
        } else {
            Debug.Log("ERROR: No Thruster Trail Material found for index: " + index);
            return null;
        }
    }


    public static Material GetThrusterExhaustMat(int index) {
        ValidateDatabase();

        if (index < thrusterExhaustMats.Length) {
            return thrusterExhaustMats[index];
        } else {
            Debug.Log("ERROR: No Thruster Exhaust Material found for index: " + index);
            return null;
        }
    }


    public static GameObject GetShieldFX(int index) {
        ValidateDatabase();

        if (index < shieldFX.Length) {
            return shieldFX[index];
        } else {
            Debug.Log("ERROR: No Shield Material found for index: " + index);
            return null;
        }
    }


    /// <summary>
    /// The effect arrays are left as they are. Only the equipment list and the flag are reset, so
    /// the next ValidateDatabase call reloads everything.
    /// </summary>
    public static void ClearDatabase() {
        databaseLoaded = false;
        if (equipments != null) {
            equipments.Clear();
        }
    }


    /// <summary>
    /// Searches linearly by id. An unknown id shows a warning in the info panel, when one exists,
    /// and returns whichever entry sits first in the sorted list instead of null.
    /// </summary>
    public static Equipment GetEquipment(int id) {
        ValidateDatabase();

        Equipment e = equipments.Find(delegate (Equipment item) {
            return item.id == id;
        });
        if (e != null) {
            return e;
        }

        if (InfoPanelControl.inst) {
            InfoPanelControl.inst.ShowWarning("ERROR: No <b>equipment</b> found for ID <b>" + id + "</b>. Returning Nucler Reactor instead.");
        }

        return equipments[0];
    }


    /// <summary>
    /// Reads by position in the sorted list, unlike GetEquipment, and returns null when the index
    /// is out of range.
    /// </summary>
    public static Equipment GetEquipmentByIndex(int index) {
        ValidateDatabase();
        if (index >= 0 && index < equipments.Count) {
            return equipments[index];
        }
        return null;
    }


    /// <summary>
    /// Maps a base equipment id to a stronger or faction-specific variant. The checks run in
    /// sequence, so an earlier remap can feed a later one. powerRank is the AI level plus five per
    /// rank, with a minimum of 1. For example, level 8 at rank 2 gives 18. Only the Railgun branch
    /// for the UFO faction returns early. Every other path ends in GetEquipment, which falls back
    /// to the first entry for unknown ids.
    /// </summary>
    public static Equipment GetEquipmentByType(int id, ShipClassLevel shipClass, AICharacter aiChar) {
        int newID = id;
        int powerRank = aiChar.level + (aiChar.rank * 5);
        if (powerRank < 1) {
            powerRank = 1;
        }


        // Because the checks are sequential, id 3 on a Destroyer becomes 4 here and can then
        // become 70 in the next check.
        if (newID == 3 && shipClass >= ShipClassLevel.Fighter) { // If Jump Drive (ID = 3), then add Field Drive
            newID = 4;
        }

        if (newID == 4 && shipClass >= ShipClassLevel.Destroyer) { // if Engines (ID = 4), 50% chance of Nova Drive for Bigger Ships
            // Range(1, 11) returns 1 to 10, so a roll of 5 or less is a 50% chance. Classes above
            // Destroyer always get id 70.
            if ((UnityEngine.Random.Range(1, 11) <= 5) || shipClass > ShipClassLevel.Destroyer) {
                newID = 70;
            }
        }

        if (newID == 5) {
            if (aiChar.factionIndex == (int) TFaction.Venghi) {
                newID = 57; // Venghi Hull
            } else {
                // Integer Range excludes its maximum, so quality falls between powerRank/2 and
                // powerRank inclusive. With powerRank 18 the result is 9 to 18. Rank 0 characters
                // have a 30% chance of being forced down to 1, and any quality of 13 or less keeps
                // id 5.
                int quality = UnityEngine.Random.Range(powerRank / 2, powerRank + 1);
                if (aiChar.rank == 0 && UnityEngine.Random.Range(1, 11) <= 3) {
                    quality = 1;
                }

                if (quality > 5 && quality <= 13) {
                    newID = 5; // Reinforced Hull 1
                }
                if (quality > 13 && quality <= 23) {
                    newID = 6; // Reinforced Hull 2
                }
                if (quality > 23 && quality <= 33) {
                    newID = 7; // Reinforced Hull 3
                }
                if (quality > 33 && quality <= 44) {
                    newID = 8; // Reinforced Hull 4
                }
                if (quality > 44) {
                    newID = 52; // Dense Titanium Hull
                }
            }
        }

        if (newID == 9) {
            if (aiChar.factionIndex == (int) TFaction.UFO) {
                newID = 49;
                if (shipClass >= ShipClassLevel.Fighter) {
                    newID = 147;
                }
                if (shipClass >= ShipClassLevel.Destroyer) {
                    newID = 149;
                }
            } else {
                int quality = UnityEngine.Random.Range(powerRank / 2, powerRank + 1);
                // The tier can rise by one class step for every 25 powerRank, but it is capped at
                // one step above the ship's own class. For example, powerRank 60 would add 2
                // steps, and the cap limits it to 1.
                int qualityByClass = (int) shipClass + (powerRank / 25);
                if (qualityByClass > (int) shipClass + 1) {
                    qualityByClass = (int) shipClass + 1;
                }

                // Common
                if (qualityByClass <= (int) ShipClassLevel.Fighter) {
                    // Within each tier, quality picks one of five items in bands of 10. For
                    // example, a quality of 25 selects the third item of the tier.
                    if (quality <= 10) { newID = 9; } // Orion FARM
                    else if (quality <= 20) { newID = 39; } // Alucard Bubble
                    else if (quality <= 30) { newID = 40; } // Fat Boy
                    else if (quality <= 40) { newID = 41; } // Tibernum Z
                    else { newID = 43; } // Gantrithor P
                }
                // Uncommon
                else if (qualityByClass <= (int) ShipClassLevel.Destroyer) {
                    if (quality <= 10) { newID = 10; } // Super Orion
                    else if (quality <= 20) { newID = 42; } // Zip Zip LP
                    else if (quality <= 30) { newID = 44; } // Epimitrios Z
                    else if (quality <= 40) { newID = 66; } // Metsyne P
                    else { newID = 146; } // Corvintheidium Z
                }
                // Rare
                else {
                    if (quality <= 10) { newID = 77; } // Plethoric Phoenix FARM
                    else if (quality <= 20) { newID = 78; } // Antioch Drive L
                    else if (quality <= 30) { newID = 79; } // Great House
                    else if (quality <= 40) { newID = 97; } // Elemfidium Fusion
                    else { newID = 148; } // Corellon Z
                }
            }
        }

        if (newID == 12) { // Railgun
            // UFO ships return immediately, so none of the later remaps apply to their weapon.
            if (aiChar.factionIndex == (int) TFaction.UFO) {
                newID = 150; // Black Hole Cannon
                if (shipClass >= ShipClassLevel.Fighter) {
                    newID = 151;
                }
                return GetEquipment(newID);
            }

            // Both checks run, so a Destroyer or larger overwrites the Fighter choice with 86.
            if (shipClass >= ShipClassLevel.Fighter) {
                newID = 85; // Hyper Cannon
            }
            if (shipClass >= ShipClassLevel.Destroyer) {
                newID = 86; // Plasma Cannon
            }
        }

        // Ids 11 and 16 switch to their large versions only above Fighter class, unlike the checks
        // above that use greater-or-equal.
        if (newID == 11 && shipClass > ShipClassLevel.Fighter) { // Replace for huge version if ship is big!
            newID = 32;
        }
        if (newID == 16 && shipClass > ShipClassLevel.Fighter) { // Replace for huge version if ship is big!
            newID = 31;
        }
        // Ship shields
        if (newID == 17) {
            if (aiChar.factionIndex == (int) TFaction.Venghi) {
                if (shipClass <= ShipClassLevel.Fighter) {
                    newID = 48; // Venghi 'Flare' Shield
                }
                else {
                    newID = 69; // Venghi 'Faraway' Shield
                }
            }
            else if (shipClass <= ShipClassLevel.Fighter) {
                // The level 20 check runs after the level 10 check, so at level 25 the assignment
                // from the first check is overwritten.
                if (aiChar.level >= 10) {
                    newID = 46; // 'Quantum' Shield
                }
                if (aiChar.level >= 20) {
                    newID = 53; // '+21' Shield
                }
            }
            else {
                if (aiChar.level >= 10) {
                    newID = 45; // 'Duality' Shield
                }
                if (aiChar.level >= 20) {
                    newID = 54; // '+22' Shield
                }
            }
        }

        if (newID == 23 && shipClass > ShipClassLevel.Fighter) { // Kinetic Deflector Field
            newID = 24;
        }
        if (newID == 33 && aiChar.level >= 20) { // Zarathustra
            newID = 117; // Thus Spoke Zarathustra
        }
        if (newID == 34) { // Gantrithor's Reflector Shield
            // The thresholds are checked in ascending order, so level 36 or higher ends on 116 and
            // levels 25 to 35 end on 115.
            if (aiChar.level >= 25) {
                newID = 115; // Division of Ocean from Sky
            }
            if (aiChar.level >= 36) {
                newID = 116; // The Eternal Recurrence
            }
        }

        return GetEquipment(newID);
    }


    /// <summary>
    /// Picks a random armour entry, meaning one whose main effect is _ArmorPower, that fits the
    /// power window, the drop level and the faction. It needs at least 5 candidates. Each short
    /// pass widens the window by 2 on both sides and starts over. Faction-locked entries are added
    /// factionExtraChance extra times, which raises their odds.
    /// </summary>
    public static Equipment GetRandomArmor(int minPower, int maxPower, int faction, DropLevel maxDropLevel, int factionExtraChance, System.Random rand) {
        ValidateDatabase();

        int attempts = 0;
        // Ensures the window has a width of at least one level. For example, 10 and 10 become 9 to
        // 10.
        if (minPower >= maxPower) {
            minPower = maxPower - 1;
        }

        List<Equipment> candidates = new List<Equipment>();
        while (candidates.Count < 5) {
            for (int i = 0; i < equipments.Count; i++) {
                Equipment equipment = equipments[i];

                if (equipment.effects[0].type == EquipmentEffect._ArmorPower) {
                    if (equipment.itemLevel >= minPower && equipment.itemLevel <= maxPower) {
                        if ((int) equipment.dropLevel <= (int) maxDropLevel) {
                            if (equipment.repReq.factionIndex == 0 || equipment.repReq.factionIndex == faction) {
                                candidates.Add(equipment);

                                if (factionExtraChance > 0 && equipment.repReq.factionIndex > 0) {
                                    for (int ii = 0; ii < factionExtraChance; ii++) {
                                        candidates.Add(equipment);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            attempts++;
            if (candidates.Count < 5) {
                minPower -= 2;
                maxPower += 2;
                candidates.Clear();
            }
        }

        // The pick is uniform over the list, so duplicated faction entries count once per copy.
        return candidates[rand.Next(0, candidates.Count)];
    }


    /// <summary>
    /// Collects entries that pass every filter: space, power, a per-entry loot-chance roll, drop
    /// level, rarity, effect type (where -1 means any), arena flag in MotherBase mode, minimum ship
    /// class and faction. It needs at least 15 candidates. The loot roll is repeated on every pass,
    /// so the candidate set can change between passes even before the filters widen.
    /// </summary>
    public static Equipment GetRandomEquipment(float minSpace, float maxSpace, int minPower, int maxPower, int effectType, ShipClassLevel maxShipClass, int faction, bool enableNoRarity, DropLevel maxDropLevel, int factionExtraChance, System.Random rand) {
        ValidateDatabase();

        bool isMotherBase = GameData.data.gameMode == (int) GameMode.MotherBase;
        int attempts = 0;
        if (minPower >= maxPower) { minPower = maxPower - 1; }
        // Raises a maximum space below 1 to 1, so the space filter admits entries of space 1 or
        // less.
        if (maxSpace < 1) { maxSpace = 1; }

        List<Equipment> candidates = new List<Equipment>();
        while (candidates.Count < 15) {
            for (int i = 0; i < equipments.Count; i++) {
                Equipment equipment = equipments[i];

                // By Use
                if (equipment.space >= minSpace && equipment.space <= maxSpace) {
                    // By Power
                    if (equipment.itemLevel >= minPower && equipment.itemLevel <= maxPower) {
                        // By chance
                        if (rand.Next(1, 101) <= equipment.lootChance && (int) equipment.dropLevel <= (int) maxDropLevel) {
                            // By rarity
                            if (equipment.rarityMod > 0 || enableNoRarity) {
                                // By Specific type
                                if (effectType == -1 || equipment.effects[0].type == effectType) {
                                    // Arena
                                    if (isMotherBase == false || equipment.spawnInArena == true) {
                                        // By Class Variation
                                        if (equipment.minShipClass <= maxShipClass) {
                                            // By Faction
                                            if (equipment.repReq.factionIndex == 0 || equipment.repReq.factionIndex == faction) {
                                                candidates.Add(equipment);

                                                if (factionExtraChance > 0 && equipment.repReq.factionIndex > 0) {
                                                    for (int ii = 0; ii < factionExtraChance; ii++) {
                                                        candidates.Add(equipment);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            attempts++;

            // Attempt Correction
            if (candidates.Count < 15) {
                // AI characters will adjust their ship seeking equipments to be the stronger
                minPower--;
                // Each short pass raises the power ceiling by 1 plus twice the numeric drop level.
                // For example, a drop level that casts to 2 adds 5 per pass, while the floor drops
                // by only 1.
                maxPower += 1 + ((int) maxDropLevel * 2);   // Allows access to Epic and Legendary items (not for MCs)
                minSpace--;
                maxSpace++;
                // After more than 5 short passes, the allowed ship class rises one step and the
                // counter restarts. This stops once Planet is reached.
                if (attempts > 5 && maxShipClass < ShipClassLevel.Planet) {  // And higher class ships as well
                    maxShipClass++;
                    attempts = 0;
                }

                candidates.Clear();
            }
        }
        

        return candidates[rand.Next(0, candidates.Count)];
    }


    /// <summary>
    /// Builds the rich-text tooltip in a fixed order: name, effect lines, drone stats or cargo
    /// bonus, mass, description, required item, unique and permanent notes, energy cost, then tech
    /// and item level. Those two levels are shown in the negative colour when the player cannot
    /// equip the item. After them come space, minimum ship class, the reputation requirement (shown
    /// only when purchasing outside MotherBase), knowledge progress and blueprint progress.
    /// </summary>
    public static string GetEquipmentString(int id, int rarity, int shipClass, bool isPurchase) {
        Equipment equipment = GetEquipment(id);
        float energyCost = 0;
        string multiply = "";

        if (equipment == null) {
            return "Equipment data error.";
        }

        string name = "<size=14>" + equipment.GetNameModified(rarity, RarityModType.Power) + "</size>\n";

        string text = name + "\n";

        // Effects
        foreach (Effect effect in equipment.effects) {
            text += equipment.GetEffectString(effect, rarity, equipment.rarityMod, shipClass);
        }

        // Drone Stats
        if (equipment.IsDrone) {
            text += "\n" + Drone.GetStats(equipment, rarity);
        }
        // Or Cargo Space
        else if (equipment.requiredItemID >= 0 && equipment.addCargoSpaceForReqItem > 0) {
            string val = "</color><b>+" + equipment.addCargoSpaceForReqItem.ToString("0.#") + "</b>" + ColorSys.gray;
            string itemName = ItemDB.GetItemNameModified(equipment.requiredItemID);
            text += ColorSys.gray + Lang.Get(5, 436, val, "</color>" + itemName + ColorSys.gray) + "</color>\n";
        }

        if (equipment.massFlat != 0) {
            // Added mass is shown in the negative colour with a "+", and reduced mass in the
            // positive colour.
            text += "<b>" + (equipment.massFlat > 0 ? ColorSys.infoNeg2 + "\n+" : ColorSys.infoPos + "\n") + Lang.Get(5, 175, equipment.MassFlat(rarity).ToString("0.#") + "</color>") + "</b>";
        }

        if (equipment.massChange != 0) {
            text += "<b>" + (equipment.massChange > 0 ? ColorSys.infoNeg2 + "\n+" : ColorSys.infoPos + "\n") + Lang.Get(5, 175, equipment.MassChange(rarity).ToString("0.#") + "%</color>") + "</b>";
        }

        text += "\n";

        if (equipment.description != "") {
            text += ColorSys.infoText + "\n" + equipment.description + "</color>\n";
        }

        text += equipment.GetAdditionalDescription();

        if (equipment.requiredItemID >= 0) {
            if (equipment.requiredQnt > 1) {
                multiply = "(" + equipment.requiredQnt + ")";
            }

            text += ColorSys.gray + "\n" + Lang.Get(5, 117) + " </color>" + multiply + ItemDB.GetItemNameModified(equipment.requiredItemID) + "\n";
        }

        // Stops at the first effect whose uniqueLevel exceeds 1, so the uniqueness note appears at
        // most once.
        for (int i = 0; i < equipment.effects.Count; i++) {
            if (equipment.effects[i].uniqueLevel > 1) {
                text += ColorSys.infoText2 + "\n" + Lang.Get(5, 176) + "</color>\n";
                break;
            }
        }

        if (equipment.permanent) {
            text += ColorSys.infoText2 + "\n" + Lang.Get(5, 417, "</color>" + ColorSys.gray) + "</color>\n";
        }


        if (equipment.energyCost != 0) {
            energyCost = equipment.EnergyCost(shipClass, rarity);

            text += ColorSys.gray + "\n" + Lang.Get(5, 145) + ": </color>" + ColorSys.infoText3 + energyCost.ToString("0.#") + "</color>";
            if (equipment.activated) {
                text += " " + Lang.Get(5, 177);
            }
        }

        int techByKnowledge = 0;
        // The value of a _PerkRequisite effect is passed as the knowledge bonus. A positive
        // techLevel result adds an asterisk and the knowledge footnote below.
        Effect effKnowledge = equipment.effects.Find(delegate (Effect EF) {
            return EF.type == EquipmentEffect._PerkRequisite;
        });
        if (effKnowledge != null) {
            techByKnowledge = (int)effKnowledge.value;
        }
        int techLevel = PChar.Char.GetRelevantLevelRank(PChar.techLevel, equipment.TechLevel(rarity), techByKnowledge, PChar.Char.techLevelXpMod);
        bool requisitesPassed = PChar.CanEquipItem(equipment.itemLevel, equipment.TechLevel(rarity));
        // Tech Level
        if (requisitesPassed) {
            text += ColorSys.gray + "\n" + Lang.Get(0, 87) + ": </color><b>" + equipment.TechLevel(rarity) + "</b>";
        }
        else {
            text += ColorSys.infoNeg + "\n<b>" + Lang.Get(0, 87) + ": " + equipment.TechLevel(rarity) + "</b></color>";
        }
        if (techLevel > 0) {
            text += ColorSys.infoText3 + "<b> *</b></color>";
        }
        // Item Level
        if (requisitesPassed) {
            text += ColorSys.gray + "\n" + Lang.Get(5, 150) + ": </color><b>" + equipment.itemLevel + "</b>";
        }
        else {
            text += ColorSys.infoNeg + "\n<b>" + Lang.Get(5, 150) + ": " + equipment.itemLevel + "</b></color>";
        }

        // Space
        text += ColorSys.gray + "\n" + Lang.Get(5, 56) + ": </color><b>" + equipment.space + "</b>";
        // Next
        if (equipment.minShipClass > ShipClassLevel.Travel) {
            if (equipment.minShipClass <= (ShipClassLevel)shipClass) {
                text += ColorSys.gray + "\n" + Lang.Get(5, 178, equipment.minShipClass.ToString());
            }
            else {
                text += ColorSys.gray + "\n" + Lang.Get(5, 178, ColorSys.infoNeg + equipment.minShipClass + "</color>");
            }
        }

        // Requirements
        if (equipment.repReq.repNeeded != 0 && isPurchase && GameData.data.gameMode != (int) GameMode.MotherBase) {
            string factionName = FactionDB.GetFaction(equipment.repReq.factionIndex).factionName;

            if (equipment.CheckReputationRequisite()) {
                text += ColorSys.gray + "\n" + Lang.Get(5, 117) + " </color>" + factionName + ": <b>" + (TFactionRelation) equipment.repReq.repNeeded + "</b>";
            } else {
                text += ColorSys.infoNeg + "\n<b>" + Lang.Get(5, 117) + " " + factionName + ": " + (TFactionRelation) equipment.repReq.repNeeded + "</b></color>";
            }
        }
        // By Knowledge alone?
        if (techLevel > 0) {
            float pToNextPerc = (PChar.Char.GetKnowledgeProgressWithPoints(0, techLevel) * 100f);
            techLevel = PChar.Char.GetRelevantLevelRankClamped(techLevel);

            // The clamped rank chooses the text entry, 301 plus the rank, and the progress
            // fraction is shown as a whole percentage.
            text += ColorSys.infoText3 + "<size=12>\n\n* " + Lang.Get(6, 64, "<b>" + Lang.Get(5, 301 + techLevel) + "(" + (int) pToNextPerc + "%)</b> ") + "</size></color>";
        }

        // Blueprint needed
        Blueprint bp = PChar.Char.GetBlueprint((int) BlueprintType.Equipment, id, true);
        if (bp != null) {
            string bpProgress = bp.GetProgress();
            text += ColorSys.infoText2 + "<size=13>\n\n" + Lang.Get(5, 362) + " " + bpProgress + "</size></color>";
        }

        return text;
    }


    /// <summary>
    /// Counts an installed entry once for each of its effects that matches. For example, an item
    /// with two matching effects and a qnt of 3 adds 6.
    /// </summary>
    public static int GetQuantity(List<InstalledEquipment> equipments, int effectType) {
        int result = 0;

        for (int i = 0; i < equipments.Count; i++) {
            Equipment equipment = GetEquipment(equipments[i].equipmentID);
            for (int ii = 0; ii < equipment.effects.Count; ii++) {
                if (equipment.effects[ii].type == effectType) {
                    result += equipments[i].qnt;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Compares only the main effect, at index 0, and returns the id of the first match, or -1 when
    /// none match.
    /// </summary>
    public static int GetEquipmentID(List<InstalledEquipment> equipments, int mainEffectType) {
        for (int i = 0; i < equipments.Count; i++) {
            Equipment equipment = GetEquipment(equipments[i].equipmentID);
            if (equipment.effects[0].type == mainEffectType) {
                return equipment.id;
            }
        }

        return -1;
    }

    public static float GetEffect(List<InstalledEquipment> equipments, int effectType) {
        float result = 0f;

        for (int i = 0; i < equipments.Count; i++) {
            Equipment equipment = GetEquipment(equipments[i].equipmentID);
            for (int ii = 0; ii < equipment.effects.Count; ii++) {
                if (equipment.effects[ii].type == effectType) {
                    // Each matching effect contributes its value times the rarity multiplier times
                    // the installed quantity.
                    result += equipment.effects[ii].value * ItemDB.GetRarityMod(equipments[i].rarity, equipment.rarityMod, equipment.effects[ii].mod) * equipments[i].qnt;
                }
            }
        }

        return result;
    }

    public static float GetEffectRaw(List<InstalledEquipment> equipments, int effectType) {
        float result = 0f;

        for (int i = 0; i < equipments.Count; i++) {
            Equipment equipment = GetEquipment(equipments[i].equipmentID);
            for (int ii = 0; ii < equipment.effects.Count; ii++) {
                if (equipment.effects[ii].type == effectType) {
                    // The same as GetEffect but without the rarity multiplier.
                    result += equipment.effects[ii].value * equipments[i].qnt;
                }
            }
        }

        return result;
    }


    /// <summary>
    /// Every unit installed across all entries is scaled by 1 - total*diminishMod, where total
    /// counts the units already summed, and that factor never drops below 0.1. For example, with a
    /// diminishMod of 0.25 and a value of 10, units add 10, 7.5, 5 and 2.5, and a fifth unit adds
    /// 1.
    /// </summary>
    public static float GetDiminishingEffect(List<InstalledEquipment> equipments, int effectType, float diminishMod) {
        float result = 0f;
        float value, diminish;
        int total = 0;

        for (int i = 0; i < equipments.Count; i++) {
            Equipment equipment = GetEquipment(equipments[i].equipmentID);
            for (int ii = 0; ii < equipment.effects.Count; ii++) {
                if (equipment.effects[ii].type == effectType) {
                    for (int iii = 0; iii < equipments[i].qnt; iii++) {
                        value = equipment.effects[ii].value * ItemDB.GetRarityMod(equipments[i].rarity, equipment.rarityMod, equipment.effects[ii].mod);
                        diminish = 1f - (total * diminishMod);
                        if (diminish < 0.1f) { diminish = 0.1f; }

                        result += value * diminish;
                        total++;
                    }
                }
            }
        }

        return result;
    }


    public static float GetActiveEnergyCost(List<InstalledEquipment> equipments, int effectType, int shipClass) {
        float result = 0f;

        for (int i = 0; i < equipments.Count; i++) {
            Equipment equipment = GetEquipment(equipments[i].equipmentID);
            // Only activated entries whose main effect matches are counted, using the cost
            // adjusted for class and rarity.
            if (equipment.activated && equipment.effects[0].type == effectType) {
                result += equipment.EnergyCost(shipClass, equipments[i].rarity) * equipments[i].qnt;
            }
        }

        return result;
    }

    public static float GetEnergyExpend(List<InstalledEquipment> equipments, int effectType = -1, bool activated = false) {
        float expend = 0f;
        int type = -1;

        foreach (InstalledEquipment instEquip in equipments) {
            Equipment e = GetEquipment(instEquip.equipmentID);
            type = e.effects[0].type;

            if (type == effectType || effectType == -1) {
                // Counts entries whose activated flag equals the parameter, skipping the cloak,
                // cargo-bay shield, energy shield, fighter screen and jamming types.
                if (e.activated == activated && type != EquipmentEffect._Cloak && type != EquipmentEffect._Cloak2 && type != EquipmentEffect._CargoBayShield && type != EquipmentEffect._EnergyShield && type != EquipmentEffect._FighterScreen && type != EquipmentEffect._JamShip) {

                    expend += e.energyCost * instEquip.qnt; // Note: EnergyCost reduction from rarity is not applied here.
                }
            }
        }

        return expend;
    }

    public static float GetMass(List<InstalledEquipment> equipments) {
        float mass = 0;

        foreach (InstalledEquipment instEquip in equipments) {
            Equipment e = GetEquipment(instEquip.equipmentID);
            // Sums only the percentage mass change per rarity. massFlat is not part of this total.
            mass += e.MassChange(instEquip.rarity) * instEquip.qnt;
        }

        return mass;
    }


    public static List<Equipment> GetList(int maxItemLevel) {
        ValidateDatabase();

        List<Equipment> list = new List<Equipment>();

        for (int i = 0; i < equipments.Count; i++) {
            if (equipments[i].itemLevel <= maxItemLevel) {
                // Returns copies, so callers can change them without touching the catalogue.
                list.Add(GameObject.Instantiate(equipments[i]));
            }
        }

        return list;
    }

    /// <summary>
    /// Returns references to catalogue entries and leaves out DontDrop items. The exchange loop
    /// swaps only entries that share a main effect, so each effect keeps the slots it held while
    /// its entries are reordered by ascending id.
    /// </summary>
    public static List<Equipment> GetList(bool activatedEquipmentOnly) {
        ValidateDatabase();

        List<Equipment> auxList = new List<Equipment>();

        for (int i = 0; i < equipments.Count; i++) {
            if (activatedEquipmentOnly == false || equipments[i].activated) {
                if (equipments[i].dropLevel != DropLevel.DontDrop) { // Mostly to hide Activated Combat Drones
                    auxList.Add(equipments[i]);
                }
            }
        }

        Equipment aux;
        for (int i = 0; i < (auxList.Count - 1); i++) {
            for (int ii = i + 1; ii < auxList.Count; ii++) {
                if (auxList[i].effects[0].type == auxList[ii].effects[0].type && auxList[i].id > auxList[ii].id) {
                    aux = auxList[i];
                    auxList[i] = auxList[ii];
                    auxList[ii] = aux;
                }
            }
        }

        return auxList;
    }


    /// <summary>
    /// Exchange sort that leaves each position holding the smallest remaining entry, ordered by
    /// type and then by main effect type. Entries that tie on both keep no guaranteed order.
    /// </summary>
    public static void SortList() {
        ValidateDatabase();

        Equipment aux;
        for (int i = 0; i < (equipments.Count - 1); i++) {
            for (int ii = i + 1; ii < equipments.Count; ii++) {
                if (equipments[i].type > equipments[ii].type) {
                    aux = equipments[i];
                    equipments[i] = equipments[ii];
                    equipments[ii] = aux;
                }
                if (equipments[i].type == equipments[ii].type && equipments[i].effects[0].type > equipments[ii].effects[0].type) {
                    aux = equipments[i];
                    equipments[i] = equipments[ii];
                    equipments[ii] = aux;
                }
            }
        }

    }

    /// <summary>
    /// Orders the list by item level and then by tech level, with the same exchange pattern as
    /// SortList.
    /// </summary>
    public static void SortListByIL() {
        ValidateDatabase();

        Equipment aux = ScriptableObject.CreateInstance<Equipment>();
        for (int i = 0; i < (equipments.Count - 1); i++) {
            for (int ii = i + 1; ii < equipments.Count; ii++) {
                if (equipments[i].itemLevel > equipments[ii].itemLevel) {
                    aux = equipments[i];
                    equipments[i] = equipments[ii];
                    equipments[ii] = aux;
                }
                if (equipments[i].itemLevel == equipments[ii].itemLevel && equipments[i].techLevel > equipments[ii].techLevel) {
                    aux = equipments[i];
                    equipments[i] = equipments[ii];
                    equipments[ii] = aux;
                }
            }
        }
    }

}
