using UnityEngine;

/// <summary>
/// Side of an object in a fight. Every ship, station, drone and shot carries one (drones and shots
/// share their owner's). It answers who may hit whom and who counts as an enemy. The player and
/// the player's fleet form one side; AI ships and stations belong to their faction.
/// Two systems compare equal (==) when they are on the same side.
/// </summary>
public class FriendlyFireSystem {

    AIControl aic;
    PlayerControl pc;
    AIStationControl aisc;

    public FriendlyFireSystem(AIControl aic, PlayerControl pc, AIStationControl aisc) {
        this.aisc = aisc;
        Setup(aic, pc);
    }

    public void Setup(AIControl aic, PlayerControl pc) {
        this.aic = aic;
        this.pc = pc;
    }

    /// <summary>
    /// The player, or a ship that fights for the player.
    /// </summary>
    public bool IsPlayerSide {
        get { return pc != null || (aic != null && aic.isPlayerFleet); }
    }

    /// <summary>
    /// Faction of the owner; -1 for the player's side.
    /// </summary>
    public int FactionIndex {
        get {
            if (IsPlayerSide) return -1;
            if (aic != null && aic.Char != null) return aic.Char.factionIndex;
            if (aisc != null && aisc.station != null) return aisc.station.factionIndex;
            return 0;
        }
    }

    Transform Owner {
        get {
            if (pc != null) return pc.transform;
            if (aic != null) return aic.transform;
            if (aisc != null) return aisc.transform;
            return null;
        }
    }

    bool IsForcedHostile {
        get {
            if (aic == null || aic.Char == null) return false;
            return aic.Char.AIType == (sbyte)AIType.Pirate || aic.Char.AIType == (sbyte)AIType.Boss;
        }
    }

    /// <summary>
    /// Same object, or both on the player's side, or both AI of the same faction.
    /// </summary>
    public bool IsFriendly(FriendlyFireSystem other) {
        if (other == null) return false;
        if (ReferenceEquals(this, other)) return true;
        if (IsPlayerSide || other.IsPlayerSide) return IsPlayerSide && other.IsPlayerSide;
        int a = FactionIndex;
        return a > 0 && a == other.FactionIndex && IsForcedHostile == other.IsForcedHostile;
    }

    /// <summary>
    /// True when the other side is hostile to this one: bad reputation or faction relations,
    /// pirates and bosses, or an open fight between the two.
    /// </summary>
    public bool TargetIsEnemy(FriendlyFireSystem other) {
        if (other == null || IsFriendly(other)) return false;
        if (IsPlayerSide) return other.HostileToPlayerSide();
        if (other.IsPlayerSide) return HostileToPlayerSide();
        return HostileToAI(other) || other.HostileToAI(this);
    }

    /// <summary>
    /// Whether a hit from this side may damage the other. Friends never hurt each other. Shots
    /// (isShot) of AI ships also pass through bystanders they are not fighting, so a stray shot
    /// does not start a new fight; the player's shots and any ramming hit everyone else.
    /// </summary>
    public bool AllowHit(FriendlyFireSystem other, bool isShot) {
        if (other == null) return true; // asteroids, wrecks and other objects with no side
        if (IsFriendly(other)) return false;
        if (isShot && !IsPlayerSide && aic != null) {
            return TargetIsEnemy(other) || aic.target == other.Owner;
        }
        return true;
    }

    bool HostileToPlayerSide() {
        if (IsPlayerSide) return false;
        if (IsForcedHostile) return true;
        int faction = FactionIndex;
        if (faction > 0 && PChar.Char != null && PChar.GetRepRank(faction) <= -2) return true;
        if (aic != null) {
            if (aic.aggro != null && aic.aggro.HasPlayerSideAttacker()) return true;
            if (aic.target != null) {
                SpaceShip t = aic.target.GetComponent<SpaceShip>();
                if (t != null && t.ffSys != null && t.ffSys.IsPlayerSide) return true;
            }
        }
        if (aisc != null && aisc.aggro != null && aisc.aggro.HasPlayerSideAttacker()) return true;
        return false;
    }

    bool HostileToAI(FriendlyFireSystem other) {
        if (IsForcedHostile != other.IsForcedHostile) return true;
        int a = FactionIndex;
        int b = other.FactionIndex;
        if (a > 0 && b > 0 && a != b && FactionDB.GetRel(a, b) <= -1000) return true;
        Transform o = other.Owner;
        if (o == null) return false;
        if (aic != null && (aic.target == o || (aic.aggro != null && aic.aggro.Contains(o)))) return true;
        if (aisc != null && (aisc.target == o || (aisc.aggro != null && aisc.aggro.Contains(o)))) return true;
        return false;
    }

    public static bool operator ==(FriendlyFireSystem a, FriendlyFireSystem b) {
        if (ReferenceEquals(a, b)) return true;
        if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
        return a.IsFriendly(b);
    }

    public static bool operator !=(FriendlyFireSystem a, FriendlyFireSystem b) {
        return !(a == b);
    }

    public override bool Equals(object obj) {
        return this == (obj as FriendlyFireSystem);
    }

    public override int GetHashCode() {
        return IsPlayerSide ? -1 : FactionIndex;
    }
}
