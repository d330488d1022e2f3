// Stand-in for the Unity player's object world (UnityEngine): registry, lifecycle calls by reflection, destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static readonly List<Func<bool>> pendingOps = new List<Func<bool>>();
        internal static readonly List<Action> endOfFrame = new List<Action>();
        static readonly HashSet<Object> dying = new HashSet<Object>(ReferenceEqualityComparer.Instance);
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static bool inFrame;
        internal static int assetDepth;
        internal static List<GameObject> building;
        internal static SceneData buildingScene;

        internal static void Register(GameObject g)
        {
            if (assetDepth > 0) { g.isAsset = true; return; }
            g.sceneData = buildingScene ?? SceneManager.Active();
            if (building != null) { g.pending = true; building.Add(g); }
            objects.Add(g);
            components.Add(g.transform);
        }
        internal static void Register(Component c) { if (!c.go.isAsset) components.Add(c); }

        internal static IEnumerable<GameObject> Objects() => objects.Where(g => !g.destroyed);
        internal static IEnumerable<Component> Live(bool includeInactive) =>
            components.Where(c => !c.destroyed && (includeInactive || c.go.activeInHierarchy));

        internal static void Refresh(Component c)
        {
            var g = c.go;
            if (c.destroyed || g.isAsset || g.pending || dying.Contains(c)) return;
            if (!c.awoken && g.activeInHierarchy) { c.awoken = true; Call(c, "Awake"); }
            bool want = !c.destroyed && g.activeInHierarchy && (!(c is Behaviour b) || b.enabled);
            if (want != c.live) { c.live = want; Call(c, want ? "OnEnable" : "OnDisable"); }
            if (!g.activeInHierarchy && c is MonoBehaviour mb) mb.StopAllCoroutines();
        }
        internal static void RefreshTree(GameObject g)
        {
            foreach (var c in g.components.ToArray()) Refresh(c);
            foreach (var child in g.transform.children.ToArray()) RefreshTree(child.go);
        }

        // Objects created by a scene builder or a copy wake together: Awake for all, then OnEnable, in creation order.
        internal static void Awaken(List<GameObject> created)
        {
            foreach (var g in created) g.pending = false;
            var set = new HashSet<GameObject>(created);
            var list = components.Where(c => set.Contains(c.go)).ToList();
            // In Unity each component's OnEnable follows its own Awake before the next component
            // wakes; here every Awake in the batch runs first.
            foreach (var c in list)
                if (!c.destroyed && !c.awoken && c.go.activeInHierarchy) { c.awoken = true; Call(c, "Awake"); }
            foreach (var c in list) Refresh(c);
        }

        internal static void Build(SceneData scene, Action build)
        {
            var (outerList, outerScene) = (building, buildingScene);
            var created = building = new List<GameObject>();
            buildingScene = scene;
            try { build(); }
            finally { (building, buildingScene) = (outerList, outerScene); }
            Awaken(created);
        }

        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            if (methods.TryGetValue((type, name, args), out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args && !m.IsGenericMethodDefinition);
            return methods[(type, name, args)] = found;
        }
        internal static object Invoke(MethodInfo m, object target, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }
        internal static void Call(Object target, string name)
        {
            var m = FindMethod(target.GetType(), name, 0);
            // Any lifecycle method that returns IEnumerator runs as a coroutine here, Awake
            // included, while Unity does not run Awake as a coroutine.
            if (m != null && Invoke(m, target, null) is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
        }

        internal static void Destroy(Object obj, bool immediate)
        {
            if (obj is null || obj.destroyed || dying.Contains(obj)) return;
            if (!immediate && inFrame) { if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj); return; }
            // A destroyed object that is neither GameObject nor component, such as a
            // ScriptableObject, is only marked here and gets no OnDisable or OnDestroy, unlike
            // Unity, which calls both.
            if (obj is GameObject g) DestroyTree(g);
            else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c) DestroyComponents(new List<Component> { c });
            else obj.destroyed = true;
        }
        static void DestroyTree(GameObject g)
        {
            var all = new List<GameObject>();
            void Gather(GameObject x) { all.Add(x); foreach (var t in x.transform.children) Gather(t.go); }
            Gather(g);
            foreach (var x in all) dying.Add(x);
            DestroyComponents(all.SelectMany(x => x.components).ToList());
            foreach (var x in all) { x.destroyed = true; objects.Remove(x); dying.Remove(x); }
            g.transform.parent?.children.Remove(g.transform);
        }
        static void DestroyComponents(List<Component> list)
        {
            foreach (var c in list) dying.Add(c);
            foreach (var c in list)
            {
                if (c.live) { c.live = false; Call(c, "OnDisable"); }
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            }
            foreach (var c in list)
            {
                if (c.awoken) Call(c, "OnDestroy");
                c.destroyed = true;
                dying.Remove(c);
                components.Remove(c);
                if (!(c is Transform)) c.go.components.Remove(c);
            }
        }
        internal static void DestroyRoots(Func<GameObject, bool> which)
        {
            foreach (var g in objects.ToArray())
                if (!g.destroyed && g.transform.parent is null && which(g)) Destroy(g, true);
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var g = target as GameObject ?? (target as Component)?.go;
            if (g is null || g.isAsset) return;
            // A child target keeps its whole root across loads here; Unity accepts only root
            // objects and logs a warning for others.
            g.transform.root.go.sceneData = SceneManager.dontDestroy;
        }

        internal static void Queue(Func<bool> op) => pendingOps.Add(op);
        internal static void RunDueOps()
        {
            var due = pendingOps.ToList();
            pendingOps.Clear();
            var waiting = due.Where(op => !op()).ToList();
            pendingOps.InsertRange(0, waiting);
        }
        internal static void EndFrame()
        {
            while (destroyQueue.Count > 0)
            {
                var list = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var o in list) Destroy(o, true);
            }
            var actions = endOfFrame.ToArray();
            endOfFrame.Clear();
            foreach (var a in actions) a();
        }
    }
}
