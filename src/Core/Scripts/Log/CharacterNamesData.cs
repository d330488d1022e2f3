namespace Core.Scripts.Log
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// The name each story speaker is shown with in the log, per language.
    /// </summary>
    public class CharacterNamesData : ScriptableObject
    {
        [Serializable]
        public class CharacterName
        {
            public string Language;
            public string LogName;
        }

        [Serializable]
        public class StoryCharacter
        {
            public string Speaker;
            public List<CharacterName> CharacterNames = new List<CharacterName>();
            /// <summary>
            /// Log names already looked up, keyed by language; filled by StoryLog.
            /// </summary>
            public Dictionary<string, string> CharacterNameMemo = new Dictionary<string, string>();
        }

        public List<StoryCharacter> Characters = new List<StoryCharacter>();

        /// <summary>
        /// The character whose Speaker is the name written before the colon of a line, or null.
        /// </summary>
        public StoryCharacter GetStoryCharacter(string speaker)
        {
            return Characters.Find(x => x.Speaker == speaker);
        }
    }
}
