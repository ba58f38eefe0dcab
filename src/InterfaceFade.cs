using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Full-screen black cover that fades the interface in (from black to clear).
/// Runs on unscaled time so it also works while the game is paused.
/// </summary>
public class InterfaceFade : MonoBehaviour
{
    public static InterfaceFade inst;

    public Image coverImage;

    float fadeTime;
    float timeCount;
    int mode; // 0 idle, 1 fading in

    void Awake()
    {
        inst = this;
        if (coverImage == null)
        {
            coverImage = GetComponent<Image>();
            if (coverImage == null) coverImage = GetComponentInChildren<Image>(true);
        }
    }

    void OnDestroy()
    {
        if (inst == this) inst = null;
    }

    /// <summary>
    /// From black to clear over the given seconds.
    /// </summary>
    public void FadeIn(float time)
    {
        Begin(1, time);
    }

    /// <summary>
    /// Ends any fade at once and leaves the screen clear.
    /// </summary>
    public void Finish()
    {
        mode = 0;
        SetAlpha(0f);
        if (coverImage != null) coverImage.gameObject.SetActive(false);
    }

    void Begin(int newMode, float time)
    {
        mode = newMode;
        fadeTime = Mathf.Max(time, 0.0001f);
        timeCount = 0f;
        if (coverImage != null) coverImage.gameObject.SetActive(true);
        SetAlpha(1f);
    }

    void Update()
    {
        if (mode == 0) return;

        timeCount += Time.unscaledDeltaTime;
        float t = Mathf.Clamp01(timeCount / fadeTime);
        SetAlpha(1f - t);

        if (t >= 1f)
        {
            Finish();
        }
    }

    void SetAlpha(float alpha)
    {
        if (coverImage == null) return;
        Color c = coverImage.color;
        c.a = alpha;
        coverImage.color = c;
    }
}
