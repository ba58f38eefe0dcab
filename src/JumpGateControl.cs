using UnityEngine;

/// <summary>
/// A jump gate in the scene (tag "JumpGate"), placed by GameManager from the sector's JumpGate. The
/// player's ship flying into it goes to the connected sector (GameData.GoToSector), arriving inside
/// that sector's gate back.
/// </summary>
public class JumpGateControl : MonoBehaviour
{
    public JumpGate gate;
    bool used;

    void OnTriggerEnter(Collider other)
    {
        Transform t = other.attachedRigidbody != null ? other.attachedRigidbody.transform : other.transform;
        if (used || gate == null || !t.CompareTag("Player")) return;
        used = true;

        TSector here = GameData.data.GetCurrentSector();
        Vector2 arrival = Vector2.zero;
        for (int i = 0; i < GameData.data.sectors.Count; i++)
        {
            TSector s = GameData.data.sectors[i];
            if (s.x != gate.targetX || s.y != gate.targetY) continue;
            for (int j = 0; j < s.jumpGates.Count; j++)
            {
                if (s.jumpGates[j].targetX == here.x && s.jumpGates[j].targetY == here.y)
                {
                    // Clear of the gate's own reach, towards the sector's centre.
                    Vector2 p = new Vector2(s.jumpGates[j].x, s.jumpGates[j].y);
                    arrival = p - p.normalized * Mathf.Min(60f, p.magnitude);
                }
            }
        }
        SoundSys.PlaySound(SoundID.LaunchShip, true);
        GameManager.instance.gameData.GoToSector(gate.targetX, gate.targetY, arrival.x, arrival.y);
    }
}
