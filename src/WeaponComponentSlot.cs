using UnityEngine;

/// <summary>
/// One weapon component row in the workshop. Mode 1 is the list of available components, mode 2
/// the components chosen for the design; componentIndex is the row's place in its panel.
/// </summary>
public class WeaponComponentSlot : MonoBehaviour {

    public int mode;
    public int componentIndex;
    public int id;

    private WeaponCrafting weaponCrafting;

    private WeaponCrafting Crafting {
        get {
            if (weaponCrafting == null) weaponCrafting = GetComponentInParent<WeaponCrafting>();
            return weaponCrafting;
        }
    }

    public void SlotClick() {
        if (mode == 1) {
            Crafting.SelectComponent(componentIndex, id);
        } else if (mode == 2) {
            Crafting.SelectComponent2(id, componentIndex);
        }
    }

    public void SlotMouseEnter() {
        Crafting.ActivateTooltip(1, id);
    }

    public void SlotMouseExit() {
        Crafting.DeactivateTooltip();
    }
}
