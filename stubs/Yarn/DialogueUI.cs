// Stand-in for Yarn Spinner's DialogueUI (Yarn.Unity) with the game's extra members: raises the line and option events in the order the game relies on.
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Yarn.OptionSet;

namespace Yarn.Unity
{
    public class DialogueUI : MonoBehaviour
    {
        public class StringUnityEvent : UnityEvent<string> { }
        public class NameStoryUnityEvent : UnityEvent<string, string> { }
        public class LineUnityEvent : UnityEvent<Line, ILineLocalisationProvider> { }
        public class OptionUnityEvent : UnityEvent<string, Option, Action> { }

        public UnityEvent onDialogueStart = new UnityEvent();
        public UnityEvent onDialogueEnd = new UnityEvent();
        public UnityEvent onLineStart = new UnityEvent();
        public LineUnityEvent onLineStartData = new LineUnityEvent();
        public NameStoryUnityEvent onLineStartNameAndStory = new NameStoryUnityEvent();
        public StringUnityEvent onLineUpdate = new StringUnityEvent();
        public UnityEvent onLineFinishDisplaying = new UnityEvent();
        public UnityEvent onLineEnd = new UnityEvent();
        public UnityEvent onOptionsStart = new UnityEvent();
        public UnityEvent onOptionsEnd = new UnityEvent();
        public OptionUnityEvent onCreateOptionButton = new OptionUnityEvent();
        public UnityEvent onCompoundStarted = new UnityEvent();
        public UnityEvent onSkippingEnd = new UnityEvent();

        public List<Button> optionButtons = new List<Button>();
        public List<string> RunningDialogue = new List<string>();
        public int skipLineCount;
        public string mainCharacter;
        public bool UserRequestedNextLine { get; private set; }
        bool compound;

        public void MarkLineComplete() => UserRequestedNextLine = true;

        internal IEnumerator RunLine(Line line, ILineLocalisationProvider provider)
        {
            UserRequestedNextLine = false;
            bool skipping = skipLineCount > 0;
            if (skipping && !compound) { compound = true; onCompoundStarted.Invoke(); }
            onLineStart.Invoke();
            onLineStartData.Invoke(line, provider);
            var text = provider.GetLocalisedTextForLine(line) ?? "";
            int colon = text.IndexOf(':');
            onLineStartNameAndStory.Invoke(colon < 0 ? "" : text[..colon].Trim(), (colon < 0 ? text : text[(colon + 1)..]).Trim());
            // The whole line goes out in one call. Yarn Spinner's DialogueUI, with a text speed
            // above zero, sends it letter by letter.
            onLineUpdate.Invoke(text);
            if (skipping)
            {
                if (--skipLineCount > 0) { onLineEnd.Invoke(); yield break; }
                compound = false;
                onSkippingEnd.Invoke();
            }
            while (RunningDialogue.Count > 0) yield return null;
            onLineFinishDisplaying.Invoke();
            while (!UserRequestedNextLine || RunningDialogue.Count > 0) yield return null;
            onLineEnd.Invoke();
        }

        internal IEnumerator RunOptions(List<Option> options, ILineLocalisationProvider provider, Action<int> chosen)
        {
            int choice = -1;
            var shown = new List<Button>();
            onOptionsStart.Invoke();
            foreach (var option in options)
            {
                var text = provider.GetLocalisedTextForLine(option.Line);
                Action choose = () => { if (choice < 0) choice = option.ID; };
                var button = optionButtons.Find(b => !b.gameObject.activeSelf);
                if (button != null)
                {
                    button.gameObject.SetActive(true);
                    shown.Add(button);
                    var label = button.GetComponentInChildren<TextMeshProUGUI>();
                    if (label != null) label.text = text;
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() => choose());
                }
                onCreateOptionButton.Invoke(text, option, choose);
            }
            while (choice < 0) yield return null;
            foreach (var b in shown) b.gameObject.SetActive(false);
            onOptionsEnd.Invoke();
            chosen(choice);
        }
    }
}
