/*
 * Drives an explosion flash. Setup sets a Light, on this object or else on a child, to the given
 * intensity. Update then lowers it linearly to zero over fadeTime seconds and turns it off.
 */
using UnityEngine;

/// <summary>
/// Light flash of an explosion: jumps to the given power and fades out over fadeTime.
/// </summary>
public class ExplodingLight : MonoBehaviour
{
    public float fadeTime = 0.6f;

    Light lightComp;
    float startPower;
    float timeLeft;

    void Awake()
    {
        lightComp = GetComponent<Light>();
        if (lightComp == null)
        {
            lightComp = GetComponentInChildren<Light>();
        }
    }

    public void Setup(float power)
    {
        // Looks the light up here if Awake hasn't found it yet.
        if (lightComp == null) Awake();
        startPower = power;
        timeLeft = fadeTime;
        if (lightComp != null)
        {
            lightComp.enabled = true;
            lightComp.intensity = power;
        }
    }

    void Update()
    {
        if (lightComp == null || timeLeft <= 0f) return;

        timeLeft -= Time.deltaTime;
        if (timeLeft <= 0f)
        {
            lightComp.intensity = 0f;
            lightComp.enabled = false;
            return;
        }
        // Linear fade: with power 4 and fadeTime 0.6, 0.3 s left gives 4 * 0.5 = 2.
        lightComp.intensity = startPower * (timeLeft / fadeTime);
    }
}
