// J20 active equipment, J21 passive buffs, J22 drones, J24 equipment catalogue.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Harness;

public class EquipmentJobTests
{
    // Installs the equipment on the player's ship as the refit does and rebuilds the ship.
    static ActiveEquipment Install(SpaceShip ship, int equipmentID, KeyCode key)
    {
        Assert.True(GameData.data.InstallEquipment(EquipmentDB.GetEquipment(equipmentID), 1, key));
        ship.changeActiveEquipment = true;
        ship.GetComponent<PlayerControl>().CalculateShip(true);
        return ship.activeEquips.Last(a => a.id == equipmentID);
    }

    /// <summary>
    /// The warning panel's current text. Callers only use Assert.Contains on it, so any extra text
    /// around the expected message is accepted.
    /// </summary>
    static string Warning() { return InfoPanelControl.inst.warningText.text; }

    static void Uninstall(SpaceShip ship, int equipmentID)
    {
        // RemoveAll drops every installed entry with that id, whatever its quantity or rarity, so
        // duplicate installs all go in one call.
        GameData.data.spaceShipData.equipments.RemoveAll(x => x.equipmentID == equipmentID);
        ship.changeActiveEquipment = true;
        ship.GetComponent<PlayerControl>().CalculateShip(true);
    }

    // A hostile patrol ship of the sector, as GameManager sends one, placed near the player.
    static SpaceShip Enemy(SpaceShip player)
    {
        // Reflection reaches the non-public instance method on the GameManager singleton and
        // spawns for the current sector. If that method is renamed, GetMethod returns null and the
        // Invoke call throws a NullReferenceException.
        typeof(GameManager).GetMethod("SpawnHostilePatrol", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(GameManager.instance, new object[] { GameData.data.GetCurrentSector() });
        // Advances the game briefly before searching for the spawned ships.
        Harness.Run(0.2f);
        // Any ship other than the player that has an AIControl but no AIStationControl counts as
        // patrol, so stations are left out. If nothing spawned, patrol[0] below throws.
        SpaceShip[] patrol = Object.FindObjectsOfType<SpaceShip>().Where(s => s != player && s.GetComponent<AIControl>() != null && s.GetComponent<AIStationControl>() == null).ToArray();
        foreach (SpaceShip s in patrol) s.GetComponent<AIControl>().enabled = false; // held still: the devices act on it
        // FindObjectsOfType gives no guaranteed order, so which patrol ship is used is arbitrary.
        // The tests only rely on it being a hostile ship.
        SpaceShip e = patrol[0];
        // A fixed offset of 15 along x. Case 7 restores exactly this spot because earlier devices
        // may have moved the ship.
        e.transform.position = player.transform.position + new Vector3(15, 0, 0);
        return e;
    }

    static int Qnt(SpaceShip ship, int itemID)
    {
        // Sums every cargo stack of that item, so split stacks count together. It returns 0 when
        // the item is absent.
        return ship.cs.cargo.Where(c => c.itemType == ItemEntry.ENTRY_ITEM && c.itemID == itemID).Sum(c => c.qnt);
    }

    // J20: every device kind in the catalogue installed on the player's ship, switched with its key.
    [Fact]
    public void EveryActiveDeviceInstallsAndSwitchesWithItsKey()
    {
        // The finally block always calls Harness.End, so a failed assertion in any case still
        // tears the game down.
        try
        {
            SpaceShip ship = Harness.NewGame();
            PlayerControl pc = ship.GetComponent<PlayerControl>();
            // Only the first install of this bank is asserted; the three below are not. That gives
            // four banks in total.
            Assert.True(GameData.data.InstallEquipment(EquipmentDB.GetEquipment(2), 1, KeyCode.None)); // capacitor bank: room for start costs
            for (int i = 0; i < 3; i++) GameData.data.InstallEquipment(EquipmentDB.GetEquipment(2), 1, KeyCode.None);
            // The last argument is the quantity: case 5 stores 2 of an item this way and then
            // finds 1 left after one use.
            ship.cs.StoreItem(ItemEntry.ENTRY_ITEM, 23, 1, 10); // drone parts
            // A single enemy serves every device in the loop, so later cases see whatever earlier
            // cases did to it.
            SpaceShip enemy = Enemy(ship);
            // Every device under test goes on K, while prerequisite devices go on J, so the two
            // never share a key.
            KeyCode key = KeyCode.K;

            // Indices 1 to 18 of activeEquipmentIndex are walked in order. Each must exist in the
            // catalogue, and the first catalogue entry with a given index is the one tested.
            for (int index = 1; index <= 18; index++)
            {
                Equipment eq = null;
                for (int n = 0; n < EquipmentDB.count; n++)
                    if (EquipmentDB.GetEquipmentByIndex(n).activeEquipmentIndex == index) { eq = EquipmentDB.GetEquipmentByIndex(n); break; }
                Assert.True(eq != null, "device " + index);
                // Prerequisites are installed before the device itself and removed inside their
                // case (224 and 191). The uninstall at 231 only removes the device under test.
                if (index == 17) Install(ship, 19, KeyCode.J); // the detonator needs attack drones
                if (index == 12) Install(ship, 59, KeyCode.J); // flux charge room comes with the flux generator
                ActiveEquipment ae = Install(ship, eq.id, key);
                string name = index + " " + eq.equipName;
                // Energy is refilled for every device so a drain left by an earlier case cannot
                // refuse the next one.
                ship.stats.currEnergy = ship.stats.baseEnergy;
                // Clearing the target lets case 3 check the refusal without one. Cases that need a
                // target set it again.
                pc.SetTarget(null);
                float before;
                switch (index)
                {
                    case 1: // spotlight: lights on and off, remembered
                        // Each press toggles the device, so two presses leave it off again.
                        Press(key);
                        Assert.True(GameData.data.lightsOn, name);
                        Assert.True(ship.spotlightObj.transform.GetChild(0).gameObject.activeSelf, name);
                        Press(key);
                        Assert.False(GameData.data.lightsOn, name);
                        break;
                    case 2: // repair drones out and back
                        Press(key);
                        Harness.Run(1f);
                        Assert.True(ship.repairDrones.All(d => !d.inHangar && d.gameObject.activeSelf), name);
                        Press(key);
                        // Ten seconds are allowed for all repair drones to fly back and dock.
                        Harness.Run(10f);
                        Assert.True(ship.repairDrones.All(d => d.inHangar), name);
                        break;
                    case 3: // attack drones need a target
                        Press(key);
                        // The target was cleared at 73, so the first press must leave the device
                        // off and show the warning.
                        Assert.False(ae.active, name);
                        Assert.Contains(Lang.Get(5, 263), Warning());
                        pc.SetTarget(enemy.transform);
                        Press(key);
                        Harness.Run(1f);
                        Assert.True(ship.attackDrones.All(d => !d.inHangar), name);
                        break;
                    case 4: // auto repair heals per tick while draining energy
                        ship.currHP = ship.baseHP / 2;
                        Press(key);
                        // Just over two seconds, so at least one repair tick must have raised HP
                        // above half.
                        Harness.Run(2.1f);
                        Assert.True(ship.currHP > ship.baseHP / 2, name);
                        Assert.True(ship.stats.currEnergy < ship.stats.baseEnergy, name);
                        Press(key);
                        break;
                    case 5: // capacitor: consumes its item, adds energy
                        // With zero energy and none of the required item, the first press must
                        // show a warning naming the item and add no energy.
                        ship.stats.currEnergy = 0;
                        Press(key);
                        Assert.Contains(ItemDB.GetItem(eq.requiredItemID).itemName, Warning());
                        Assert.True(ship.stats.currEnergy < 1, name);
                        ship.cs.StoreItem(ItemEntry.ENTRY_ITEM, eq.requiredItemID, 1, 2);
                        Press(key);
                        // The gain is capped at baseEnergy, with 0.5 of tolerance. For example, an
                        // effect of 50 on a 40-energy ship needs at least 39.5.
                        Assert.True(ship.stats.currEnergy >= Mathf.Min(eq.effects[0].value, ship.stats.baseEnergy) - 0.5f, name);
                        // Two of the item were stored and one press consumed one, leaving 1. The
                        // device is a one-shot, so it is not left active.
                        Assert.Equal(1, Qnt(ship, eq.requiredItemID));
                        Assert.False(ae.active, name);
                        break;
                    case 6: // heatsink doubles weapon cooling for its time
                        // Cooling is sampled before activation; after half a second it must be
                        // exactly double, to 3 decimals.
                        before = ship.stats.weaponCooling;
                        Press(key);
                        Harness.Run(0.5f);
                        Assert.Equal(before * 2, ship.stats.weaponCooling, 3);
                        // effects[0].value is run as the active time. Once it is over, the device
                        // turns off, and half a second later the cooling is back to the sampled
                        // value.
                        Harness.Run(eq.effects[0].value);
                        Assert.False(ae.active, name);
                        Harness.Run(0.5f);
                        Assert.Equal(before, ship.stats.weaponCooling, 3);
                        break;
                    case 7: // tractor beam tows, with Shift slows, the target
                        enemy.transform.position = ship.transform.position + new Vector3(15, 0, 0);
                        pc.SetTarget(enemy.transform);
                        Press(key);
                        Assert.True(ae.active, name + " " + enemy.currHP + " " + Warning());
                        Assert.True(enemy.GetComponentInChildren<BuffTowing>().active, name);
                        // The plain press ends the towing. The Press(key, true) that follows
                        // applies the slow instead, and the final press switches it off.
                        Press(key);
                        Press(key, true);
                        Assert.True(enemy.GetComponentInChildren<BuffSlow>().active, name);
                        Assert.False(enemy.GetComponentInChildren<BuffTowing>().active, name);
                        Press(key);
                        break;
                    case 8: // cloak hides the ship, cuts energy generation; cooldown after
                        // The modifier is sampled first so the test can check that it drops while
                        // cloaked and returns exactly when uncloaked.
                        before = ship.stats.energyGenerateBaseModifier;
                        Press(key);
                        Assert.True(ship.IsCloaked, name);
                        Assert.True(ship.stats.energyGenerateBaseModifier < before, name);
                        Press(key);
                        Assert.False(ship.IsCloaked, name);
                        Assert.Equal(before, ship.stats.energyGenerateBaseModifier, 3);
                        Assert.NotNull(ae.cooldownIconControl);
                        // A third press during the cooldown is refused: the device stays off and
                        // the warning appears.
                        Press(key);
                        Assert.False(ae.active, name);
                        Assert.Contains(Lang.Get(6, 84), Warning());
                        break;
                    case 9: case 15: // refineries turn ore into metal
                        // Twenty of item 4 are stored. After 1.1 s some must be gone and item 8
                        // must have appeared.
                        ship.cs.StoreItem(ItemEntry.ENTRY_ITEM, 4, 1, 20);
                        Press(key);
                        Harness.Run(1.1f);
                        Assert.True(Qnt(ship, 4) < 20, name);
                        Assert.True(Qnt(ship, 8) > 0, name);
                        Press(key);
                        // Both items are emptied so the second refinery case (index 15) starts
                        // from zero again.
                        ship.cs.ConsumeItem(ItemEntry.ENTRY_ITEM, 4, Qnt(ship, 4), -1);
                        ship.cs.ConsumeItem(ItemEntry.ENTRY_ITEM, 8, Qnt(ship, 8), -1);
                        break;
                    case 10: // weapon stabilizer
                        Press(key);
                        Assert.True(ship.stats.weaponStabilized, name);
                        Press(key);
                        Assert.False(ship.stats.weaponStabilized, name);
                        break;
                    case 11: // flux charges made
                        ship.fluxChargeSys.charges = 0;
                        Press(key);
                        // effects[0].value is treated as the time to make a charge, plus half a
                        // second of slack.
                        Harness.Run(eq.effects[0].value + 0.5f);
                        Assert.True(ship.fluxChargeSys.charges > 0, name);
                        Press(key);
                        break;
                    case 12: // warp charges spend warp distance, refused at zero
                        ship.fluxChargeSys.charges = 0;
                        before = ship.stats.warpDistance;
                        // Warp distance is forced to zero to check the refusal, then restored
                        // before the real activation.
                        ship.stats.warpDistance = 0;
                        Press(key);
                        Assert.False(ae.active, name);
                        Assert.Contains(Lang.Get(0, 121), Warning());
                        ship.stats.warpDistance = before;
                        Press(key);
                        Harness.Run(10f);
                        Assert.True(ship.fluxChargeSys.charges > 0, name + " charges " + ae.active + " " + Warning());
                        // After ten seconds the device must have made charges and spent part of
                        // the restored warp distance.
                        Assert.True(ship.stats.warpDistance < before, name + " warp " + before + " " + ship.stats.warpDistance);
                        Press(key);
                        // The flux generator installed at 69 is removed only here, after this
                        // device is switched off.
                        Uninstall(ship, 59);
                        break;
                    case 13: // collector beam
                        Press(key);
                        Assert.True(ship.GetComponentInChildren<BuffCollectorBeam>().GetComponent<BuffControl>().running, name);
                        Press(key);
                        break;
                    case 14: // energy barrier
                        Press(key);
                        Assert.True(ship.damageBarrier.amount > 0, name);
                        // For the barrier, effects[1].value is waited out as its duration.
                        // Afterwards the barrier must be exactly zero and a cooldown icon must
                        // exist.
                        Harness.Run(eq.effects[1].value + 0.5f);
                        Assert.False(ae.active, name);
                        Assert.Equal(0f, ship.damageBarrier.amount);
                        Assert.NotNull(ae.cooldownIconControl);
                        break;
                    case 16: // loot filter, kept over a ship update
                        Press(key);
                        // A full ship recalculation between the two presses shows that the filter
                        // flag survives a rebuild.
                        pc.CalculateShip(false);
                        Assert.True(ship.lootfilter, name);
                        Press(key);
                        Assert.False(ship.lootfilter, name);
                        break;
                    case 17: // detonator blows up deployed attack drones
                        pc.SetTarget(enemy.transform);
                        // J is the attack drone bay installed at 68. It launches at the enemy,
                        // which takes drone parts from cargo.
                        Press(KeyCode.J);
                        Harness.Run(1f);
                        Assert.True(ship.attackDrones.Any(d => !d.inHangar), name + " out " + ship.attackDrones.Count + " " + Qnt(ship, 23) + " " + Warning() + (enemy != null));
                        // The part count is taken after launch, so any part given back by docking
                        // would push the count above it.
                        int parts = Qnt(ship, 23);
                        Press(key);
                        // Right after detonation every drone is either docked or in its suicide
                        // run.
                        Assert.True(ship.attackDrones.All(d => d.inHangar || d.suiciding), name);
                        Harness.Run(5f);
                        // blown up, not docked: the part is not given back (a relaunch takes another)
                        Assert.True(ship.attackDrones.All(d => !d.suiciding) && Qnt(ship, 23) <= parts, name);
                        Uninstall(ship, 19);
                        break;
                    case 18: // warp drive activator
                        Press(key);
                        Assert.Contains(Lang.Get(6, 118), Warning());
                        break;
                }
                // Each device is removed after its case, so the next index starts from a clean set
                // of active devices.
                Uninstall(ship, eq.id);
                Assert.DoesNotContain(ship.activeEquips, a => a.id == eq.id);
                Harness.Run(0.5f);
                // After half a second no BuffControl may remain except those whose name starts
                // with GearCharges. A buff left behind by the device fails that iteration.
                Assert.DoesNotContain(ship.GetComponentsInChildren<BuffControl>(), b => !b.name.StartsWith("GearCharges")); // its buff ended with it (the start's gear charges stay)
            }

            // The warp drive activator warps to the galaxy map's selected sector.
            for (int i = 0; i < 3; i++) GameData.data.InstallEquipment(EquipmentDB.GetEquipment(3), 1, KeyCode.None); // jump drives: reach
            // The activator goes on K again, since the loop's key is unchanged.
            Install(ship, 51, key);
            TSector here = GameData.data.GetCurrentSector();
            // The nearest other sector by realPosV2. First throws if the galaxy has only one
            // sector.
            TSector next = GameData.data.sectors.Where(x => x != here).OrderBy(x => Vector2.Distance(x.realPosV2, here.realPosV2)).First();
            // The distance and warpDistance go into the failure message, so an out-of-reach sector
            // is shown, not just reported.
            Assert.True(Vector2.Distance(next.realPosV2, here.realPosV2) <= ship.stats.warpDistance, "in reach " + Vector2.Distance(next.realPosV2, here.realPosV2) + " " + ship.stats.warpDistance);
            GalaxyMap.instance.SelectSector(next);
            ship.stats.currEnergy = ship.stats.baseEnergy;
            Press(key);
            // The warning is read before time runs, so a failed jump shows what the device
            // reported at the press.
            string w = Warning();
            Harness.Run(1f);
            // The sector is checked once by equality with the warning as the message, then again
            // by reference.
            Assert.True(next == GameData.data.GetCurrentSector(), w);
            Assert.Same(next, GameData.data.GetCurrentSector());
        }
        finally { Harness.End(); }
    }

    // J20: the on/off state and a running cooldown are saved and come back after a reload; the AI
    // switches equipment as it advises.
    [Fact]
    public void DeviceStateAndCooldownComeBackAfterReloadAndTheAISwitchesItsOwn()
    {
        // The paths stay null until they are known, so the finally block deletes files only once
        // they exist.
        string[] saves = null;
        try
        {
            SpaceShip ship = Harness.NewGame();
            // Four capacitor banks, as in the first test.
            for (int i = 0; i < 4; i++) GameData.data.InstallEquipment(EquipmentDB.GetEquipment(2), 1, KeyCode.None);
            Install(ship, 29, KeyCode.K);                                  // weapon stabilizer (keeps its state)
            ActiveEquipment cloak = Install(ship, 27, KeyCode.J);          // cloak (keeps its cooldown)
            ship.stats.currEnergy = ship.stats.baseEnergy;
            // K turns the stabilizer on. J cloaks and the second J uncloaks, which starts the
            // cloak's cooldown.
            Press(KeyCode.K);
            Press(KeyCode.J);
            Press(KeyCode.J);
            // cooldownRemaining is read through the AE_BuffBased cast. Requiring more than 2
            // leaves some cooldown after the reload's waiting time.
            float cooldown = ((AE_BuffBased)cloak).cooldownRemaining;
            Assert.True(cooldown > 2);

            GameData gd = GameManager.instance.GetComponent<GameData>();
            // The paths are captured before saving so cleanup can remove exactly these files.
            saves = new[] { GameData.fullSaveGamePath, GameData.fullSaveInfoPath };
            Assert.True(gd.SaveGame());
            SceneManagerLoadMenuAndContinue();

            // The reload built a new player ship, so the old reference is replaced by a lookup by
            // tag.
            ship = GameObject.FindGameObjectWithTag("Player").GetComponent<SpaceShip>();
            Assert.True(ship.activeEquips.Single(a => a.id == 29).active, "the stabilizer is on again");
            Assert.True(ship.stats.weaponStabilized);
            AE_BuffBased cloakAgain = (AE_BuffBased)ship.activeEquips.Single(a => a.id == 27);
            Assert.False(cloakAgain.active);
            // The cooldown must come back restored, not reset or cleared. Time spent in the reload
            // may have lowered it; for example, 10 s saved must be read back between 1 and 10.
            Assert.InRange(cloakAgain.cooldownRemaining, 1f, cooldown);
            Assert.NotNull(cloakAgain.cooldownIconControl);

            // An NPC with an auto repair turns it on once hurt.
            SpaceShip npc = Enemy(ship);
            // Enemy disabled the AI on every patrol ship; only this one is switched back on.
            npc.GetComponent<AIControl>().enabled = true;
            // The device is added straight to the NPC with no key, bypassing GameData's installed
            // list, which Install and Uninstall use for the player.
            ActiveEquipment repair = ActiveEquipment.AddActivatedEquipment(EquipmentDB.GetEquipment(16), npc, KeyCode.None, 1);
            npc.stats.currEnergy = npc.stats.baseEnergy;
            npc.currHP = npc.baseHP / 2;
            // Three seconds of game time for the AI to react to being at half HP.
            Harness.Run(3f);
            Assert.True(repair.active, "the AI switched its auto repair on");
        }
        finally
        {
            // Only files that exist are deleted, since the save may have failed before writing
            // both.
            if (saves != null) foreach (string f in saves) if (File.Exists(f)) File.Delete(f);
            Harness.End();
        }
    }

    // Back to the menu and loading the slot, as the player continues a game.
    static void SceneManagerLoadMenuAndContinue()
    {
        // The slot index is read before the scene change so the same save is loaded again.
        int slot = GameData.gameFileIndex;
        UnityEngine.SceneManagement.SceneManager.LoadScene("Menu");
        Harness.Run(0.5f);
        // LoadGame's result is asserted, so a refused load fails here rather than at the later
        // lookups.
        Assert.True(Object.FindObjectOfType<MenuControl>().LoadGame(slot));
        Harness.Run(1f);
    }

    // J21: the workshop's debris camouflage and scavenger's wit enhancements and the gear charges make their
    // passive buff objects and icons; scavenger's wit adds 0.4% efficiency a charge; the camouflage hides the
    // ship until it rams something.
    [Fact]
    public void EnhancementsAndGearChargesMakeTheirPassiveBuffs()
    {
        try
        {
            SpaceShip ship = Harness.NewGame();
            // Five gear charges are set, and changePassiveBuffs is raised so CalculateShip
            // rebuilds the passive buffs.
            ship.shipData.gearChargeCount = 5;
            ship.changePassiveBuffs = true;
            ship.GetComponent<PlayerControl>().CalculateShip(true);
            // The baseline already includes the charges but not the enhancements. So at 335 the
            // difference is the wit alone: 5 charges × 0.004 = 0.02.
            float efficiency = ship.stats.globalEfficiencyBonus;
            // The enhancement list is replaced, not appended to, before the second rebuild.
            ship.shipData.enhancements = new List<int> { 18, 19 };
            ship.changePassiveBuffs = true;
            ship.GetComponent<PlayerControl>().CalculateShip(true);
            Harness.Run(0.2f);

            PassiveBuff gear = ship.GetPassiveBuff(3);
            // The gear buff's icon shows the charge count as text, here "5".
            Assert.Equal("5", gear.buffIconControl.GetComponentInChildren<UnityEngine.UI.Text>(true).text);
            PassiveBuff wit = ship.GetPassiveBuff(2);
            // The wit's buff object hangs directly under the ship's transform.
            Assert.Same(ship.transform, wit.GetCurrBuffGO.transform.parent);
            Assert.Contains(Lang.Get(5, 429), wit.buffIconControl.tooltip);
            Assert.Equal(efficiency + 0.02f, ship.stats.globalEfficiencyBonus, 4);

            PassiveBuff camouflage = ship.GetPassiveBuff(1);
            Assert.IsType<PB_DebrisCamouflage>(camouflage);
            Assert.False(ship.IsCloaked);
            // After ActivateDeactivate(false) the ship reports cloaked. AfterDealingImpactDamage,
            // the ram, then uncloaks it and leaves the buff inactive.
            camouflage.ActivateDeactivate(false);
            Assert.True(ship.IsCloaked);
            ship.AfterDealingImpactDamage();
            Assert.False(ship.IsCloaked);
            Assert.False(camouflage.active);
        }
        finally { Harness.End(); }
    }

    // J22: a repair drone launches with a part from cargo, repairs its owner and docks, giving the part back.
    [Fact]
    public void RepairDroneLaunchesRepairsTheOwnerAndDocksWithItsPart()
    {
        try
        {
            SpaceShip ship = Harness.NewGame();
            ActiveEquipment bay = Install(ship, 18, KeyCode.K);
            Press(KeyCode.K);
            Assert.Contains(Lang.Get(3, 46), Warning());                 // no drone parts in cargo
            Assert.True(ship.repairDrones.All(d => d.inHangar));
            Press(KeyCode.K);                                             // the bay switched back off

            ship.cs.StoreItem(ItemEntry.ENTRY_ITEM, 23, 1, 1);
            ship.currHP = ship.baseHP / 2;
            // One part is stored and HP halved; the launch must take that part, leaving 0 in
            // cargo.
            Press(KeyCode.K);
            Drone drone = ship.repairDrones[0];
            Assert.False(drone.inHangar);
            Assert.Equal(0, Qnt(ship, 23));
            // Eight seconds for the drone to reach its owner and heal it.
            Harness.Run(8f);
            Assert.True(ship.currHP > ship.baseHP / 2, "the drone repairs its owner");

            Press(KeyCode.K);                                             // recall
            Harness.Run(10f);
            Assert.True(drone.inHangar);
            // Docking gives the part back, so cargo returns to 1 and the bay is off.
            Assert.Equal(1, Qnt(ship, 23));
            Assert.False(bay.active);

            // An attack drone shot down relaunches at its target with the next part.
            Install(ship, 19, KeyCode.J);
            // With the returned part plus this one there are 2. The launch below takes one,
            // leaving the 1 asserted at 385.
            ship.cs.StoreItem(ItemEntry.ENTRY_ITEM, 23, 1, 1);
            SpaceShip enemy = Enemy(ship);
            ship.GetComponent<PlayerControl>().SetTarget(enemy.transform);
            Press(KeyCode.J);
            Drone attacker = ship.attackDrones[0];
            Assert.False(attacker.inHangar);
            Assert.Equal(1, Qnt(ship, 23));
            // Ten times its base HP, ignoring shields, destroys the drone. After 0.2 s it has
            // relaunched with the last part, so cargo drops to 0.
            attacker.Apply_Damage(attacker.baseHP * 10, TDamage.baseNone, DamageType.IgnoreShields, attacker.transform.position, enemy, WeaponImpact.normal);
            Harness.Run(0.2f);
            Assert.False(attacker.inHangar);
            Assert.Equal(0, Qnt(ship, 23));
        }
        finally { Harness.End(); }
    }

    // J24: the catalogue by id, its tooltip text and the totals over installed equipment.
    [Fact]
    public void EquipmentCatalogueLooksUpDescribesAndTotals()
    {
        try
        {
            Harness.NewGame();
            // Paths are relative to the working directory. The sorted file count must match the
            // catalogue count, so every JSON file is loaded exactly once.
            string[] files = Directory.GetFiles("Resources/Equipments", "*.json").OrderBy(f => f).ToArray();
            Assert.Equal(files.Length, EquipmentDB.count);
            Equipment barrier = EquipmentDB.GetEquipment(36);
            // refName is checked as a fixed string, while equipName only has to be non-empty.
            Assert.Equal("Energy Barrier", barrier.refName);
            Assert.False(string.IsNullOrEmpty(barrier.equipName));

            string tip = EquipmentDB.GetEquipmentString(36, 1, 1, true);
            Assert.Contains(barrier.equipName, tip);
            // The tooltip must hold the label, the closing color tag, the info colour and the
            // energy cost formatted "0.#". For example, 12.34 becomes "12.3" and 12 becomes "12".
            Assert.Contains(Lang.Get(5, 145) + ": </color>" + ColorSys.infoText3 + barrier.EnergyCost(1, 1).ToString("0.#"), tip);

            var installed = new List<InstalledEquipment> {
                new InstalledEquipment { equipmentID = 13, rarity = 1, qnt = 2 },
                new InstalledEquipment { equipmentID = 36, rarity = 1, qnt = 1 } };
            Equipment plate = EquipmentDB.GetEquipment(13);
            // GetQuantity adds the qnt of entries whose equipment carries this effect type. The
            // expected 2 shows that only the plate entry counts here.
            Assert.Equal(2, EquipmentDB.GetQuantity(installed, plate.effects[0].type));
            // The total is value × rarity modifier × quantity (2), compared to 3 decimals.
            Assert.Equal(plate.effects[0].value * ItemDB.GetRarityMod(1, plate.rarityMod, plate.effects[0].mod) * 2, EquipmentDB.GetEffect(installed, plate.effects[0].type), 3);
        }
        finally { Harness.End(); }
    }

    // J24: the AI's slot mapping by faction, class and level, and the loot/market pick's filters.
    [Fact]
    public void AIAndLootPicksFollowFactionClassLevelAndDropRules()
    {
        try
        {
            Harness.NewGame();
            // Two level-15 characters that differ only in faction, so each pair of picks isolates
            // the faction's effect.
            AICharacter venghi = new AICharacter { factionIndex = (int)TFaction.Venghi, level = 15 };
            AICharacter fed = new AICharacter { factionIndex = (int)TFaction.Federation, level = 15 };
            Assert.Equal(48, EquipmentDB.GetEquipmentByType(17, ShipClassLevel.Fighter, venghi).id);   // Venghi 'Flare' Shield
            Assert.Equal(57, EquipmentDB.GetEquipmentByType(5, ShipClassLevel.Fighter, venghi).id);    // Venghi Hull
            Assert.Equal(46, EquipmentDB.GetEquipmentByType(17, ShipClassLevel.Fighter, fed).id);      // level 10+: 'Quantum'
            Assert.Equal(45, EquipmentDB.GetEquipmentByType(17, ShipClassLevel.Destroyer, fed).id);    // bigger: 'Duality'
            // The same character is reused with its level changed, so only the level differs
            // between these picks.
            fed.level = 20;
            Assert.Equal(53, EquipmentDB.GetEquipmentByType(17, ShipClassLevel.Fighter, fed).id);      // level 20+: '+21'
            fed.level = 5;
            Assert.Equal(17, EquipmentDB.GetEquipmentByType(17, ShipClassLevel.Fighter, fed).id);
            Assert.Equal(32, EquipmentDB.GetEquipmentByType(11, ShipClassLevel.Destroyer, fed).id);    // Long Range Scanner
            Assert.Equal(24, EquipmentDB.GetEquipmentByType(23, ShipClassLevel.Destroyer, fed).id);

            // Loot picks as Blueprint and MarketSystem ask for them: own-faction or neutral, normal drops, with rarity.
            System.Random rand = new System.Random(7);
            // The seeded Random(7) makes the 400 draws repeat the same way on every run.
            var low = new List<Equipment>();
            var high = new List<Equipment>();
            for (int i = 0; i < 200; i++)
            {
                // The low picks use level 3 and the Pirates faction. The high picks use level 40,
                // Venghi and a last argument of 3 instead of 0.
                low.Add(EquipmentDB.GetRandomEquipment(0, 99, 1, 3, -1, ShipClassLevel.Kraken, (int)TFaction.Pirates, false, DropLevel.Normal, 0, rand));
                high.Add(EquipmentDB.GetRandomEquipment(0, 99, 1, 40, -1, ShipClassLevel.Kraken, (int)TFaction.Venghi, false, DropLevel.Normal, 3, rand));
            }
            Assert.All(low.Concat(high), e => Assert.True(e.rarityMod > 0 && e.dropLevel == DropLevel.Normal, e.refName));
            // A Pirates request yields only neutral (faction 0) equipment here. Venghi picks may
            // be neutral or Venghi, and at least one must be Venghi.
            Assert.All(low, e => Assert.Equal(0, e.repReq.factionIndex));
            Assert.All(high, e => Assert.Contains(e.repReq.factionIndex, new[] { 0, (int)TFaction.Venghi }));
            Assert.Contains(high, e => e.repReq.factionIndex == (int)TFaction.Venghi);
            // The strongest high pick must have a strictly higher itemLevel than the strongest low
            // pick.
            Assert.True(low.Max(e => e.itemLevel) < high.Max(e => e.itemLevel), "a higher level reaches stronger equipment");
        }
        finally { Harness.End(); }
    }
}
