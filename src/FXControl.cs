using UnityEngine;

/// <summary>
/// A pooled effect (hits, explosions): shows itself, plays its sound and particles, and goes back
/// to its pool after lifeTime seconds.
/// </summary>
public class FXControl : MonoBehaviour
{
    public float lifeTime = 2f;

    FXPool pool;
    float timeLeft;
    bool running;
    AudioSource audioS;
    ParticleSystem[] particles;

    public void Setup(FXPool fxPool, bool soundEnabled)
    {
        pool = fxPool;
        timeLeft = lifeTime;
        running = true;
        if (audioS == null)
        {
            audioS = GetComponent<AudioSource>();
        }
        if (particles == null)
        {
            particles = GetComponentsInChildren<ParticleSystem>(true);
        }

        gameObject.SetActive(true);

        for (int i = 0; i < particles.Length; i++)
        {
            particles[i].Clear();
            particles[i].Play();
        }

        if (audioS != null)
        {
            if (soundEnabled)
            {
                audioS.volume = SoundSys.SFXvolume;
                audioS.Play();
            }
            else
            {
                audioS.Stop();
            }
        }
    }

    void Update()
    {
        if (!running) return;
        timeLeft -= Time.deltaTime;
        if (timeLeft <= 0f)
        {
            Recycle();
        }
    }

    /// <summary>
    /// Back to the pool, or destroyed when it came from none.
    /// </summary>
    public void Recycle()
    {
        running = false;
        if (pool != null)
        {
            gameObject.SetActive(false);
            transform.localScale = Vector3.one;
            pool.AddPooledObject(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
