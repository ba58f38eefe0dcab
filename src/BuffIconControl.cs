using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One buff or cooldown icon: sprite, a short text (stack count or seconds left), a tooltip text
/// and an optional countdown that fills down the "Fill" image.
/// </summary>
public class BuffIconControl : MonoBehaviour
{
    public int type;
    public string tooltip;
    public bool animated = true;

    Image image;
    Image fill;
    Text text;
    float countdown;
    float countdownTotal;
    bool removeWhenDone;
    bool ending;
    float pulse;

    void Validate()
    {
        if (image != null) return;

        Transform t = transform.Find("Image");
        image = t != null ? t.GetComponent<Image>() : GetComponent<Image>();
        t = transform.Find("Fill");
        if (t != null) fill = t.GetComponent<Image>();
        t = transform.Find("Text");
        text = t != null ? t.GetComponent<Text>() : GetComponentInChildren<Text>(true);
    }

    public void Setup(Sprite sprite, int newType, string newTooltip, string newText, float newCountdown, bool newRemoveWhenDone)
    {
        Validate();
        type = newType;
        removeWhenDone = newRemoveWhenDone;
        if (image != null)
        {
            image.sprite = sprite;
        }
        UpdateInfo(newTooltip, newText, newCountdown);
        Show();
    }

    public void UpdateInfo(string newTooltip, string newText, float newCountdown)
    {
        Validate();
        tooltip = newTooltip;
        if (text != null)
        {
            text.text = newText;
        }
        countdown = newCountdown;
        countdownTotal = newCountdown;
        UpdateFill();
    }

    /// <summary>
    /// An animated icon pulses while its buff runs; a still one shows at full colour.
    /// </summary>
    public void SetAnimated(bool mode)
    {
        Validate();
        animated = mode;
        if (!animated)
        {
            SetAlpha(1f);
        }
    }

    public void Show()
    {
        Validate();
        ending = false;
        gameObject.SetActive(true);
        SetAlpha(1f);
    }

    /// <summary>
    /// Greys the icon out: the effect has stopped but the icon stays until removed or shown again.
    /// </summary>
    public void End()
    {
        Validate();
        ending = true;
        countdown = 0;
        UpdateFill();
        SetAlpha(0.35f);
    }

    void Update()
    {
        if (countdown > 0f)
        {
            countdown -= Time.deltaTime;
            if (type == 1 && text != null)
            {
                text.text = Mathf.Max(0f, countdown).ToString("0");
            }
            UpdateFill();
            if (countdown <= 0f && removeWhenDone && type == 1)
            {
                Destroy(gameObject);
                return;
            }
        }

        if (animated && !ending && type == 0)
        {
            pulse += Time.deltaTime * 3f;
            SetAlpha(0.7f + 0.3f * Mathf.Abs(Mathf.Sin(pulse)));
        }
    }

    void UpdateFill()
    {
        if (fill != null)
        {
            fill.fillAmount = countdownTotal > 0f ? Mathf.Clamp01(countdown / countdownTotal) : 0f;
        }
    }

    void SetAlpha(float alpha)
    {
        if (image != null)
        {
            Color c = image.color;
            c.a = alpha;
            image.color = c;
        }
    }
}
