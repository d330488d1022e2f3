// Stand-in for Unity's coroutines and yield instructions (UnityEngine).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int frame;
        internal double resumeAt;
        internal bool done;
        internal bool Runs(IEnumerator routine) => ReferenceEquals(root, routine);
    }

    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> handlers;
        public bool isDone { get; private set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation = true;
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else handlers += value; }
            remove { handlers -= value; }
        }
        internal void Finish()
        {
            isDone = true;
            progress = 1;
            var h = handlers;
            handlers = null;
            h?.Invoke(this);
        }
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> all = new List<Coroutine>();
        static bool inEndOfFrame;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine };
            c.stack.Push(routine);
            all.Add(c);
            owner.coroutines.Add(c);
            Tick(c);
            return c;
        }

        internal static void Stop(Coroutine c)
        {
            if (c == null || c.done) return;
            c.done = true;
            all.Remove(c);
            c.owner.coroutines.Remove(c);
        }

        static void Tick(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(c); return; }
                if (c.done) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Stop(c); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.wait = y;
                c.frame = Time.frameCount + (y is WaitForEndOfFrame && inEndOfFrame ? 1 : 0);
                if (y is WaitForSeconds w) c.resumeAt = Time.now + w.seconds;
                return;
            }
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            if (c.wait is WaitForEndOfFrame) return endOfFrame && Time.frameCount >= c.frame;
            if (endOfFrame) return false;
            switch (c.wait)
            {
                case WaitForSeconds _: return Time.frameCount > c.frame && Time.now >= c.resumeAt - 1e-5;
                case AsyncOperation op: return op.isDone;
                case Coroutine other: return other.done;
                default: return Time.frameCount > c.frame;
            }
        }

        internal static void Resume(bool endOfFrame)
        {
            inEndOfFrame = endOfFrame;
            try { foreach (var c in all.ToArray()) if (!c.done && Ready(c, endOfFrame)) Tick(c); }
            finally { inEndOfFrame = false; }
        }
    }
}
