// Stand-in for the Unity engine's audio (AudioSource, AudioClip, AudioListener): values and play state, no sound.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;
        public int samples, channels = 2, frequency = 44100;
    }

    public class AudioSource : Behaviour
    {
        float vol = 1f;
        public AudioClip clip;
        public float pitch = 1f;
        public bool loop, mute, playOnAwake = true;
        public float spatialBlend;
        bool playing, paused;
        float playStart;

        public float volume { get { return vol; } set { vol = Mathf.Clamp01(value); } }

        /// <summary>True from Play until Stop, or until the clip's length has passed for a clip that does not loop.</summary>
        public bool isPlaying
        {
            get
            {
                if (!playing || paused || clip == null) return false;
                if (loop || clip.length <= 0f) return true;
                return Time.unscaledTime - playStart < clip.length / Mathf.Max(Mathf.Abs(pitch), 1e-4f);
            }
        }

        public void Play() { playing = clip != null; paused = false; playStart = Time.unscaledTime; }
        public void Stop() { playing = false; paused = false; }
        public void Pause() { paused = true; }
        public void UnPause() { paused = false; }
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale) { lastOneShot = clip; }

        /// <summary>The last clip given to PlayOneShot (the stand-in keeps it for checks).</summary>
        public AudioClip lastOneShot;
    }

    public class AudioListener : Behaviour
    {
        static float masterVolume = 1f;
        public static float volume { get { return masterVolume; } set { masterVolume = value; } }
        public static bool pause;
    }
}
