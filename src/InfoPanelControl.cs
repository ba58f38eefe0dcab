/*
 * Keeps a list of warning lines, each with its own countdown, and writes them into one Text joined
 * by line breaks. ShowWarning adds or refreshes a line and drops the oldest once more than
 * maxLines are held. Update counts down in unscaled time and removes expired lines. Refresh
 * rebuilds the text and hides it when empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Warning lines shown in the middle of the screen (no ammo, errors, warp ready...). Each line
/// stays for displayTime * 1.5 seconds; an identical line already shown is refreshed instead of
/// repeated.
/// </summary>
public class InfoPanelControl : MonoBehaviour
{
    public static InfoPanelControl inst;

    public Text warningText;
    public int maxLines = 4;

    class Warning
    {
        public string text;
        public float timeLeft;
    }

    readonly List<Warning> warnings = new List<Warning>();

    void Awake()
    {
        inst = this;
        if (warningText == null)
        {
            Transform t = transform.Find("Text");
            warningText = t != null ? t.GetComponent<Text>() : GetComponentInChildren<Text>(true);
        }
        Refresh();
    }

    void OnDestroy()
    {
        if (inst == this) inst = null;
    }

    public void ShowWarning(string text, int displayTime = 1, bool playSound = true)
    {
        // A displayTime under 1 counts as 1, so the shortest stay is 1.5 s; a displayTime of 3
        // gives 4.5 s.
        float time = Mathf.Max(1, displayTime) * 1.5f;

        Warning w = warnings.Find(x => x.text == text);
        if (w != null)
        {
            // A repeated line keeps the longer of its remaining and new time, and keeps its place
            // in the list.
            w.timeLeft = Mathf.Max(w.timeLeft, time);
        }
        else
        {
            warnings.Add(new Warning { text = text, timeLeft = time });
            if (warnings.Count > maxLines)
            {
                // Index 0 is the oldest line added, since new ones go to the end.
                warnings.RemoveAt(0);
            }
        }

        if (playSound)
        {
            SoundSys.PlaySound(SoundID.Error, true);
        }
        Refresh();
    }

    void Update()
    {
        if (warnings.Count == 0) return;

        bool changed = false;
        for (int i = warnings.Count - 1; i >= 0; i--)
        {
            // Unscaled, so warnings also clear while the game is paused.
            warnings[i].timeLeft -= Time.unscaledDeltaTime;
            if (warnings[i].timeLeft <= 0)
            {
                warnings.RemoveAt(i);
                changed = true;
            }
        }
        if (changed) Refresh();
    }

    void Refresh()
    {
        if (warningText == null) return;

        string s = string.Empty;
        for (int i = 0; i < warnings.Count; i++)
        {
            if (i > 0) s += "\n";
            s += warnings[i].text;
        }
        warningText.text = s;
        warningText.enabled = warnings.Count > 0;
    }
}
