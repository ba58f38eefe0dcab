using UnityEngine;

/// <summary>
/// One weapon modifier row in the workshop. In mode 1 (available modifiers) modifierIndex is the
/// modifier's index in the catalogue; in mode 2 (chosen modifiers) it is the row's place and id
/// the modifier.
/// </summary>
public class WeaponModifierSlot : MonoBehaviour {

    public int mode;
    public int modifierIndex;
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
            Crafting.SelectModifier(modifierIndex);
        } else if (mode == 2) {
            Crafting.SelectModifier2(id, modifierIndex);
        }
    }

    public void SlotMouseEnter() {
        Crafting.ActivateTooltip(2, mode == 1 ? modifierIndex : id);
    }

    public void SlotMouseExit() {
        Crafting.DeactivateTooltip();
    }
}
