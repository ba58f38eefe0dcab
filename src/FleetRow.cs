using UnityEngine;

/// <summary>
/// One row of the fleet panel; for a ship of the player's fleet its captain button opens the
/// assign captain dialog.
/// </summary>
public class FleetRow : MonoBehaviour {

    private PlayerFleetMember member;

    public void Setup(AIMercenaryCharacter merc) {
        member = merc as PlayerFleetMember;
        transform.Find("BtnCaptain").gameObject.SetActive(member != null);
    }

    public void AssignCaptain() {
        Transform canvas = GameObject.FindGameObjectWithTag("MainCanvas").transform;
        canvas.Find("AssignCaptainDialog").GetComponent<AssignCaptainDialog>().Open(member);
    }
}
