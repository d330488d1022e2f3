// Stand-in for Yarn Spinner's DialogueRunner (Yarn.Unity): runs the loaded nodes step by step as a coroutine on the runner.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Yarn.OptionSet;

namespace Yarn.Unity
{
    public interface ILineLocalisationProvider
    {
        string GetLocalisedTextForLine(Line line);
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class YarnCommandAttribute : Attribute
    {
        public string CommandString;
        public YarnCommandAttribute(string commandString) { CommandString = commandString; }
    }

    public class DialogueRunner : MonoBehaviour, ILineLocalisationProvider
    {
        public YarnProgram[] yarnScripts;
        public InMemoryVariableStorage variableStorage;
        public DialogueUI dialogueUI;
        public string textLanguage;

        readonly Dictionary<string, Action<string[], Action>> handlers = new Dictionary<string, Action<string[], Action>>();
        readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        readonly List<Option> options = new List<Option>();
        Dialogue dialogue;
        Coroutine routine;
        string node;
        int place, runs;

        public bool IsDialogueRunning { get; private set; }

        public Dialogue Dialogue
        {
            get
            {
                if (dialogue == null)
                {
                    dialogue = new Dialogue();
                    foreach (var script in yarnScripts ?? Array.Empty<YarnProgram>())
                    {
                        foreach (var n in script.GetProgram().Nodes) dialogue.Nodes[n.Key] = n.Value;
                        AddStringTable(script);
                    }
                }
                return dialogue;
            }
        }

        public void AddStringTable(YarnProgram program)
        {
            program.translations.TryGetValue(textLanguage ?? "", out var table);
            foreach (var s in program.GetProgram().Strings) strings[s.Key] = table != null && table.TryGetValue(s.Key, out var text) ? text : s.Value;
        }

        public string GetLocalisedTextForLine(Line line)
        {
            _ = Dialogue;
            if (line.ID == null || !strings.TryGetValue(line.ID, out var text)) return null;
            for (int i = 0; i < (line.Substitutions?.Length ?? 0); i++) text = text.Replace("{" + i + "}", line.Substitutions[i]);
            return text;
        }

        public void AddCommandHandler(string commandName, Action<string[]> handler) => handlers[commandName] = (args, done) => { handler(args); done(); };
        public void AddCommandHandler(string commandName, Action<string[], Action> handler) => handlers[commandName] = handler;

        public void StartDialogue(string startNode)
        {
            if (IsDialogueRunning) { Debug.LogError($"{name}: can't start {startNode}, a dialogue is already running"); return; }
            if (!Dialogue.Nodes.ContainsKey(startNode)) { Debug.LogError($"{name}: no node named {startNode}"); return; }
            node = startNode;
            place = 0;
            options.Clear();
            Begin(true);
        }

        // Goes on with the step after the one in progress (a halted run restarts from there; pending options are shown again).
        public void ContinueDialogue()
        {
            if (!IsDialogueRunning) return;
            if (routine != null) StopCoroutine(routine);
            if (place < dialogue.Nodes[node].Steps.Count) place++;
            Begin(false);
        }

        // A newer run makes older ones stop touching the state (runs counts them).
        void Begin(bool starting)
        {
            int id = ++runs;
            var r = StartCoroutine(Run(starting, id));
            if (id == runs) routine = r;
        }

        IEnumerator Run(bool starting, int id)
        {
            if (starting) { IsDialogueRunning = true; dialogueUI.onDialogueStart.Invoke(); }
            while (id == runs && dialogue.Nodes.TryGetValue(node, out var current))
            {
                IEnumerator wait = null;
                int choice = -1;
                bool choosing = place >= current.Steps.Count;
                var step = choosing ? null : current.Steps[place];
                if (choosing && options.Count == 0) break;
                if (choosing) wait = dialogueUI.RunOptions(options.ToList(), this, c => choice = c);
                else if (step.Kind == 'L') wait = dialogueUI.RunLine(new Line { ID = step.Id, Substitutions = new string[0] }, this);
                else if (step.Kind == 'C') wait = Command(step.Words);
                else if (step.Kind == 'S') variableStorage.SetValue(step.Var, step.Val);
                else if (step.Kind == 'O') options.Add(new Option { ID = options.Count, Line = new Line { ID = step.Id, Substitutions = new string[0] }, DestinationNode = step.Target });
                if (wait != null) while (wait.MoveNext()) yield return wait.Current;
                if (id != runs) yield break;
                if (choosing || step.Kind == 'J')
                {
                    node = choosing ? options[choice].DestinationNode : step.Target;
                    place = 0;
                    options.Clear();
                }
                else place++;
            }
            if (id != runs) yield break;
            if (!dialogue.Nodes.ContainsKey(node)) Debug.LogError($"{name}: no node named {node}");
            IsDialogueRunning = false;
            routine = null;
            dialogueUI.onDialogueEnd.Invoke();
        }

        IEnumerator Command(string[] words)
        {
            if (!handlers.TryGetValue(words[0], out var handler)) { Dispatch(words); yield break; }
            bool done = false;
            handler(words[1..], () => done = true);
            while (!done) yield return null;
        }

        // <<command Object args...>>: every [YarnCommand] method of that name on the object's components taking as many strings as there are args.
        void Dispatch(string[] words)
        {
            var target = words.Length > 1 ? GameObject.Find(words[1]) : null;
            int found = 0;
            if (target != null)
                foreach (var component in target.GetComponents<MonoBehaviour>())
                    foreach (var method in component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        var ps = method.GetParameters();
                        if (ps.Length == words.Length - 2 && ps.All(p => p.ParameterType == typeof(string))
                            && method.GetCustomAttributes<YarnCommandAttribute>(true).Any(a => a.CommandString == words[0]))
                        {
                            // The return value is dropped. A command method returning IEnumerator
                            // is therefore neither started as a coroutine nor waited on, unlike in
                            // Yarn Spinner's runner.
                            method.Invoke(component, words[2..]);
                            found++;
                        }
                    }
            if (found == 0) Debug.LogError($"{name}: no handler for <<{string.Join(" ", words)}>>");
        }
    }
}
