using UnityEngine;

/// <summary>
/// Slowing beam: while the buff runs and this mode is active, brakes the buff's target by
/// slowForce (speed lost per second, lighter targets lose more).
/// </summary>
public class BuffSlow : MonoBehaviour {

    public float slowForce;
    [Tooltip("Slowing mode on (the same buff can tow instead, see BuffTowing)")] public bool active;

    BuffControl control;

    void FixedUpdate() {
        if (control == null) control = GetComponent<BuffControl>();
        if (!active || control == null || !control.running || control.Target == null) return;
        Rigidbody rb = control.Target.GetComponent<Rigidbody>();
        if (rb == null) return;
        float loss = slowForce * Time.fixedDeltaTime / Mathf.Max(rb.mass, 0.5f);
        rb.velocity = Vector3.MoveTowards(rb.velocity, Vector3.zero, loss);
    }
}
