// Stand-in for Unity's GameObject (UnityEngine).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal SceneData sceneData;
        internal bool isAsset, pending;
        bool m_Active = true;

        public string tag = "Untagged";
        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && (transform.parent is null || transform.parent.go.activeInHierarchy);
        public Scene scene => new Scene(transform.root.go.sceneData);

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Every object gets a RectTransform here. Unity's constructor gives a plain Transform
            // unless a RectTransform is among the listed components.
            transform = new RectTransform { go = this };
            this.components.Add(transform);
            Engine.Register(this);
            foreach (var t in components) AddComponent(t);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            m_Active = value;
            Engine.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            Engine.Register(c);
            Engine.Refresh(c);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t && !c.destroyed) return t; return default; }
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(this, includeInactive, list);
            return list.ToArray();
        }
        static void Collect<T>(GameObject g, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            list.AddRange(g.GetComponents<T>());
            foreach (var child in g.transform.children) Collect(child.go, includeInactive, list);
        }

        /// <summary>
        /// A method name that no component has is silently ignored here. With its default options,
        /// Unity logs an error that the message has no receiver.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (var c in components.ToArray())
            {
                if (c.destroyed) continue;
                var m = Engine.FindMethod(c.GetType(), methodName, 1) ?? Engine.FindMethod(c.GetType(), methodName, 0);
                if (m != null) Engine.Invoke(m, c, m.GetParameters().Length == 1 ? new[] { value } : null);
            }
        }

        public static GameObject Find(string name)
        {
            var parts = name.Split('/');
            bool rooted = name.StartsWith("/");
            foreach (var g in Engine.Objects())
            {
                if (!g.activeInHierarchy) continue;
                var t = g.transform;
                bool ok = true;
                for (int i = parts.Length - 1; ok && i >= (rooted ? 1 : 0); i--, t = t?.parent)
                    ok = t != null && t.go.name == parts[i];
                if (ok && (!rooted || t == null)) return g;
            }
            return null;
        }
        public static GameObject FindWithTag(string tag) => Engine.Objects().FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
    }
}
