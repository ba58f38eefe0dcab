using UnityEngine;

/// <summary>
/// The skills, loaded once from Resources/Skills and indexed by id. Names and descriptions come
/// from language section 7: line id*2 is the name and id*2+1 the description; the tooltip labels
/// follow from line 200 (points, requires, skill tree, and, or, exclusive).
/// </summary>
public static class SkillDB
{
    /// <summary>
    /// Size of the skill table and of PlayerCharacter.SK.
    /// </summary>
    public const int MaxSkills = 64;
    public const int LangSection = 7;
    private const int TextLine = 200;

    private static Skill[] skills;

    /// <summary>
    /// Indexed by skill id; ids without an asset hold an empty skill (no points, no effect).
    /// </summary>
    public static Skill[] Skills
    {
        get
        {
            Validate();
            return skills;
        }
    }

    private static void Validate()
    {
        if (skills != null)
        {
            return;
        }
        Skill[] loaded = Resources.LoadAll<Skill>("Skills");
        skills = new Skill[MaxSkills];
        for (int i = 0; i < loaded.Length; i++)
        {
            if (loaded[i].id >= 0 && loaded[i].id < MaxSkills)
            {
                skills[loaded[i].id] = loaded[i];
            }
            else
            {
                Debug.LogError("Skill id out of range: " + loaded[i].id);
            }
        }
        for (int i = 0; i < MaxSkills; i++)
        {
            if (skills[i] == null)
            {
                skills[i] = ScriptableObject.CreateInstance<Skill>();
                skills[i].id = i;
                skills[i].maxPoints = 0;
            }
        }
        ApplyLanguage();
    }

    /// <summary>
    /// Tooltip label n of the skill section.
    /// </summary>
    public static string Text(int n)
    {
        return Lang.Get(LangSection, TextLine + n);
    }

    public static Skill GetSkill(int id)
    {
        Validate();
        return skills[id];
    }

    public static void ApplyLanguage()
    {
        if (skills == null)
        {
            Validate();
            return;
        }
        for (int i = 0; i < skills.Length; i++)
        {
            skills[i].skillName = Lang.Get(LangSection, skills[i].id * 2);
            skills[i].description = Lang.Get(LangSection, skills[i].id * 2 + 1);
        }
    }
}
