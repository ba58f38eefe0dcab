using System.Globalization;
using UnityEngine;

/// <summary>
/// The game's colours: rich-text colour tags (strings, closed by "</color>") for tooltips and
/// messages, and Color values for UI elements and effects.
/// </summary>
public static class ColorSys
{
    // Rich-text tags
    public const string white = "<color=#FFFFFF>";
    public const string silver = "<color=#C8CDD2>";
    public const string gray = "<color=#9A9A9A>";
    public const string mediumGray = "<color=#7A7A7A>";
    public const string darkGray = "<color=#555555>";
    public const string cyan = "<color=#35D6E6>";
    public const string damageText = "<color=#FF8A3D>";
    public const string money2 = "<color=#F2D25C>";
    public const string tooltipBar = "<color=#3A4A58>";

    public const string infoPos = "<color=#5BE35B>";
    public const string infoNeg = "<color=#FF4E4E>";
    public const string infoNeg2 = "<color=#E39A4E>";
    public const string infoText = "<color=#B4C8DC>";
    public const string infoText2 = "<color=#E6C84A>";
    public const string infoText3 = "<color=#5AB4FF>";

    public const string tutorial1 = "<color=#FFD24A>";
    public const string tutorial2 = "<color=#4AD2FF>";

    // Item rarity, from common (0) to legendary (5)
    public const string rarity0 = "<color=#8C8C8C>";
    public const string rarity1 = "<color=#FFFFFF>";
    public const string rarity2 = "<color=#4CE04C>";
    public const string rarity3 = "<color=#3C8CFF>";
    public const string rarity4 = "<color=#B45AFF>";
    public const string rarity5 = "<color=#FF9A1E>";

    // Colours
    public static readonly Color colWhite = new Color(1f, 1f, 1f);
    public static readonly Color colSilver = new Color(0.784f, 0.804f, 0.824f);
    public static readonly Color colDarkGray = new Color(0.333f, 0.333f, 0.333f);

    /// <summary>
    /// Shield hit colour per shield type: 0 impulse shield (blue), 1 Venghi shield (purple).
    /// </summary>
    public static readonly Color[] colShieldFX = new Color[] {
        new Color(0.3f, 0.6f, 1f, 0.6f),
        new Color(0.75f, 0.3f, 1f, 0.6f)
    };

    // Default relation colours (neutral defaults to Color.yellow in GameOptions)
    public static readonly Color baseFriendlyColor = new Color(0.2f, 0.85f, 0.2f);
    public static readonly Color baseHostileColor = new Color(1f, 0.2f, 0.2f);
    public static readonly Color baseAlliedColor = new Color(0.25f, 0.6f, 1f);
}

/// <summary>
/// Colour to text and back, as stored in PlayerPrefs: "r;g;b" with invariant decimals.
/// </summary>
public static class ColorSysExtensions
{
    public static string ToStringRGB(this Color color)
    {
        return color.r.ToString("0.###", CultureInfo.InvariantCulture) + ";" +
            color.g.ToString("0.###", CultureInfo.InvariantCulture) + ";" +
            color.b.ToString("0.###", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Text that does not hold three numbers gives white.
    /// </summary>
    public static Color ToColor(this string str)
    {
        if (string.IsNullOrEmpty(str)) return Color.white;

        string[] parts = str.Split(';');
        if (parts.Length < 3) return Color.white;

        float[] values = new float[3];
        for (int i = 0; i < 3; i++)
        {
            if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
            {
                return Color.white;
            }
            values[i] = Mathf.Clamp01(values[i]);
        }
        return new Color(values[0], values[1], values[2], 1f);
    }
}
