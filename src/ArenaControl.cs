using UnityEngine;

/// <summary>
/// Arena mode controller. playerTookDamage is raised by Entity whenever the player is hit in the
/// arena, so a wave can tell whether it was cleared without damage.
/// </summary>
public class ArenaControl : MonoBehaviour
{
    public static bool playerTookDamage;
}
