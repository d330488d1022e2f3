// Stand-in for Unity's scene management (UnityEngine.SceneManagement): scenes built by host-registered builders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal class SceneData
    {
        public string name;
        public bool isLoaded;
    }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name => data?.name;
        public bool isLoaded => data != null && data.isLoaded;
    }

    public static class SceneManager
    {
        internal static readonly List<SceneData> loaded = new List<SceneData>();
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static readonly SceneData dontDestroy = new SceneData { name = "DontDestroyOnLoad", isLoaded = true };
        internal static SceneData active;

        public static int sceneCount => loaded.Count;
        public static Scene GetSceneAt(int index) => new Scene(loaded[index]);

        // Unity loads a scene at the next frame: inside a frame the load is carried out at its end; outside a frame at once.
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (Engine.inFrame) Engine.endOfFrame.Add(() => Load(sceneName, mode));
            else Load(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            Engine.Queue(() =>
            {
                if (!op.allowSceneActivation) { op.progress = 0.9f; return false; }
                // For a name with no registered builder, Load only logs an error, and the
                // operation still finishes here. Unity's LoadSceneAsync returns null for a scene
                // it can't load.
                Load(sceneName, mode);
                op.Finish();
                return true;
            });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => Unload(loaded.FirstOrDefault(s => s.name == SceneName(sceneName)), sceneName);
        public static AsyncOperation UnloadSceneAsync(Scene scene) => Unload(scene.isLoaded ? scene.data : null, scene.name);

        static AsyncOperation Unload(SceneData scene, string requested)
        {
            var op = new AsyncOperation();
            if (scene == null)
            {
                Debug.LogError($"Scene to unload is invalid: '{requested}'");
                op.Finish();
                return op;
            }
            Engine.Queue(() =>
            {
                Engine.DestroyRoots(g => g.sceneData == scene);
                scene.isLoaded = false;
                loaded.Remove(scene);
                // Unloading the only loaded scene also goes through this path and leaves active
                // null. Unity refuses to unload the last loaded scene.
                if (active == scene) active = loaded.FirstOrDefault();
                op.Finish();
                return true;
            });
            return op;
        }

        internal static string SceneName(string path)
        {
            var name = path.Substring(path.LastIndexOf('/') + 1);
            return name.EndsWith(".unity") ? name.Substring(0, name.Length - 6) : name;
        }

        internal static SceneData Active()
        {
            if (active == null) loaded.Add(active = new SceneData { name = "Untitled", isLoaded = true });
            return active;
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            var name = SceneName(sceneName);
            if (!builders.TryGetValue(name, out var build))
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been registered (StandIn.RegisterScene).");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                Engine.DestroyRoots(g => g.sceneData != dontDestroy);
                foreach (var s in loaded) s.isLoaded = false;
                loaded.Clear();
                active = null;
            }
            var scene = new SceneData { name = name, isLoaded = true };
            loaded.Add(scene);
            if (active == null) active = scene;
            Engine.Build(scene, build);
        }
    }
}
