using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Running damage total from one dealer above an HP bar (HPBarControl keeps and destroys it):
/// each AddValor adds to the sum shown.
/// </summary>
public class PersistFloatingText : MonoBehaviour
{
    Text text;
    float total;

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

    public void SetY(float y)
    {
        Vector3 pos = transform.localPosition;
        pos.y = y;
        transform.localPosition = pos;
    }

    public void AddValor(float value, Color color, int textSize)
    {
        Validate();
        total += value;
        text.color = color;
        if (textSize > 0)
        {
            text.fontSize = textSize;
        }
        text.text = total.ToString("0");
    }
}
