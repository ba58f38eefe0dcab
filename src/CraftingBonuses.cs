/*
 * Holds the damage, crit and fire-rate bonuses that apply to crafted items, sets workshop values
 * in the constructor, and renders them as a tooltip.
 */
using System;
using UnityEngine;

[Serializable]
public class CraftingBonuses
{
    public int critBonus;
    public float rateOfFireMod;
    public float damageMod = 1;

    /// <summary>
    /// Without a workshop, damageMod stays 1 and critBonus and rateOfFireMod stay 0, so GetStr
    /// prints only the title.
    /// </summary>
    public CraftingBonuses (bool isWorkshop) {
        if (isWorkshop) {
            damageMod = 1.2f;
            critBonus = 5;
            rateOfFireMod = 1.1f; // slower
        }
    }

    public string GetStr () {
        string str="<b>"+Lang.Get(5,367)+"</b>\n";

        if (damageMod!=1)
        {
            str+=ColorSys.gray+"\n"+Lang.Get(5,138)+": </color><b><size=14>"+(((damageMod>1)?"+":""))+ColorSys.damageText+((damageMod-1)*100).ToString("0.#")+"%</color></size></b>";
            
        }
        if (critBonus!=0)
        {
            str+=ColorSys.gray+"\n"+Lang.Get(5,140)+": </color><b>"+((critBonus>0)?"+":"")+critBonus+"%</b>";
        }
        // A zero value skips the line, so the reciprocal is never taken of zero. The workshop
        // value 1.1 shows as 0.91.
        if (rateOfFireMod!=0)
        {
            str+=ColorSys.gray+"\n"+Lang.Get(5,142)+": </color><b>"+(1/rateOfFireMod).ToString("0.##")+" "+Lang.Get(5,147)+"</b>";
        }
        return str;
    }
}
