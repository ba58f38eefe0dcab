using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Row of the options' equipment key list: the equipment's icon and name and the default key it
/// gets when installed. The row's button (Rebind) asks EquipInputControl for a new key.
/// </summary>
public class EquipmentKeySlot : MonoBehaviour
{
    public Equipment equipment;

    Text nameText;
    Text keyText;
    Image icon;

    void Validate()
    {
        if (nameText != null) return;

        Transform t = transform.Find("Name");
        if (t != null) nameText = t.GetComponent<Text>();
        t = transform.Find("KeyButton");
        if (t != null) keyText = t.GetComponentInChildren<Text>(true);
        t = transform.Find("Icon");
        if (t != null) icon = t.GetComponent<Image>();
    }

    public void Setup(Equipment newEquipment)
    {
        Validate();
        equipment = newEquipment;
        if (nameText != null) nameText.text = equipment.GetNameModified(1, 0, false);
        if (icon != null) icon.sprite = equipment.sprite;
        ShowKey();
    }

    public void ShowKey()
    {
        Validate();
        if (keyText == null || equipment == null) return;
        keyText.text = PChar.ModifyKey(GameOptions.defaultKeys.GetKey(equipment.id));
    }

    /// <summary>
    /// Button: waits for the next key press and binds it to this equipment.
    /// </summary>
    public void Rebind()
    {
        if (equipment == null || EquipInputControl.inst == null) return;
        EquipInputControl.inst.equipmentID = equipment.id;
        EquipInputControl.inst.ShowInputPanel(equipment.GetNameModified(1, 0, false), EquipInputControl.MODE_EQUIPMENT_DEFAULT);
    }
}
