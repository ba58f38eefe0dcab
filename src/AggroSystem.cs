using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Threat table of an AI ship or station: who hurt it and how much. The attacker with the most
/// threat is the one to fight. Ships of the owner's own faction never build threat.
/// </summary>
public class AggroSystem {

    class Entry {
        public Transform dealer;
        public float threat;
    }

    SpaceShip owner;
    int factionIndex;
    List<Entry> entries = new List<Entry>();

    public AggroSystem(SpaceShip owner, int factionIndex) {
        this.owner = owner;
        this.factionIndex = factionIndex;
    }

    /// <summary>
    /// Adds threat from a hit. Returns true when the hit is accepted and the dealer now holds the
    /// most threat, meaning the owner should turn on it.
    /// </summary>
    public bool Add(Transform dealer, float dmg) {
        if (dealer == null || (owner != null && dealer == owner.transform)) {
            return false;
        }
        if (IsSameFaction(dealer)) {
            return false;
        }
        Clean();
        Entry e = Find(dealer);
        if (e == null) {
            e = new Entry();
            e.dealer = dealer;
            entries.Add(e);
        }
        e.threat += Mathf.Max(dmg, 0.01f);
        return GetTopTarget() == dealer;
    }

    public bool Contains(Transform dealer) {
        return Find(dealer) != null;
    }

    public void Remove(Transform dealer) {
        entries.RemoveAll(x => x.dealer == dealer);
    }

    public void Clear() {
        entries.Clear();
    }

    /// <summary>
    /// The living attacker with the most threat, or null.
    /// </summary>
    public Transform GetTopTarget() {
        Clean();
        Entry best = null;
        for (int i = 0; i < entries.Count; i++) {
            if (best == null || entries[i].threat > best.threat) {
                best = entries[i];
            }
        }
        return best != null ? best.dealer : null;
    }

    /// <summary>
    /// True when any attacker in the table is the player or a ship of the player's fleet.
    /// </summary>
    public bool HasPlayerSideAttacker() {
        Clean();
        for (int i = 0; i < entries.Count; i++) {
            SpaceShip ss = entries[i].dealer.GetComponent<SpaceShip>();
            if (ss != null && ss.ffSys != null && ss.ffSys.IsPlayerSide) {
                return true;
            }
        }
        return false;
    }

    Entry Find(Transform dealer) {
        for (int i = 0; i < entries.Count; i++) {
            if (entries[i].dealer == dealer) {
                return entries[i];
            }
        }
        return null;
    }

    // Drops destroyed, hidden or dead attackers.
    void Clean() {
        entries.RemoveAll(x => x.dealer == null || !x.dealer.gameObject.activeInHierarchy || IsDead(x.dealer));
    }

    static bool IsDead(Transform t) {
        Entity e = t.GetComponent<Entity>();
        return e != null && e.currHP <= 0;
    }

    bool IsSameFaction(Transform dealer) {
        SpaceShip ss = dealer.GetComponent<SpaceShip>();
        if (ss == null || ss.ffSys == null || ss.ffSys.IsPlayerSide) {
            return false;
        }
        return factionIndex > 0 && ss.ffSys.FactionIndex == factionIndex;
    }
}
