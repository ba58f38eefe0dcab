/*
 * Keeps the panel reachable through instance and fills it from PChar.Char.mercenaries. Refresh
 * reuses the existing children of listParent as rows, instantiating rowPrefab only when living
 * mercenaries outnumber rows. It hides leftover rows, and hides the whole panel when no row is
 * used. Each row gets its FleetRow set up and a label with name, level and hull percent, grayed
 * for docked mercenaries.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The fleet panel of the game screen: one row per mercenary of the player with name, level and
/// hull, following the UI options (background transparency, scale).
/// </summary>
public class FleetControl : MonoBehaviour {

    public static FleetControl instance;

    [Tooltip("Parent of the rows")] public Transform listParent;
    [Tooltip("Row prefab with a Text child")] public GameObject rowPrefab;
    public Image background;

    void Awake() {
        instance = this;
    }

    void OnDestroy() {
        if (instance == this) {
            instance = null;
        }
    }

    void Start() {
        Refresh();
    }

    /// <summary>
    /// Rebuilds the rows from the player's mercenaries; fallen ones are left out.
    /// </summary>
    public void Refresh() {
        if (listParent == null || PChar.Char == null || PChar.Char.mercenaries == null) return;
        int row = 0;
        for (int i = 0; i < PChar.Char.mercenaries.Count; i++) {
            AIMercenaryCharacter merc = PChar.Char.mercenaries[i];
            if (!merc.alive) continue;
            // Rows are matched by index. A child is added only when row reaches childCount, and
            // without a prefab the list stops there.
            if (row >= listParent.childCount) {
                if (rowPrefab == null) break;
                Instantiate(rowPrefab, listParent);
            }
            Transform r = listParent.GetChild(row);
            r.gameObject.SetActive(true);
            r.GetComponent<FleetRow>().Setup(merc);
            string text = merc.Name() + " [" + merc.level + "]";
            if (merc.shipData != null && merc.shipData.HPbase > 0) {
                // The percent is skipped when HPbase is not positive, so there is no division by
                // zero.
                text += "  " + (merc.shipData.HPstatus / merc.shipData.HPbase * 100f).ToString("0") + "%";
            }
            if (merc.hangarDocked) {
                text = ColorSys.gray + text + "</color>";
            }
            Text label = r.GetComponentInChildren<Text>(true);
            if (label != null) label.text = text;
            row++;
        }
        for (int i = row; i < listParent.childCount; i++) {
            listParent.GetChild(i).gameObject.SetActive(false);
        }
        // With no living mercenary the panel hides itself. A later Refresh call turns it back on
        // once a row is filled.
        gameObject.SetActive(row > 0);
    }

    public void SetBGTransparency(float transparency) {
        if (background != null) {
            Color c = background.color;
            // The value is used directly as background alpha, so a higher value is more opaque,
            // the reverse of PlayerUIControl.SetUIAlpha.
            c.a = Mathf.Clamp01(transparency);
            background.color = c;
        }
    }

    public void SetUIScale(float scale) {
        scale = Mathf.Clamp(scale, 0.5f, 1.2f);
        transform.localScale = new Vector3(scale, scale, 1);
    }
}
