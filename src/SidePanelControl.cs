/*
 * Builds notice panels for perks, ship unlocks and crew unlocks. Each call instantiates the
 * sidePanelPerk prefab under this object and sets its two-line title: a small heading, then a
 * highlighted name. It then shows or hides the "BG2" child and places a perkGO instance in the
 * "Placement" child, set up for the given object.
 */
using UnityEngine;
using UnityEngine.UI;

public class SidePanelControl : MonoBehaviour{

    public GameObject sidePanelPerk;
    public GameObject perkGO;

    public void ShowPerk(Perk perk, int mode, bool justUnlocked) {
        GameObject newSidePanel = Instantiate(sidePanelPerk, transform);
        
        string panelTitle;
        // Mode 1 uses language entry 260 and hides BG2; any other mode uses entry 261 and shows
        // BG2.
        if(mode == 1) {
            panelTitle = "<size=12>" +  Lang.Get(0, 260, perk.Type()) + "</size>\n<b>" + ColorSys.infoText2 + perk.Name() + "</color></b>";
            newSidePanel.transform.Find("BG2").gameObject.SetActive(false);
        }
        else {
            panelTitle = "<size=12>" +  Lang.Get(0, 261, perk.Type()) + "</size>\n<b>" + ColorSys.infoText2 + perk.Name() + "</color></b>";
            newSidePanel.transform.Find("BG2").gameObject.SetActive(true);
        }
        
        newSidePanel.transform.Find("Title").GetComponent<Text>().text = panelTitle;
        Transform perkGOHolderTrans = newSidePanel.transform.Find("Placement");
        GameObject newPerkGO = Instantiate(perkGO, perkGOHolderTrans);
        // Only the perk and the justUnlocked flag are passed; the other arguments are null.
        newPerkGO.GetComponent<PerkControl>().Setup(perk, null, null, justUnlocked, null);
    }

    public void ShowShipUnlock(ShipModelData shipModel) {
        GameObject newSidePanel = Instantiate(sidePanelPerk, transform);
        
        string panelTitle = "<size=12>" +  Lang.Get(0, 262) + "</size>\n<b>" + ColorSys.infoText2 + shipModel.modelName + "</color></b>";
        newSidePanel.transform.Find("Title").GetComponent<Text>().text = panelTitle;
        newSidePanel.transform.Find("BG2").gameObject.SetActive(false);
        Transform perkGOHolderTrans = newSidePanel.transform.Find("Placement");
        GameObject newPerkGO = Instantiate(perkGO, perkGOHolderTrans);
        // Ship unlocks always hide BG2 and reuse the perk display through SetupShip.
        newPerkGO.GetComponent<PerkControl>().SetupShip(shipModel, null);
    }

    public void ShowCrewmanUnlock(CrewMember crewMember) {
        GameObject newSidePanel = Instantiate(sidePanelPerk, transform);
        
        // The crew name comes from GetNameModified with 12 and false, as the title's second line.
        string panelTitle = "<size=12>" +  Lang.Get(23, 158) + "</size>\n<b>" + ColorSys.infoText2 + crewMember.GetNameModified(12, false) + "</color></b>";
        newSidePanel.transform.Find("Title").GetComponent<Text>().text = panelTitle;
        newSidePanel.transform.Find("BG2").gameObject.SetActive(false);
        Transform perkGOHolderTrans = newSidePanel.transform.Find("Placement");
        GameObject newPerkGO = Instantiate(perkGO, perkGOHolderTrans);
        newPerkGO.GetComponent<PerkControl>().SetupCrewman(crewMember, null);
    }
}
