/*
 * Each frame sets a power value and applies it to the Light's intensity. It also applies power to
 * the renderer material as alpha over lightColor, scaled to 0–1 by maxLightPower.
 */
using UnityEngine;

/// <summary>
/// Makes a light (and the icon's material colour) pulse. Mode 0 keeps it steady at full power,
/// mode 1 pulses between zero and maxLightPower at lightChangeSpeed.
/// </summary>
public class LightBlink : MonoBehaviour
{
    public int mode;
    public float maxLightPower = 1f;
    public float lightChangeSpeed = 4f;
    public Color lightColor = Color.white;

    Light lightComp;
    Renderer rend;
    float power;
    int direction = -1;

    void Awake()
    {
        lightComp = GetComponent<Light>();
        rend = GetComponent<Renderer>();
        power = maxLightPower;
    }

    void Update()
    {
        if (mode == 1)
        {
            // The step is scaled by maxLightPower, so one sweep takes 1/lightChangeSpeed seconds
            // whatever the peak: at speed 4 that is 0.25 s down and 0.25 s up. Power starts at the
            // top, so the first sweep goes down.
            power += direction * lightChangeSpeed * maxLightPower * Time.deltaTime;
            if (power <= 0f)
            {
                power = 0f;
                direction = 1;
            }
            else if (power >= maxLightPower)
            {
                power = maxLightPower;
                direction = -1;
            }
        }
        else
        {
            power = maxLightPower;
        }
        Apply();
    }

    void Apply()
    {
        if (lightComp != null)
        {
            lightComp.color = lightColor;
            lightComp.intensity = power;
        }
        if (rend != null && rend.material != null)
        {
            // A zero maxLightPower would divide by zero, so alpha is 0 then.
            float f = maxLightPower > 0 ? power / maxLightPower : 0f;
            Color c = lightColor;
            c.a = f;
            rend.material.color = c;
        }
    }
}
