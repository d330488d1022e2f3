// The start: loads the game's MainMenu and runs its frames; the console is the screen and the keyboard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Yarn.Unity;
using Object = UnityEngine.Object;

static class Program
{
    const int FrameCap = 60 * 60;

    static DialogueUI watchedUI;
    static bool lineWaiting;
    static readonly Dictionary<CharDialogueUI, string> shownLines = new Dictionary<CharDialogueUI, string>();
    static readonly HashSet<string> shownScenes = new HashSet<string>();
    static List<Button> buttons = new List<Button>();

    // Usage: [story.yarn] [--data <persistent data folder>] [--log]
    static int Main(string[] args)
    {
        var story = "example/story.yarn";
        bool log = Environment.GetEnvironmentVariable("GAME_LOG") == "1";
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--log") log = true;
            else if (args[i] == "--data" && i + 1 < args.Length) StandIn.PersistentDataPath = args[++i];
            else story = args[i];
        }
        StandIn.ConsoleLog = log;
        if (!log)
            Application.logMessageReceived += (text, _, type) =>
            {
                if (type == LogType.Error || type == LogType.Exception) Console.WriteLine("[game error] " + text);
            };
        GameScenes.Register(File.ReadAllText(story));
        SceneManager.LoadScene(GameScenes.MainMenu);
        while (true)
        {
            RunUntilWaiting();
            if (StandIn.QuitRequested) { Console.WriteLine("(the game quits)"); return 0; }
            var input = Console.ReadLine()?.Trim();
            if (input == null || input == "q") return 0;
            if (Console.IsInputRedirected) Console.WriteLine("> " + (input.Length == 0 ? "[Enter]" : input));
            if (input.Length == 0)
            {
                StandIn.SetButton("Submit", true);
                Step();
                StandIn.SetButton("Submit", false);
                Step();
            }
            else if (int.TryParse(input, out var n) && n >= 1 && n <= buttons.Count) buttons[n - 1].onClick.Invoke();
            else Console.WriteLine("(Enter, a shown number or q)");
        }
    }

    static void Step()
    {
        StandIn.Step();
        if (watchedUI == null) lineWaiting = false;
        var ui = Object.FindObjectOfType<DialogueUI>();
        if (ui == null || ui == watchedUI) return;
        watchedUI = ui;
        ui.onLineFinishDisplaying.AddListener(() => lineWaiting = true);
        ui.onLineEnd.AddListener(() => lineWaiting = false);
        ui.onLineStart.AddListener(shownLines.Clear);
    }

    // Runs frames until the game waits for the player: a shown line to complete, options or a menu; then shows the screen.
    static void RunUntilWaiting()
    {
        for (int frame = 0; !StandIn.QuitRequested; frame++)
        {
            Step();
            var scenes = Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name).ToList();
            foreach (var scene in scenes) if (shownScenes.Add(scene)) Console.WriteLine($"(scene {scene} loads)");
            shownScenes.IntersectWith(scenes);
            buttons = Object.FindObjectsOfType<Button>().Where(b => b.IsInteractable() && Visible(b.transform)).ToList();
            if (lineWaiting || buttons.Count > 0 || frame == FrameCap) break;
        }
        if (StandIn.QuitRequested) return;
        ShowLines();
        var selected = EventSystem.current?.currentSelectedGameObject;
        var screen = buttons.Select(b => b.transform.parent?.GetComponent<MenuScreen>()).FirstOrDefault();
        if (screen != null) Console.WriteLine(screen.name + ":");
        for (int i = 0; i < buttons.Count; i++)
            Console.WriteLine($"{(buttons[i].gameObject == selected ? "*" : " ")} {i + 1}. {buttons[i].GetComponentInChildren<TextMeshProUGUI>()?.text}");
        if (!lineWaiting && buttons.Count == 0) Console.WriteLine("(nothing more happens)");
    }

    // Prints each line a bubble or the main panel shows, once, as "speaker: text".
    static void ShowLines()
    {
        foreach (var panel in Object.FindObjectsOfType<CharDialogueUI>())
        {
            var text = panel.transform.Find("Text").GetComponent<TextMeshProUGUI>().text;
            if (!Visible(panel.transform) || text.Length == 0) { shownLines.Remove(panel); continue; }
            if (shownLines.TryGetValue(panel, out var shown) && shown == text) continue;
            shownLines[panel] = text;
            var speaker = panel.name.EndsWith("_Balloon") ? panel.name[..^8] + ": " : "";
            Console.WriteLine(speaker + text);
        }
    }

    // Shown: active, and no canvas group above it is faded out, even in part.
    static bool Visible(Transform t)
    {
        if (!t.gameObject.activeInHierarchy) return false;
        for (; t != null; t = t.parent)
        {
            var group = t.GetComponent<CanvasGroup>();
            if (group != null && group.alpha < 0.999f) return false;
        }
        return true;
    }
}
