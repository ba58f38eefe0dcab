using UnityEngine;

/// <summary>
/// A visual effect whose strength follows a value from 0 to 1, such as the hull damage effect of
/// a ship: Set shows more of its effect objects the stronger it gets, End switches them all off
/// (the effect can be Set again later), DestroyGOs removes them, also those left in the world.
/// </summary>
public class EffectBuff : MonoBehaviour
{
    [Tooltip("Effect objects, shown in this order as the strength grows.")]
    public GameObject[] effectGOs = new GameObject[0];

    public float strength;

    public void Set(float value)
    {
        strength = Mathf.Clamp01(value);
        // At least one object shows while the effect is on, all of them at full strength.
        int shown = Mathf.Max(1, Mathf.CeilToInt(strength * effectGOs.Length));
        for (int i = 0; i < effectGOs.Length; i++) {
            if (effectGOs[i] != null) {
                effectGOs[i].SetActive(i < shown);
            }
        }
    }

    public void End()
    {
        strength = 0f;
        for (int i = 0; i < effectGOs.Length; i++) {
            if (effectGOs[i] != null) {
                effectGOs[i].SetActive(false);
            }
        }
    }

    public void DestroyGOs()
    {
        for (int i = 0; i < effectGOs.Length; i++) {
            if (effectGOs[i] != null) {
                Destroy(effectGOs[i]);
            }
        }
        effectGOs = new GameObject[0];
    }
}
