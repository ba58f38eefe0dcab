/*
 * Gives static access to the side panel that announces perks, ship unlocks and crew unlocks. On
 * first use it finds the SidePanelControl under the "SidePanel" child of the canvas tagged
 * MainCanvas and caches it. Each method looks up the data object by ID and passes it on.
 */
using static UnityEngine.GameObject;

public class SidePanel {

    static SidePanelControl spc;

    /// <summary>
    /// The lookup runs again only while the cached reference is null.
    /// </summary>
    static bool Validate() {
        if(spc == null) {
            spc = FindGameObjectWithTag("MainCanvas").transform.Find("SidePanel").GetComponent<SidePanelControl>();
        }

        return spc != null;
    }

    public static void ShowPerk(int id, int mode, bool justUnlocked) {
        if(!Validate()) {
            return;
        }

        spc.ShowPerk(PerkDB.Get(id), mode, justUnlocked);
    }

    public static void ShowShipUnlock(int shipID) {
        if(!Validate()) {
            return;
        }

        spc.ShowShipUnlock(ShipDB.GetModel(shipID));
    }

    public static void ShowCrewmanUnlock(int crewMemberID) {
        if(!Validate()) {
            return;
        }

        spc.ShowCrewmanUnlock(CrewDB.GetCrewMember(crewMemberID));
    }
}
