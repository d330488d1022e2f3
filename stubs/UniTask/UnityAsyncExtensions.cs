// Stand-in for UniTask's await support for AsyncOperation (Cysharp.Threading.Tasks).
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public static class UnityAsyncExtensions
    {
        public static AsyncOperationAwaiter GetAwaiter(this AsyncOperation asyncOperation) => new AsyncOperationAwaiter(asyncOperation);
    }

    public readonly struct AsyncOperationAwaiter : INotifyCompletion
    {
        readonly AsyncOperation asyncOperation;
        public AsyncOperationAwaiter(AsyncOperation asyncOperation) { this.asyncOperation = asyncOperation; }
        public bool IsCompleted => asyncOperation.isDone;
        public void GetResult() { }
        public void OnCompleted(Action continuation) => asyncOperation.completed += _ => continuation();
    }
}
