using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One skill of the character's skill tree, an asset under Resources/Skills. The player's points
/// are in PlayerCharacter.SK[id]; mod is the effect of one point (PChar.SKMod).
/// </summary>
[CreateAssetMenu(menuName = "Skill")]
public class Skill : ScriptableObject
{
    /// <summary>
    /// Skill ids the code refers to by name.
    /// </summary>
    public enum SkillID
    {
        ElectronicsEngineering = 0,
        Scavenger = 1,
        PilotAcceleration = 2,
        PilotMassReduction = 3,
        PilotEnergyMan = 4,
        DroneDesign = 5,
        Navigation = 6,
        Organization = 7,
        Astronavigation = 8,
        OreRefining = 9,
        SpecializeOutlaw = 10,
        Explorer = 11,
        Mining = 12,
        Leadership = 26,
        Cartography = 37,
        Prodigy = 40,
        NavCom = 43,
        OutstandingPilot = 46
    }

    public const int ElectronicsEngineering = (int)SkillID.ElectronicsEngineering;
    public const int PilotAcceleration = (int)SkillID.PilotAcceleration;
    public const int PilotMassReduction = (int)SkillID.PilotMassReduction;
    public const int PilotEnergyMan = (int)SkillID.PilotEnergyMan;
    public const int DroneDesign = (int)SkillID.DroneDesign;
    public const int Navigation = (int)SkillID.Navigation;
    public const int Organization = (int)SkillID.Organization;
    public const int Astronavigation = (int)SkillID.Astronavigation;
    public const int SpecializeOutlaw = (int)SkillID.SpecializeOutlaw;
    public const int Explorer = (int)SkillID.Explorer;
    public const int Leadership = (int)SkillID.Leadership;

    public int id;
    public Sprite sprite;
    public int maxPoints = 1;
    /// <summary>
    /// Effect of one point, e.g. 0.05 for +5% per point.
    /// </summary>
    public float mod;
    /// <summary>
    /// Tree (column) of the skill; points spent in a tree raise the matching passive bonus.
    /// </summary>
    public int tree;
    /// <summary>
    /// Skills of the same group exclude each other once one is taken; -1 for none.
    /// </summary>
    public int exclusiveGroup = -1;
    public List<SkillPreReq> preReq = new List<SkillPreReq>();
    public PreReqMode preReqMode;

    [HideInInspector] public string skillName;
    [HideInInspector] public string description;

    /// <summary>
    /// Tooltip text: name, points, description with the effect now and at the next point
    /// (&lt;par1&gt; and &lt;par2&gt;), then the prerequisites coloured by whether they are met.
    /// </summary>
    public string GetString(int level)
    {
        string text = "<size=16><b>" + skillName + "</b></size>\n";
        text += ColorSys.gray + SkillDB.Text(0) + ": </color><b>" + level + " / " + maxPoints + "</b>\n\n";
        string now = (mod * level * 100f).ToString("0.#") + "%";
        string next = (mod * Mathf.Min(level + 1, maxPoints) * 100f).ToString("0.#") + "%";
        text += description.Replace("<par1>", now).Replace("<par2>", next);

        if (preReq != null && preReq.Count > 0)
        {
            text += "\n\n" + ColorSys.gray + SkillDB.Text(1) + ":</color>";
            for (int i = 0; i < preReq.Count; i++)
            {
                SkillPreReq req = preReq[i];
                string color = PChar.VerifyPreReq(id, i) ? ColorSys.infoPos : ColorSys.infoNeg;
                string reqName;
                if (req.type == PreReqType.Skill)
                {
                    reqName = SkillDB.GetSkill(req.skillID).skillName;
                }
                else
                {
                    reqName = SkillDB.Text(2).Replace("<par1>", (req.skillID + 1).ToString());
                }
                if (i > 0)
                {
                    text += " " + (preReqMode == PreReqMode.AND ? SkillDB.Text(3) : SkillDB.Text(4));
                }
                text += "\n" + color + reqName + " (" + req.qnt + ")</color>";
            }
        }
        if (exclusiveGroup >= 0)
        {
            text += "\n\n" + ColorSys.infoText2 + SkillDB.Text(5) + "</color>";
        }
        return text;
    }
}
