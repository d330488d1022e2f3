using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The languages the settings screen offers; with Localized off the game stays in en-US.
/// </summary>
public class SupportedLang : ScriptableObject
{
    [Serializable]
    public class Language
    {
        public string languageId;
        public string label;
    }

    public bool Localized;
    public List<Language> Languages = new List<Language>();
}
