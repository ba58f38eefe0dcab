/*
 * Shows one ship enhancement row, or an empty slot, and forwards clicks to the owning
 * ShipEnhancement. Awake caches the child objects, and Setup stores the bonus ID, mode and owner
 * and then redraws. ShowData builds the rarity tag and the bonus text, scaled by the current
 * ship's enhancement bonus. Delete and select actions only pass the stored ID back to the owner.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShipEnhancementSlot : MonoBehaviour {
    public int mode;
    public int shipBonusID;
    
    Text mainText;
    Text BtnText;
    
    GameObject btnGO;
    GameObject confirmDeleteGO;

    ShipEnhancement shipEnhancement;
    
    /// <summary>
    /// Expects "Text" and "Button" children. The button label and the "ConfirmDeletePanel" are
    /// optional, so later code checks them for null.
    /// </summary>
    void Awake() {
        mainText = transform.Find("Text").GetComponent<Text>();
        btnGO = transform.Find("Button").gameObject;
        if(btnGO.transform.Find("Text")) {
            BtnText = btnGO.transform.Find("Text").GetComponent<Text>();
        }

        if(transform.Find("ConfirmDeletePanel")) {
            confirmDeleteGO = transform.Find("ConfirmDeletePanel").gameObject;
            confirmDeleteGO.SetActive(false);
        }
    }
    
    public void Setup(int shipBonusID, int mode, ShipEnhancement shipEnhancement) {
        this.mode = mode;
        this.shipBonusID = shipBonusID;
        this.shipEnhancement = shipEnhancement;
        ShowData();
    }

    void ShowData() {
        // A bonus ID of -1 marks a free slot, which hides the button.
        if(shipBonusID == -1) {
            btnGO.SetActive(false);
            mainText.text = ColorSys.mediumGray +"<i>Free Slot</i></color>";
        }
        else {
            btnGO.SetActive(true);

            // Both static ShipBonus flags are set to false before GetStr runs and again after, so
            // this text shows the fleet-ship and drone gain parts.
            ShipBonus.hideFleetShipGainText = false;
            ShipBonus.hideDronesGainText = false;

            ShipBonus shipBonus = ShipBonusDB.Get(shipBonusID);

            int rarity = shipBonus.shipEnhancementRank;
            string rarityColor = ItemDB.GetRarityColor(rarity, false) + "<b>[" + Lang.Get(23, 71, rarity) + "]</b></color> ";
            // Turns the ship's bonus into a multiplier, for example an enhancementModBonus of 0.25
            // gives 1.25.
            float bonus = 1f + PlayerControl.inst.GetSpaceShip.stats.enhancementModBonus;
            mainText.text = rarityColor + shipBonus.GetStr(1, bonus, ColorSys.infoText3);

            // Only mode 1 replaces the button label; other modes keep the label from the prefab.
            if(mode == 1 && BtnText != null) {
                BtnText.text = Lang.Get(0, 51);
            }

            ShipBonus.hideFleetShipGainText = false;
            ShipBonus.hideDronesGainText = false;
        }

        // Any open delete confirmation is closed on every redraw.
        if(confirmDeleteGO != null) {
            confirmDeleteGO.SetActive(false);
        }
    }
    
    /// <summary>
    /// Requires Setup to have run so shipEnhancement is set.
    /// </summary>
    public void SlotClick() {
        shipEnhancement.SelectShipBonus(shipBonusID);
    }

    public void RemoveEnhancement() {
            
        shipEnhancement.RemoveEnhancementFromShipModel(shipBonusID);
        
        if(confirmDeleteGO != null) {
            confirmDeleteGO.SetActive(false);
        }
    }
}
