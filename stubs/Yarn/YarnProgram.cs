// Stand-in for Yarn Spinner's YarnProgram asset: a ScriptableObject holding a script's text and its translations, parsed once into a Yarn.Program.
using System.Collections.Generic;
using UnityEngine;

public class YarnProgram : ScriptableObject
{
    string source;
    Yarn.Program program;

    // A script's translations: per language, a table of line ID (what follows #line:) to text.
    public Dictionary<string, Dictionary<string, string>> translations = new();

    public static YarnProgram FromText(string name, string text)
    {
        var p = CreateInstance<YarnProgram>();
        p.name = name;
        p.source = text;
        return p;
    }

    public Yarn.Program GetProgram() => program ??= Yarn.Program.Parse(name, source);
}
