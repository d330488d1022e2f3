// The tests' one shared helper: a fresh engine per test, and scene objects wired as a Unity scene wires them.
// Scenes are wired with the start's helpers (Obj, Add, Set, Panel, Button, Mixer), as the game's scenes are.
global using static GameScenes;
using System;
using System.IO;
using Core.Scripts.Log;
using EnhancedUI.EnhancedScroller;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Yarn.Unity;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    protected GameTest()
    {
        StandIn.Reset();
        StandIn.ConsoleLog = false;
        StandIn.PersistentDataPath = Directory.CreateTempSubdirectory("gametest").FullName;
    }

    public virtual void Dispose() => StandIn.Reset();

    // Builds a scene and loads it at once: objects made in build wake only after it returns.
    protected static void Scene(string name, Action build, LoadSceneMode mode = LoadSceneMode.Additive)
    {
        StandIn.RegisterScene(name, build);
        SceneManager.LoadScene(name, mode);
    }

    protected static void Frames(int count = 1)
    {
        for (int i = 0; i < count; i++) StandIn.Step();
    }

    protected static void Seconds(float seconds) => Frames((int)Math.Ceiling(seconds * 60f) + 1);

    protected static void Press(string button)
    {
        StandIn.SetButton(button, true);
        Frames();
        StandIn.SetButton(button, false);
        Frames();
    }

    protected static T Get<T>(object target, string field) => (T)Field(target, field).GetValue(target);

    // The VN dialogue: a runner tagged MainDialogueRunner with the shared storage and its DialogueUI.
    protected static DialogueRunner Runner(string story, string name = "DialogueRunner", string tag = "MainDialogueRunner")
    {
        var go = Obj(name, tag: tag);
        var runner = go.AddComponent<DialogueRunner>();
        runner.yarnScripts = new[] { YarnProgram.FromText(name, story) };
        runner.variableStorage = go.AddComponent<VariableStorageHolder>();
        runner.dialogueUI = go.AddComponent<DialogueUI>();
        return runner;
    }

    // The story log with its cell prefab, naming Ann.
    protected static StoryLog StoryLog(DialogueUI ui)
    {
        var prefab = StandIn.Asset(() =>
        {
            var view = Obj("LogView").AddComponent<StoryLogView>();
            view.StoryLine = Obj("Story", view.gameObject);
            view.Story = view.StoryLine.AddComponent<TextMeshProUGUI>();
            view.StoryAnimator = view.StoryLine.AddComponent<TextAnimator>();
            view.Name = Obj("Name", view.gameObject).AddComponent<TextMeshProUGUI>();
            view.Space = Obj("Space", view.gameObject);
            return view.gameObject;
        });
        var go = Obj("StoryLog");
        var sc = go.AddComponent<ScrollRect>();
        sc.verticalScrollbar = Obj("Bar", go).AddComponent<Scrollbar>();
        var names = ScriptableObject.CreateInstance<CharacterNamesData>();
        names.Characters.Add(new CharacterNamesData.StoryCharacter { Speaker = "Ann", CharacterNames = { new CharacterNamesData.CharacterName { Language = "en-US", LogName = "Ann" } } });
        var log = Add<StoryLog>(go, ("dialogueUI", ui), ("canvas", go.AddComponent<Canvas>()), ("sc", sc), ("canvasGroup", go.AddComponent<CanvasGroup>()),
            ("container", go.GetComponent<RectTransform>()), ("referenceContainer", Obj("Reference", go)));
        log.scroller = Obj("Scroller", go).AddComponent<EnhancedScroller>();
        log.storyLogViewPrefab = prefab.GetComponent<StoryLogView>();
        log.characterNamesData = names;
        return log;
    }
}
