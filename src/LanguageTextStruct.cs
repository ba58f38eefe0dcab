using System.Collections.Generic;

/// <summary>
/// One section of a language file: its lines in order (Lang.section[n].text[code]).
/// </summary>
public struct LanguageTextStruct
{
    public List<string> text;
}
