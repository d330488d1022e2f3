// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement.AsyncOperations): loads finish on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    internal class HandleState
    {
        internal object result;
        internal bool done, valid = true;
        internal Action onDone;
        internal void Finish(object value) { result = value; done = true; var a = onDone; onDone = null; a?.Invoke(); }
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal HandleState state;
        public TObject Result => state?.result is TObject t ? t : default;
        public bool IsValid() => state != null && state.valid;
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { var self = this; if (state.done) value(self); else state.onDone += () => value(self); }
            // Removing a handler does nothing here; in Addressables it unsubscribes the handler.
            remove { }
        }
        public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> handle) => new AsyncOperationHandle { state = handle.state };
    }

    public struct AsyncOperationHandle
    {
        internal HandleState state;
        public bool IsValid() => state != null && state.valid;
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        internal static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            var state = new HandleState();
            Engine.Queue(() =>
            {
                // A missing key or a wrong type ends with a null Result here; Addressables fails
                // the operation and logs an error.
                state.Finish(assets.TryGetValue(key?.ToString() ?? "", out var asset) && asset is TObject ? asset : null);
                return true;
            });
            return new AsyncOperationHandle<TObject> { state = state };
        }

        public static void Release(AsyncOperationHandle handle) { if (handle.state != null) handle.state.valid = false; }
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => Release((AsyncOperationHandle)handle);
    }
}
