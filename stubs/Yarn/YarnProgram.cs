// Stand-in for Yarn Spinner's YarnProgram asset: a ScriptableObject holding a script's text, parsed once into a Yarn.Program.
using UnityEngine;

public class YarnProgram : ScriptableObject
{
    string source;
    Yarn.Program program;

    public static YarnProgram FromText(string name, string text)
    {
        var p = CreateInstance<YarnProgram>();
        p.name = name;
        p.source = text;
        return p;
    }

    public Yarn.Program GetProgram() => program ??= Yarn.Program.Parse(name, source);
}
