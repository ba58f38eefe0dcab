/*
 * Loads localized tutorial titles and bodies from a text file into two parallel arrays indexed by
 * entry order. It turns the file's <1> and <2> markup into rich text with colours and input keys,
 * and passes entries to the TutorialControl panel. Every public getter and Show call Validate
 * first. Validate loads the file lazily, finds the panel under the MainCanvas tag, and makes sure
 * the player's seen-flags array has room for every index. ChangeLanguage reloads both arrays from
 * the current language's file.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

// Tutorial static class
public static class Tutorial
{
    public const int tutorialSize = 100;
    static string[] text;
    static string[] tittle;
    static TutorialControl tc;

    // Validates the tutorial data
    public static void Validate()
    {
        if (text == null)
        {
            text = new string[tutorialSize];
            tittle = new string[tutorialSize];
            LoadTutorialFile(Lang.current);
        }

        if (tc == null)
        {
            tc = GameObject.FindGameObjectWithTag("MainCanvas").transform.Find("Tutorial").GetComponent<TutorialControl>();
        }

        // A short or missing array is grown to full size, keeping any seen flags in it.
        if (PChar.Char.tutorialSeen == null || PChar.Char.tutorialSeen.Length < tutorialSize)
        {
            System.Array.Resize(ref PChar.Char.tutorialSeen, tutorialSize);
        }
    }

    // Reads the localisation file and parses it
    static void LoadTutorialFile(int languageCode)
    {
        string lang = Lang.GetLanguageName(languageCode);

        // The file is split into pieces at each '|' character, and each piece becomes at most one
        // entry.
        StreamReader reader = new StreamReader("Language/" + lang + "_tutorial.txt");
        string file = reader.ReadToEnd();
        reader.Close();
        string[] lines = file.Split('|');

        // Strips two leading characters from every piece after the first; empty pieces are left
        // alone.
        for (int a = 1; a <= lines.Length - 1; a++)
        {
            if (lines[a].Length > 0)
            {
                lines[a] = lines[a].Remove(0, 2);
            }
        }

        int currIndex = 0;
        // The last piece is never read. Pieces starting with '#' are skipped and do not use up an
        // index, so indexes count only real entries. The file must hold no more than tutorialSize
        // entries.
        for (int i = 0; i < lines.Length - 1; i++)
        {
            if (lines[i].Length > 0 && lines[i][0] != '#')
            {
                // Each entry must have at least three more characters. After removing them, the
                // first line is the title and the rest is the body. If there is no newline,
                // IndexOf returns -1 and the body is the whole entry.
                string entry = lines[i].Remove(0, 3);
                tittle[currIndex] = entry.Split('\n')[0];
                text[currIndex] = entry.Substring(entry.IndexOf('\n') + 1);
                int size = text[currIndex].Length;
                // Drops the body's final character when the body is longer than two characters.
                if (size > 2)
                {
                    text[currIndex] = text[currIndex].Remove(size - 1, 1);
                }
                currIndex++;
            }
        }
    }

    public static void ChangeLanguage()
    {
        text = new string[tutorialSize];
        tittle = new string[tutorialSize];
        LoadTutorialFile(Lang.current);
    }

    public static string GetText(int index, string colorStr)
    {
        Validate();
        return colorStr + PrepareText(text[index]) + "</color>";
    }

    public static string GetTitle(int index)
    {
        Validate();
        return tittle[index];
    }

    // Opens up a tutorial
    public static void Show(int index)
    {
        Validate();
        string str = PrepareText(text[index]);
        tc.Open(index, tittle[index], str);
        SoundSys.PlaySound(SoundID.Tutorial, true);
    }

    static string PrepareText(string str)
    {
        str = str.Replace("<1>", "<b>" + ColorSys.tutorial1);
        str = str.Replace("</1>", "</color></b>");
        str = str.Replace("<2>", "<size=14><b>" + ColorSys.tutorial2);
        str = str.Replace("</2>", "</color></b></size>");

        str = Lang.ReplaceInputKeys(str);
        return str;
    }

    /// <summary>
    /// Maps 0, 1, 2 and 21 to 38, 39, 40 and 41; any other code is returned unchanged.
    /// </summary>
    public static int CheckReplaceCodeForController(int code)
    {
        int result = code;

        switch (code)
        {
            case 0: result = 38; break;
            case 1: result = 39; break;
            case 2: result = 40; break;
            case 21: result = 41; break;
        }

        return result;
    }
}
