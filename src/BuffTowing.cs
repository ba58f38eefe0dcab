using UnityEngine;

/// <summary>
/// Tractor pull: while the buff runs and this mode is active, pulls the buff's target toward the
/// owner with towingForce, easing off when it is close.
/// </summary>
public class BuffTowing : MonoBehaviour {

    public float towingForce;
    [Tooltip("Towing mode on (the same buff can slow instead, see BuffSlow)")] public bool active;

    BuffControl control;

    void FixedUpdate() {
        if (control == null) control = GetComponent<BuffControl>();
        if (!active || control == null || !control.running || control.owner == null || control.Target == null) return;
        Rigidbody rb = control.Target.GetComponent<Rigidbody>();
        if (rb == null) return;
        Vector3 toOwner = control.owner.transform.position - control.Target.position;
        toOwner.y = 0;
        float dist = toOwner.magnitude;
        // Stops pulling a little outside the owner so the towed object does not ram it.
        float keep = 6f + control.owner.transform.localScale.x * 3f;
        if (dist <= keep) {
            rb.velocity = Vector3.Lerp(rb.velocity, control.owner.Rb != null ? control.owner.Rb.velocity : Vector3.zero, 0.2f);
            return;
        }
        float strength = Mathf.Clamp01((dist - keep) / keep);
        rb.AddForce(toOwner / dist * towingForce * strength, ForceMode.Force);
    }
}
