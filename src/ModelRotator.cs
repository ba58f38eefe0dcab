using UnityEngine;

/// <summary>
/// Spins a preview model; rotationVelocity is in degrees per second on each axis. Uses unscaled
/// time so previews keep turning while the game is paused.
/// </summary>
public class ModelRotator : MonoBehaviour
{
    public Vector3 rotationVelocity = new Vector3(0, 30, 0);

    void Update()
    {
        transform.Rotate(rotationVelocity * Time.unscaledDeltaTime);
    }
}
