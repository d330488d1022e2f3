// The tests' one shared helper: a fresh engine per test, and scene objects wired as a Unity scene wires them.
// Scenes are wired with the start's helpers (Obj, Add, Set, Panel, Button, Mixer), as the game's scenes are.
global using static GameScenes;
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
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
}
