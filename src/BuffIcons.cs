using UnityEngine;

/// <summary>
/// Row of buff and cooldown icons on the player UI. Type 0 icons (active buffs) go to buffPanel,
/// type 1 icons (cooldowns) to cooldownPanel. Without a row in the scene no icon is made and
/// AddBuff gives null.
/// </summary>
public class BuffIcons : MonoBehaviour
{
    public static BuffIcons inst;

    public GameObject buffIconPrefab;
    public Transform buffPanel;
    public Transform cooldownPanel;

    void Awake()
    {
        inst = this;
        if (buffPanel == null) buffPanel = transform.Find("BuffPanel");
        if (buffPanel == null) buffPanel = transform;
        if (cooldownPanel == null) cooldownPanel = transform.Find("CooldownPanel");
        if (cooldownPanel == null) cooldownPanel = buffPanel;
        if (buffIconPrefab == null) buffIconPrefab = ObjManager.GetObj("UI/BuffIcon");
    }

    void OnDestroy()
    {
        if (inst == this) inst = null;
    }

    /// <summary>
    /// countdown is in seconds (0 for none); with removeWhenDone the icon goes away when its
    /// countdown runs out.
    /// </summary>
    public static BuffIconControl AddBuff(Sprite sprite, int type, string tooltip, string text, float countdown, bool removeWhenDone)
    {
        if (inst == null || inst.buffIconPrefab == null)
        {
            return null;
        }

        Transform parent = type == 1 ? inst.cooldownPanel : inst.buffPanel;
        GameObject go = Instantiate(inst.buffIconPrefab, parent);
        go.SetActive(true);
        BuffIconControl icon = go.GetComponent<BuffIconControl>();
        if (icon == null)
        {
            icon = go.AddComponent<BuffIconControl>();
        }
        icon.Setup(sprite, type, tooltip, text, countdown, removeWhenDone);
        return icon;
    }

    public static void RemoveBuff(BuffIconControl icon, bool immediate)
    {
        if (icon == null)
        {
            return;
        }
        if (immediate)
        {
            icon.gameObject.SetActive(false);
            Destroy(icon.gameObject);
        }
        else
        {
            icon.End();
        }
    }
}
