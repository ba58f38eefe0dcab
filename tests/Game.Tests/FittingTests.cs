// Fitting (issue 24): the inventory's rows install a carried weapon or device on the docked ship and remove an
// installed one into the hold.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Drives the docked ship's inventory panel through its button rows to check installing carried
/// weapons and devices and removing installed ones into the hold. The helpers find objects under
/// the object tagged MainCanvas, press a row's button by invoking its onClick, pick a row by the
/// item's display name, and count how many of an item sit in the ship's own hold. The first test
/// buys gear at the station market, fits it, flies with the keys it was given and removes it again.
/// The second test checks each refusal message and when rows offer Remove or Install. Each test
/// ends the harness game in finally and clears any keys or flags it set.
/// </summary>
public class FittingTests
{
    /// <summary>
    /// Transform.Find returns null for a path that is not there, so a wrong path fails later with a
    /// null reference rather than an assertion message.
    /// </summary>
    static Transform Canvas(string path) { return GameObject.FindGameObjectWithTag("MainCanvas").transform.Find(path); }

    /// <summary>
    /// Invoking onClick runs the button's listeners directly, without the event system and without
    /// checking whether the button is interactable or active.
    /// </summary>
    static void Click(Transform row, string button) { row.Find(button).GetComponent<Button>().onClick.Invoke(); }

    // The row under Inventory/Panel/list that names the item.
    static Transform Row(string list, int itemType, int itemID)
    {
        // A fresh one-unit cargo item gives the name the list shows; Contains is used because a
        // label can carry more, such as the "[LeftShift]" key suffix checked below. First throws
        // when no row matches.
        string name = new GenericCargoItem(itemType, itemID, 1).name;
        return Canvas("Inventory/Panel/" + list).Cast<Transform>().First(r => r.Find("Name").GetComponent<Text>().text.Contains(name));
    }

    static int Carried(SpaceShip ship, int itemType, int itemID)
    {
        // Only entries with stockStationID -1 count, so stock kept at a station is left out; qnt
        // is summed, so split stacks add up.
        return ship.cs.cargo.Where(c => c.itemType == itemType && c.itemID == itemID && c.stockStationID == -1).Sum(c => c.qnt);
    }

    /// <summary>
    /// The warning text keeps earlier messages, so splitting on newlines and taking the last line
    /// gives the newest one.
    /// </summary>
    static string Warning() { return InfoPanelControl.inst.warningText.text.Split('\n').Last(); }   // the newest line

    [Fact]
    public void BoughtAfterburnerAndMineLayerAreInstalledThroughTheRowsUsedByTheirKeysAndRemovedIntoTheHold()
    {
        try
        {
            SpaceShip ship = Harness.NewGame();
            Station st = GameObject.FindGameObjectWithTag("Station").GetComponent<AIStationControl>().station;
            // Both entries cost 10, the price FindIndex matches on below.
            st.market.Add(new MarketItem { itemType = 2, itemID = 50, price = 10f });   // an afterburner
            st.market.Add(new MarketItem { itemType = 1, itemID = 10, price = 10f });   // a mine layer
            Harness.Dock(ship);
            foreach (int itemType in new[] { 2, 1 })
            {
                // The market panel's children follow st.market's order, so the list index found by
                // type and the price 10 is also the row to press Buy on.
                Click(Canvas("StationDocking/MarketPanel/Content").GetChild(st.market.FindIndex(m => m.itemType == itemType && m.price == 10f)), "BtnBuy");
                // Buy opens a quantity dialog; "1" is typed, then Execute confirms the purchase.
                Canvas("InputDialog/Panel/NumberInput").GetComponent<InputField>().text = "1";
                Click(Canvas("InputDialog/Panel"), "BtnExecute");
            }
            Assert.True(GameData.HasDeed("BoughtEquipmentOrShip"));
            // Five mines go into the hold; after one is laid the count below must read 4.
            ship.cs.StoreItem(ItemEntry.ENTRY_ITEM, 15, 1, 5);   // mines
            PChar.Char.techLevel = 2;                             // the afterburner's
            Click(Canvas("PlayerUI"), "BtnInventory");
            Assert.DoesNotContain("[", Row("Installed", 2, 3).Find("Name").GetComponent<Text>().text);   // the jump drive has no key

            // The starting weapons go to the hold to make room; the afterburner and the mine layer come out of it.
            while (ship.shipData.weapons.Count > 0) Click(Canvas("Inventory/Panel/Installed").GetChild(0), "BtnRemove");
            // Removing the starting weapons puts exactly one of weapon 0 into the hold.
            Assert.Equal(1, Carried(ship, 1, 0));
            Click(Row("Cargo", 2, 50), "BtnInstall");
            Click(Row("Cargo", 1, 10), "BtnInstall");
            // Both installed items have left the hold.
            Assert.Equal(0, Carried(ship, 2, 50) + Carried(ship, 1, 10));
            // The mine layer is now the only weapon and takes Mouse0.
            Assert.Equal(KeyCode.Mouse0, ship.weapons.Single().key);
            Assert.Contains(ship.activeEquips, a => a.id == 50 && a.key == KeyCode.LeftShift);
            Assert.EndsWith("[LeftShift]", Row("Installed", 2, 50).Find("Name").GetComponent<Text>().text);

            // In space the boost key boosts and the fire key lays a mine.
            Harness.Press(GameOptions.defaultKeys.launchShip);
            Input.SetKey(KeyCode.W, true);
            Input.SetKey(KeyCode.LeftShift, true);
            Harness.Run(0.2f);
            Assert.True(ship.speedBoosting, "boosting");
            Input.SetKey(KeyCode.W, false);
            Input.SetKey(KeyCode.LeftShift, false);
            Input.SetKey(KeyCode.Mouse0, true);
            // Up to 60 frames are run with fire held, stopping as soon as a Mine exists, so the
            // test does not hang on the exact fire delay.
            for (int i = 0; i < 60 && Object.FindObjectOfType<Mine>() == null; i++) Harness.Run(Harness.Frame);
            Input.SetKey(KeyCode.Mouse0, false);
            // Five minus the one laid leaves 4 in the ship's hold (station -1).
            Assert.Equal(4, ship.cs.CheckCargoItemQuantity(ItemEntry.ENTRY_ITEM, 15, -1, false));
            Assert.NotNull(Object.FindObjectOfType<Mine>());

            // Docked again, the afterburner is removed: back in the hold, no boost left.
            Harness.Dock(ship);
            Click(Row("Installed", 2, 50), "BtnRemove");
            // The removed afterburner is back in the hold as a single unit.
            Assert.Equal(1, Carried(ship, 2, 50));
            Assert.Equal(0f, ship.stats.speedBoost);
            Assert.DoesNotContain(ship.activeEquips, a => a.id == 50);
        }
        finally { Input.SetKey(KeyCode.W, false); Input.SetKey(KeyCode.LeftShift, false); Input.SetKey(KeyCode.Mouse0, false); Harness.End(); }
    }

    [Fact]
    public void InstallRefusesWithItsReasonWhenTheShipIsTooSmallFullHasTooLittleTechOrRepOrAUniqueAndRemoveSparesPermanentOnes()
    {
        try
        {
            SpaceShip ship = Harness.NewGame();
            Harness.Dock(ship);
            // Two weapon spaces are needed, more than the starting loadout leaves free.
            ship.cs.StoreItem(1, 10, 1);                      // mine layer: 2 weapon space
            foreach (int id in new[] { 31, 48, 27, 27 }) ship.cs.StoreItem(2, id, 1);   // large auto repair (class 3), Venghi shield, two cloaks
            ship.cs.StoreItem(2, 18, 1);                      // repair drone bay: 2 space
            Click(Canvas("PlayerUI"), "BtnInventory");
            // These counts let the asserts below prove that no refused install changed the
            // loadout.
            int weapons = ship.shipData.weapons.Count, devices = ship.shipData.equipments.Count;

            Click(Row("Cargo", 1, 10), "BtnInstall");
            Assert.Equal("Weapon space is full.", Warning());
            Click(Row("Cargo", 2, 31), "BtnInstall");
            // The expected message is built from the equipment's own minShipClass, so it follows
            // the data.
            Assert.Equal("Minimum ship class: " + EquipmentDB.GetEquipment(31).minShipClass, Warning());
            Click(Row("Cargo", 2, 48), "BtnInstall");
            Assert.Equal("Tech Level: 8", Warning());
            // With the tech level met, the same device is refused next for reputation with faction
            // 4.
            PChar.Char.techLevel = 8;
            Click(Row("Cargo", 2, 48), "BtnInstall");
            Assert.StartsWith("Requires " + FactionDB.GetFaction(4).factionName + ": ", Warning());
            Assert.Equal(weapons, ship.shipData.weapons.Count);
            Assert.Equal(devices, ship.shipData.equipments.Count);

            // The first cloak installs; the second is refused as unique, so one stays carried.
            Click(Row("Cargo", 2, 27), "BtnInstall");
            Click(Row("Cargo", 2, 27), "BtnInstall");
            Assert.Equal("Unique: only one works at a time", Warning());
            Assert.Equal(1, Carried(ship, 2, 27));
            // Precondition: the free equipment space is below 2, so the drone bay's refusal can
            // only be for space.
            Assert.True(ship.shipData.equipmentSpace - ship.shipData.CheckEquipmentSpaceOcupied(ship.stats.modelData) < 2, "less room than a drone bay");
            Click(Row("Cargo", 2, 18), "BtnInstall");
            Assert.Equal("Equipment space is full.", Warning());
            Assert.Equal(1, Carried(ship, 2, 18));
            // Only the first cloak was added.
            Assert.Equal(devices + 1, ship.shipData.equipments.Count);
            Assert.DoesNotContain("Part of your gear", InfoPanelControl.inst.warningText.text);

            // A permanent device has no Remove; in space no row offers Remove or Install.
            EquipmentDB.GetEquipment(27).permanent = true;
            // Closing and reopening the inventory rebuilds its rows, so they read the new
            // permanent flag.
            Click(Canvas("PlayerUI"), "BtnInventory");
            Click(Canvas("PlayerUI"), "BtnInventory");
            Assert.False(Row("Installed", 2, 27).Find("BtnRemove").gameObject.activeSelf);
            // Device 20 is not permanent, so its Remove stays visible while docked.
            Assert.True(Row("Installed", 2, 20).Find("BtnRemove").gameObject.activeSelf);
            Harness.Press(GameOptions.defaultKeys.launchShip);
            // Once launched, the same row hides Remove, and the cargo row hides Install.
            Assert.False(Row("Installed", 2, 20).Find("BtnRemove").gameObject.activeSelf);
            Assert.False(Row("Cargo", 2, 18).Find("BtnInstall").gameObject.activeSelf);
        }
        finally { EquipmentDB.GetEquipment(27).permanent = false; Harness.End(); }
    }
}
