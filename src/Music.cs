using UnityEngine;

/// <summary>
/// Background music player; its AudioSource follows the music volume set in the options.
/// </summary>
public class Music : MonoBehaviour
{
    public static Music inst;

    /// <summary>
    /// Last volume set, kept so a music player created later starts at it.
    /// </summary>
    static float volume = 0.7f;

    public AudioSource audioSource;

    void Awake()
    {
        inst = this;
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }
        ApplyVolume();
    }

    void OnDestroy()
    {
        if (inst == this)
        {
            inst = null;
        }
    }

    public static void ChangeVolume(float newVolume)
    {
        volume = Mathf.Clamp01(newVolume);
        if (inst != null)
        {
            inst.ApplyVolume();
        }
    }

    void ApplyVolume()
    {
        if (audioSource != null)
        {
            audioSource.volume = volume;
        }
    }
}
