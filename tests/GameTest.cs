// The tests' one shared helper: a fresh engine per test, and scene objects wired as a Unity scene wires them.
using System;
using System.IO;
using System.Reflection;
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

    protected static GameObject Obj(string name, GameObject parent = null, string tag = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform);
        if (tag != null) go.tag = tag;
        return go;
    }

    protected static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
    {
        var component = go.AddComponent<T>();
        foreach (var (field, value) in fields) Set(component, field, value);
        return component;
    }

    // Sets a serialized field, private ones included, as the inspector would.
    protected static void Set(object target, string field, object value)
    {
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (info != null) { info.SetValue(target, value); return; }
        }
        throw new ArgumentException($"{target.GetType().Name} has no field {field}");
    }

    protected static T Get<T>(object target, string field)
    {
        for (var type = target.GetType(); type != null; type = type.BaseType)
        {
            var info = type.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (info != null) return (T)info.GetValue(target);
        }
        throw new ArgumentException($"{target.GetType().Name} has no field {field}");
    }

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
