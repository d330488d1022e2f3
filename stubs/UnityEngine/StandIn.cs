// Host hooks of the Unity stand-in (UnityEngine): what the Unity player and editor do for the game, a host does through this.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class StandIn
    {
        static string persistentDataPath;
        static MethodInfo tweenUpdate;
        static MethodInfo[] resetMethods;

        public static string PersistentDataPath
        {
            // With nothing set, this falls back to a fixed folder under the temp directory. Unity
            // instead gives a per-user folder named after the company and product.
            get => persistentDataPath ?? Path.Combine(Path.GetTempPath(), "UnityStandIn", "PersistentData");
            set => persistentDataPath = value;
        }
        public static string Version = "1.0";
        public static bool QuitRequested;
        public static bool ConsoleLog = true;

        // One frame: time, due async operations, Start, Update, coroutines, tweens, end-of-frame coroutines, destroys.
        public static void Step(float seconds = 1f / 60f)
        {
            if (Engine.inFrame) throw new InvalidOperationException("StandIn.Step called inside a frame.");
            Engine.inFrame = true;
            try
            {
                Time.frameCount++;
                Time.unscaledDeltaTime = seconds;
                // Any step length is passed through as it is. Unity caps deltaTime at
                // Time.maximumDeltaTime.
                Time.deltaTime = seconds * Time.timeScale;
                Time.now += Time.deltaTime;
                Time.unscaledNow += seconds;
                Input.NextFrame();
                Engine.RunDueOps();
                foreach (var c in Engine.components.ToArray())
                    if (c is MonoBehaviour && c.live && !c.started && !c.destroyed) { c.started = true; Engine.Call(c, "Start"); }
                // Start and Update are the only methods called by name in a frame here. Unlike
                // Unity's player loop, no FixedUpdate or LateUpdate is run.
                foreach (var c in Engine.components.ToArray())
                    if (c is MonoBehaviour && c.live && c.started && !c.destroyed) Engine.Call(c, "Update");
                Coroutines.Resume(false);
                tweenUpdate ??= typeof(StandIn).Assembly.GetType("DG.Tweening.DOTween")?
                    .GetMethod("StandInUpdate", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (tweenUpdate != null) Engine.Invoke(tweenUpdate, null, new object[] { Time.deltaTime, Time.unscaledDeltaTime });
                Coroutines.Resume(true);
            }
            finally { Engine.inFrame = false; }
            Engine.EndFrame();
        }

        public static void Reset()
        {
            Engine.inFrame = false;
            Engine.building = null;
            Engine.buildingScene = null;
            Engine.assetDepth = 0;
            for (int i = 0; i < 10 && Engine.objects.Count > 0; i++) Engine.DestroyRoots(_ => true);
            Engine.objects.Clear();
            Engine.components.Clear();
            Engine.destroyQueue.Clear();
            Engine.pendingOps.Clear();
            Engine.endOfFrame.Clear();
            Coroutines.all.Clear();
            SceneManager.loaded.Clear();
            SceneManager.builders.Clear();
            SceneManager.active = null;
            EventSystem.systems.Clear();
            Resources.assets.Clear();
            Addressables.assets.Clear();
            Input.buttons.Clear();
            Input.keys.Clear();
            Input.axes.Clear();
            Time.Reset();
            PlayerPrefs.DeleteAll();
            Application.ResetLog();
            Screen.fullScreenMode = FullScreenMode.FullScreenWindow;
            Cursor.visible = true;
            persistentDataPath = null;
            Version = "1.0";
            QuitRequested = false;
            ConsoleLog = true;
            resetMethods ??= typeof(StandIn).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(m => m.Name == "StandInReset" && m.GetParameters().Length == 0).ToArray();
            foreach (var m in resetMethods) m.Invoke(null, null);
        }

        public static void RegisterScene(string name, Action build) => SceneManager.builders[SceneManager.SceneName(name)] = build;

        // Objects created inside build are prefab assets: in no scene, never awakened, not found by Find*; only copied by Instantiate.
        public static GameObject Asset(Func<GameObject> build)
        {
            Engine.assetDepth++;
            try { return build(); }
            finally { Engine.assetDepth--; }
        }

        public static void RegisterResource(string path, Object asset) => Resources.assets[path] = asset;
        public static void RegisterAddressable(string key, Object asset) => Addressables.assets[key] = asset;

        public static void SetAxis(string name, float value) => Input.axes[name] = value;
        public static void SetButton(string name, bool held) => Input.Set(Input.buttons, name, held);
        public static void SetKey(KeyCode key, bool held) => Input.Set(Input.keys, key, held);

        public static void PointerEnter(GameObject target) =>
            EventSystem.Send<IPointerEnterHandler>(target, h => h.OnPointerEnter(new PointerEventData(EventSystem.current)));
    }
}
