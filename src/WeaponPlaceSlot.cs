using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Marker of one weapon slot over the ship image in the ship tooltip: turrets show bright, fixed
/// mounts (no WeaponTurret) dim.
/// </summary>
public class WeaponPlaceSlot : MonoBehaviour {

    public void Setup(WeaponTurret wT) {
        Image image = transform.Find("Button").GetComponent<Image>();
        image.color = wT != null ? ColorSys.colWhite : ColorSys.colSilver;
    }
}
