using UnityEngine;

/// <summary>
/// Ship of the player's own fleet: always on the player's side, keeps close to the player's ship
/// and fights what the player fights or what attacks the fleet.
/// </summary>
public class AIFleetMember : AIControl {

    const float followDistance = 35f;

    protected override bool FightsForPlayer {
        get { return true; }
    }

    Transform Leader {
        get { return PlayerControl.inst != null ? PlayerControl.inst.transform : null; }
    }

    protected override Transform PickTarget() {
        if (aggro != null) {
            Transform top = aggro.GetTopTarget();
            if (top != null) return top;
        }
        Transform leader = Leader;
        if (leader == null) return base.PickTarget();
        Transform playersTarget = PlayerControl.inst.target;
        if (playersTarget != null) {
            SpaceShip t = playersTarget.GetComponent<SpaceShip>();
            if (t != null && !t.IsCloaked && ss.ffSys.TargetIsEnemy(t.ffSys)) return playersTarget;
        }
        return ScanForEnemy(leader.position, DetectionRange);
    }

    protected override void FlyIdle() {
        Transform leader = Leader;
        if (leader == null) {
            base.FlyIdle();
            return;
        }
        MoveTo(leader.position - leader.forward * followDistance, 10f);
    }
}
