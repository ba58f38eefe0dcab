/*
 * Stores a weapon index plus copied lists of component and modifier ids with quantities, and
 * converts them to and from a text form. Export writes "<SV_WeaponPreset:", the name, ":", each
 * component acronym with a two-digit quantity, ":", the same for modifiers, and then ">". Import
 * reads parts 2 and 3 with GetStringPart, parsing components five characters at a time and
 * modifiers four at a time. Quantities are clamped to what each item allows, and one warning
 * covers any errors.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Rewired;
using System.Linq;

//Preset of weapon components and modifiers
[Serializable]
public class WeaponPreset {    
    public int weaponIndex;
    public List<SelectedItems> components;
    public List<SelectedItems> modifiers;

    public TWeapon Weapon
    {
        // Returns null when the index is outside the weapon list, including the -1 set by import.
        get => (weaponIndex >= 0 && weaponIndex < GameData.data.weaponList.Count) ? GameData.data.weaponList[weaponIndex] : null;
    }

    public WeaponPreset(int weaponIndex, List<SelectedItems> baseComps, List<SelectedItems> baseMods)
    {
        // With a null list it returns early, leaving weaponIndex at 0 and both lists null.
        if (baseComps == null || baseMods == null)
        {
            Debug.Log("ERROR: baseComps or baseMods NULL");
            return;
        }

        this.weaponIndex = weaponIndex;
        components = new List<SelectedItems>();
        SelectedItems selItem;
        for (int i = 0; i < baseComps.Count; i++)
        {
            // Copies the id and quantity into new items so the preset shares no items with the
            // caller's lists.
            selItem = new SelectedItems() { id = baseComps[i].id, qnt = baseComps[i].qnt };
            components.Add(selItem);
        }

        modifiers = new List<SelectedItems>();
        for (int i = 0; i < baseMods.Count; i++)
        {
            selItem = new SelectedItems() { id = baseMods[i].id, qnt = baseMods[i].qnt };
            modifiers.Add(selItem);
        }
    }

    public WeaponPreset(string importString)
    {
        weaponIndex = -1;
        components = new List<SelectedItems>();
        modifiers = new List<SelectedItems>();
        bool isError = false;

        WeaponComponent comp;
        WeaponModifier mod;
        int id, qnt;

        // For "<SV_WeaponPreset:Name:ABC03DEF01:GH02>", part 2 is "ABC03DEF01", read as ABC with
        // quantity 3 and DEF with quantity 1.
        string importWeaponStr = GetStringPart(importString, 2);
        for (int i = 0; i < importWeaponStr.Length; i += 5)
        {
            // A leftover shorter than five characters marks an error and stops parsing.
            if (i + 4 >= importWeaponStr.Length)
            {
                isError = true;
                break;
            }

            comp = Crafting.GetWeaponComponentByAcronym(importWeaponStr[i].ToString() + importWeaponStr[i + 1].ToString() + importWeaponStr[i + 2].ToString());
            if (comp != null) { id = comp.id; }
            else { isError = true; continue; }
            if (!int.TryParse(importWeaponStr[i + 3].ToString() + importWeaponStr[i + 4].ToString(), out qnt)) { isError = true; break; }
            // A main component can have 1 to 99. A booster is capped at its isBooster value, so
            // "05" on a booster with isBooster 2 becomes 2.
            qnt = Mathf.Clamp(qnt, 1, comp.IsMainComponent ? 99 : comp.isBooster);
            SelectedItems selItem = new SelectedItems() { id = id, qnt = qnt };
            components.Add(selItem);
        }

        importWeaponStr = GetStringPart(importString, 3);
        for (int i = 0; i < importWeaponStr.Length; i += 4)
        {
            if (i + 3 >= importWeaponStr.Length)
            {
                isError = true;
                break;
            }

            mod = Crafting.GetWeaponModifierByAcronym(importWeaponStr[i].ToString() + importWeaponStr[i + 1].ToString());
            if (mod != null) { id = mod.id; }
            else { isError = true; continue; }
            if (!int.TryParse(importWeaponStr[i + 2].ToString() + importWeaponStr[i + 3].ToString(), out qnt)) { isError = true; break; }
            qnt = Mathf.Clamp(qnt, 1, mod.allowedInstances);
            SelectedItems selItem = new SelectedItems() { id = id, qnt = qnt };
            modifiers.Add(selItem);
        }

        // Entries that parsed are kept even when a warning is shown.
        if (isError)
        {
            InfoPanelControl.inst.ShowWarning(Lang.Get(0, 447), 1);
        }
    }

    /// <summary>
    /// Part 0 is the text after the leading '&lt;', and each later part starts after the next
    /// colon; reading stops at ':' or '&gt;'. In the example above, part 1 is "Name" and part 3 is
    /// "GH02". If the string runs out before the part is found, the result is "ERROR".
    /// </summary>
    public static string GetStringPart(string str, int index)
    {
        string newStr = string.Empty;
        int charIndex = 0;
        int currIndex = 0;

        while (currIndex < index)
        {
            while (charIndex < str.Length && str[charIndex] != ':')
            {
                charIndex++;
            }
            currIndex++;
            if (currIndex < index)
            {
                charIndex++;
            }
        }
        if (charIndex >= str.Length || (str[charIndex] != ':' && str[charIndex] != '<'))
        {
            return "ERROR";
        }

        charIndex++;
        while (charIndex < str.Length && (str[charIndex] != ':' && str[charIndex] != '>'))
        {
            newStr += str[charIndex].ToString();
            charIndex++;
        }

        return newStr;
    }

    public string ExportToText(string weaponName)
    {
        // Colons are removed from the name because they would split it into extra parts on import.
        weaponName = weaponName.Replace(":", "");

        string exportStr = "<SV_WeaponPreset:" + weaponName + ":";

        WeaponComponent comp;
        WeaponModifier mod;

        for (int i = 0; i < components.Count; i++)
        {
            comp = Crafting.GetWeaponComponent(components[i].id);
            exportStr += comp.exportAcronym;
            // Import reads exactly two digits, so quantities must stay between 0 and 99.
            exportStr += components[i].qnt.ToString("00");
        }

        exportStr += ":";

        for (int i = 0; i < modifiers.Count; i++)
        {
            mod = Crafting.GetWeaponModifier(modifiers[i].id);
            exportStr += mod.exportAcronym;
            exportStr += modifiers[i].qnt.ToString("00");
        }

        return exportStr += ">";
    }
}
