/*
 * Pulls collectibles toward the owner while the BuffControl on the same object is running and has
 * an owner, and releases them all otherwise. Every searchTime seconds Search tops up the towed
 * list with the nearest free collectibles and marks them beingTowed, so other beams skip them.
 * Update then steers each towed one flat toward the owner. It drops a collectible that is gone,
 * inactive or beyond 1.2 times maxDistance.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Collector beam: while the buff runs, pulls up to maxObjects loose collectibles within
/// maxDistance of the owner toward it at towingSpeed, until the owner picks them up.
/// </summary>
public class BuffCollectorBeam : MonoBehaviour {

    public int maxObjects = 1;
    public float maxDistance = 30f;
    public float towingSpeed = 10f;

    /// <summary>
    /// Seconds between searches. searchCount starts at zero, so the first running frame searches at
    /// once.
    /// </summary>
    const float searchTime = 0.5f;

    BuffControl control;
    List<Collectible> towed = new List<Collectible>();
    float searchCount;

    void Update() {
        if (control == null) control = GetComponent<BuffControl>();
        if (control == null || !control.running || control.owner == null) {
            ReleaseAll();
            return;
        }
        searchCount -= Time.deltaTime;
        if (searchCount <= 0) {
            Search();
            searchCount = searchTime;
        }
        Vector3 ownerPos = control.owner.transform.position;
        for (int i = towed.Count - 1; i >= 0; i--) {
            Collectible c = towed[i];
            if (c == null || !c.gameObject.activeInHierarchy) {
                towed.RemoveAt(i);
                continue;
            }
            Vector3 dir = ownerPos - c.transform.position;
            dir.y = 0;
            // This margin sits above the pick-up range of Search, so an object taken near the edge
            // isn't released as soon as the owner drifts slightly away.
            if (dir.magnitude > maxDistance * 1.2f) {
                c.beingTowed = false;
                towed.RemoveAt(i);
                continue;
            }
            Rigidbody rb = c.GetComponent<Rigidbody>();
            Vector3 velocity = dir.normalized * towingSpeed;
            // Adding the owner's velocity makes the pull relative to a moving owner: towingSpeed
            // 10 toward an owner flying away at 20 still closes at 10.
            if (control.owner.Rb != null) velocity += control.owner.Rb.velocity;
            if (rb != null) {
                rb.velocity = velocity;
            } else {
                c.transform.position += velocity * Time.deltaTime;
            }
        }
    }

    // Takes the closest collectibles in reach until the beam is full.
    void Search() {
        if (towed.Count >= maxObjects) return;
        Vector3 ownerPos = control.owner.transform.position;
        Collectible[] all = FindObjectsOfType<Collectible>();
        System.Array.Sort(all, (a, b) => Vector3.Distance(a.transform.position, ownerPos).CompareTo(Vector3.Distance(b.transform.position, ownerPos)));
        for (int i = 0; i < all.Length && towed.Count < maxObjects; i++) {
            Collectible c = all[i];
            if (c.hidden || c.beingTowed || !c.collectEnabled || towed.Contains(c)) continue;
            // The array is sorted by distance, so the first one out of reach means every later one
            // is too.
            if (Vector3.Distance(c.transform.position, ownerPos) > maxDistance) break;
            c.beingTowed = true;
            towed.Add(c);
        }
    }

    void ReleaseAll() {
        for (int i = 0; i < towed.Count; i++) {
            if (towed[i] != null) towed[i].beingTowed = false;
        }
        towed.Clear();
    }

    void OnDisable() {
        ReleaseAll();
    }
}
