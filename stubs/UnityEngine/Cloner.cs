// Stand-in for Unity's Instantiate (UnityEngine): copies a hierarchy and its serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
#pragma warning disable SYSLIB0050 // Unity's rule for serialized fields uses [Serializable] and [NonSerialized]

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static Object Clone(Object original, Transform parent, bool underParent)
        {
            if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            if (original is ScriptableObject so)
            {
                var copy = ScriptableObject.CreateInstance(so.GetType());
                CopyFields(so, copy, map, 0);
                copy.name = so.name + "(Clone)";
                return copy;
            }
            // Only GameObjects, components and ScriptableObjects copy here and anything else
            // throws, while Unity's Instantiate also copies other objects such as materials.
            var source = original as GameObject ?? (original as Component)?.go ?? throw new NotSupportedException("Instantiate of " + original.GetType());
            var outer = Engine.building;
            var created = Engine.building = outer ?? new List<GameObject>();
            GameObject root;
            try
            {
                root = CopyTree(source, map);
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map, 0);
                root.name = source.name + "(Clone)";
                if (underParent && parent != null) root.transform.SetParent(parent, false);
            }
            finally { Engine.building = outer; }
            if (outer == null && !root.isAsset) Engine.Awaken(created);
            return original is GameObject ? root : map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name) { tag = src.tag };
            map[src] = g;
            map[src.transform] = g.transform;
            if (!src.activeSelf) g.SetActive(false);
            RectTransform s = (RectTransform)src.transform, d = (RectTransform)g.transform;
            (d.localPosition, d.localRotation, d.localScale) = (s.localPosition, s.localRotation, s.localScale);
            (d.sizeDelta, d.anchorMin, d.anchorMax) = (s.sizeDelta, s.anchorMin, s.anchorMax);
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.go = g;
                g.components.Add(n);
                Engine.Register(n);
                map[c] = n;
            }
            foreach (var child in src.transform.children.ToArray())
                CopyTree(child.go, map).transform.SetParent(g.transform, false);
            return g;
        }

        static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        && !typeof(Delegate).IsAssignableFrom(f.FieldType) && !typeof(IDictionary).IsAssignableFrom(f.FieldType)));
            return fieldCache[type] = list.ToArray();
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in SerializedFields(src.GetType()))
                if (CopyValue(f.GetValue(src), map, depth, out var v)) f.SetValue(dst, v);
        }

        // false: Unity would not serialize this value, so the copy keeps its own initial value.
        static bool CopyValue(object value, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = value;
            switch (value)
            {
                // Null and any struct are copied as they are here, non-serialized struct fields
                // included; Unity copies only serializable structs, field by serialized field, and
                // fills a null field of a serializable class with a new instance.
                case null: case string _: case ValueType _: return true;
                case Object o: result = map.TryGetValue(o, out var m) ? m : o; return true;
                case Delegate _: case IDictionary _: return false;
                case UnityEventBase e: result = CopyEvent(e, map); return true;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) if (CopyValue(a.GetValue(i), map, depth, out var x)) arr.SetValue(x, i);
                    result = arr;
                    return true;
            }
            var t = value.GetType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value) list.Add(CopyValue(item, map, depth, out var x) ? x : null);
                result = list;
                return true;
            }
            if (depth < 10 && (t.Attributes & TypeAttributes.Serializable) != 0 && t.Assembly != typeof(object).Assembly
                && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                result = Activator.CreateInstance(t, true);
                CopyFields(value, result, map, depth + 1);
                return true;
            }
            return false;
        }

        // Listeners on objects are kept like persistent calls (re-pointed into the copy); lambdas are dropped.
        static UnityEventBase CopyEvent(UnityEventBase e, Dictionary<Object, Object> map)
        {
            // Unity copies only persistent calls set in the Inspector, so a listener added by
            // AddListener is lost in a Unity copy but kept here when its target is an object.
            var copy = (UnityEventBase)Activator.CreateInstance(e.GetType(), true);
            foreach (var d in e.calls)
                if (d.Target is Object target)
                    copy.calls.Add(map.TryGetValue(target, out var m) ? Delegate.CreateDelegate(d.GetType(), m, d.Method) : d);
            return copy;
        }
    }
}
