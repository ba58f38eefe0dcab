using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Number or word rising above a ship's HP bar, taken from the game manager's floating text
/// pool; it drifts up, fades and returns to the pool.
/// </summary>
public class FloatingText : MonoBehaviour
{
    public float riseSpeed = 30f;
    public float defaultDisplayTime = 0.8f;
    public float fadeTime = 0.4f;

    [System.NonSerialized]
    public FloatingTextPool pool;

    Text text;
    Color color;
    float timeLeft;
    bool running;

    void Validate()
    {
        if (text == null)
        {
            text = GetComponent<Text>();
            if (text == null)
            {
                text = GetComponentInChildren<Text>(true);
            }
        }
    }

    /// <summary>
    /// A displayTime of 0 or less uses the default time.
    /// </summary>
    public void Setup(string info, Color newColor, float displayTime)
    {
        Validate();
        color = newColor;
        text.text = info;
        text.color = color;
        timeLeft = (displayTime > 0f ? displayTime : defaultDisplayTime) + fadeTime;
        transform.localScale = Vector3.one;
        running = true;
        gameObject.SetActive(true);
    }

    void Update()
    {
        if (!running) return;

        timeLeft -= Time.deltaTime;
        transform.localPosition += new Vector3(0, riseSpeed * Time.deltaTime, 0);

        if (timeLeft < fadeTime && fadeTime > 0f)
        {
            Color c = color;
            c.a = color.a * Mathf.Clamp01(timeLeft / fadeTime);
            text.color = c;
        }

        if (timeLeft <= 0f)
        {
            Recycle();
        }
    }

    void Recycle()
    {
        running = false;
        gameObject.SetActive(false);
        if (pool != null)
        {
            pool.AddPooledObject(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
