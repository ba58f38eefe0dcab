// A dedicated class for translations!

using UnityEngine;
using System.Collections.Generic;
using System.IO;

public class Lang {

    /// <summary>
    /// Index passed to GetLanguageName; read from PlayerPrefs on first use.
    /// </summary>
    static int currentLanguage;
    static bool loaded;
   
    /// <summary>
    /// One text list per '[' header in the main file, in file order; Get indexes into it.
    /// </summary>
    static LanguageTextStruct[] section;
    static int totalSections;

    /// <summary>
    /// Lore entries, indexed by their order in the lore file.
    /// </summary>
    static List<string> lore;

    public static string perSec
    {
        get { return Get(5, 147); }
    }
    
    public static int current
    {
        get
        {
            Validate();
            return currentLanguage;
        }
    }

    /// <summary>
    /// Lazy first load: takes the saved language (0 if none is saved) and reads its files.
    /// </summary>
    static void Validate()
    {
        if (!loaded)
        {
            currentLanguage = PlayerPrefs.GetInt("currentLanguage", 0);
            LoadLanguage();            
        }
    }

    static void LoadLanguage()
    {
        LoadFile();

        loaded = true;
    }


    /// <summary>
    /// Negative codes are ignored. The files are loaded before the choice is saved. Then every
    /// registered LangText and the databases that cache names are refreshed, so on-screen and
    /// cached text change together.
    /// </summary>
    public static void SetLanguageTo(int code)
    {
        if (code < 0)
        {
            
            return;
        }

        currentLanguage = code;
        LoadLanguage();
        PlayerPrefs.SetInt("currentLanguage", code);

        // Refresh all lang texts!
        for (int i = 0; i < LangText.objects.Count; i++)
        {
            if (LangText.objects[i] != null)
            {
                LangText.objects[i].Refresh();
            }
        }

        // Refresh other databases
        EquipmentDB.ApplyLanguage();
        ItemDB.ApplyLanguage();
        SkillDB.ApplyLanguage();
        Crafting.ApplyLanguage();
        GameData.ApplyLanguage();
        FactionDB.ApplyLanguage();
        GameManager.instance.UpdateStationNames();
        
        Tutorial.ChangeLanguage();
        
        
    }


    /// <summary>
    /// An out-of-range section or entry index returns an error string instead of throwing, so a
    /// missing entry shows up as visible text.
    /// </summary>
    public static string Get(int sectionIndex, int code)
    {
        Validate();
        if (sectionIndex > totalSections-1)
            return "LANG. ERROR: no section " + sectionIndex;

        if (code > section[sectionIndex].text.Count-1)
            return "LANG. ERROR on [" +  sectionIndex + "] " +  code;

        return section[sectionIndex].text[code];
    }

    /// <summary>
    /// Placeholders &lt;par1&gt;, &lt;par2&gt; and &lt;par3&gt; are replaced in the fetched text;
    /// the int overloads convert with ToString.
    /// </summary>
    public static string Get(int sectionIndex, int code, string par1)
    {
        return Get(sectionIndex, code).Replace("<par1>", par1);
    }
    public static string Get(int sectionIndex, int code, int par1)
    {
        return Get(sectionIndex, code, par1.ToString());
    }

    public static string Get(int sectionIndex, int code, string par1, string par2)
    {
        return Get(sectionIndex, code).Replace("<par1>", par1).Replace("<par2>", par2);
    }
    public static string Get(int sectionIndex, int code, string par1, int par2)
    {
        return Get(sectionIndex, code, par1, par2.ToString());
    }

    public static string Get(int sectionIndex, int code, string par1, string par2, string par3)
    {
        return Get(sectionIndex, code).Replace("<par1>", par1).Replace("<par2>", par2).Replace("<par3>", par3);
    }





    public static string GetLore(int code)
    {
        Validate();
        if (code > lore.Count - 1)
            return "LORE. ERROR on " + code;

        return lore[code];
    }

    public static string ReplaceInputKeys(string strSource)
    {
        // This function reads the file for the string <keyX>, and parses the number in the place of X to put the key binding in place of the number.

        string resultString = strSource;
        string stringToInsert;
        // < k e y = 1 0 >

        int indexSearch = 0;
        int indexFind = 0;
        int keyCodeToInsert;

        int tryAgain = 0;
        // Each pass replaces one <key=N>. After the last match, one more pass finds nothing and
        // ends the loop, and the 100-pass cap bounds the work.
        for (; indexFind >= 0 && tryAgain < 100; tryAgain++)
        {
            indexFind = resultString.IndexOf("<key=", indexSearch);
            if (indexFind >= 0)
            {
                indexSearch = indexFind;

                indexFind += 5;

                stringToInsert = "";

                while (indexFind < resultString.Length && resultString[indexFind] != '>')
                {
                    stringToInsert += resultString[indexFind];
                    indexFind++;                    
                }
                // A non-numeric code stops processing and returns the text with the earlier keys
                // already replaced.
                if (!int.TryParse(stringToInsert, out keyCodeToInsert))
                {
                    Debug.Log("ERROR on language");
                    return resultString;
                }
                    

                string keyName = GameManager.instance.GetKeyBound(keyCodeToInsert);
                // Removes the 5 characters of "<key=", the digits and the closing '>'; "<key=10>"
                // removes 8 characters starting at indexSearch.
                resultString = resultString.Remove(indexSearch, 6 + stringToInsert.Length);
                resultString = resultString.Insert(indexSearch, keyName);

                // The search resumes after the inserted name, so the key name itself is not
                // scanned again.
                indexSearch += keyName.Length;
            }
        }
        if (tryAgain >= 100) UnityEngine.Debug.Log("ERROR: Too many passes on ReplaceInputKeys()");
    
        return resultString;
    }

    /// <summary>
    /// Codes 1 to 10 map to file name prefixes; 0 and any other code fall back to english.
    /// </summary>
    public static string GetLanguageName(int code)
    {
        string fileName = "english";
        switch (code)
        {            
            case (1): fileName = "portuguese"; break;
            case (2): fileName = "german"; break;
            case (3): fileName = "spanish"; break;
            case (4): fileName = "french"; break;
            case (5): fileName = "russian"; break;
            case (6): fileName = "chinese"; break;
            case (7): fileName = "vietnamese"; break;
            case (8): fileName = "korean"; break;
            case (9): fileName = "polish"; break;
            case (10): fileName = "italian"; break;
        }

        return fileName;
    }


    /// <summary>
    /// Reads Language/&lt;name&gt;_main.txt relative to the working directory. The text is split on
    /// '|', and every piece after the first loses its first 2 characters. Pieces that then start
    /// with '[' open a new section.
    /// </summary>
    static void LoadFile()
    {
        string fileName = GetLanguageName(currentLanguage);


        StreamReader sr = new StreamReader("Language/" + fileName + "_main.txt");

        string strBuffer = sr.ReadToEnd();

        string[] stringArray = strBuffer.Split(new char[] { '|' });

        totalSections = 0;
        // The first pass only counts headers, to size the section array.
        for (int i = 1; i <= stringArray.Length - 1; i++)
        {
            if (stringArray[i].Length >0)
            {
                stringArray[i] = stringArray[i].Remove(0, 2);

                if (stringArray[i].Length > 0 && stringArray[i][0] == '[')
                    totalSections++;
            }
        }
        section = new LanguageTextStruct[totalSections];
        int j = -1;
        // Second pass: pieces starting with '#' are skipped, a '[' starts the next section, and
        // anything else loses its first 4 characters and becomes the next entry. An entry's code
        // is therefore its position after its header. The final piece is not read.
        for (int i = 0; i < stringArray.Length - 1; i++)
        {
            if (stringArray[i][0] != '#')
            {
                if (stringArray[i][0] == '[')
                {
                    j++;

                    section[j].text = new List<string>();
                }
                else
                {
                    section[j].text.Add(stringArray[i].Remove(0, 4));
                }

            }

        }

        sr.Close();

        //--------LORE
        lore = new List<string>();

        // The lore file uses the same piece format without section headers, and every non-'#'
        // piece becomes the next lore entry.
        sr = new StreamReader("Language/" + fileName + "_lore.txt");

        strBuffer = sr.ReadToEnd();
        sr.Close();

        stringArray = strBuffer.Split(new char[] { '|' });

        for (int i = 1; i <= stringArray.Length - 1; i++)
        {
            if (stringArray[i].Length > 0)
            {
                stringArray[i] = stringArray[i].Remove(0, 2);
            }                
        }

        for (int i = 0; i < stringArray.Length - 1; i++)
        {
            if (stringArray[i][0] != '#')
            {
                lore.Add(stringArray[i].Remove(0, 4));
            }

        }
    }
}
