/*
 * Counts the seconds the sibling BuffControl has been running and calls Expire once timeLimit is
 * reached. The count resets whenever the buff stops, so each run gets the full time.
 */
using UnityEngine;

/// <summary>
/// Ends the buff timeLimit seconds after it begins.
/// </summary>
public class BuffTimeLimit : MonoBehaviour {

    [Tooltip("Seconds the buff lasts")] public float timeLimit = 10f;

    BuffControl control;
    float elapsed;

    void Update() {
        if (control == null) control = GetComponent<BuffControl>();
        if (control == null || !control.running) {
            elapsed = 0;
            return;
        }
        elapsed += Time.deltaTime;
        if (elapsed >= timeLimit) {
            elapsed = 0;
            control.Expire();
        }
    }
}
