// Stand-in for Yarn Spinner's InMemoryVariableStorage (Yarn.Unity): variables kept in a dictionary.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Yarn.Unity
{
    public class InMemoryVariableStorage : MonoBehaviour
    {
        public Dictionary<string, Value> variables = new Dictionary<string, Value>();
        public event Action<string, Value> OnSetValue;

        public Value GetValue(string variableName) => variables.TryGetValue(variableName, out var v) ? v : Value.NULL;

        public void SetValue(string variableName, Value value)
        {
            variables[variableName] = value;
            OnSetValue?.Invoke(variableName, value);
        }

        public void SetValue(string variableName, float value) => SetValue(variableName, new Value(value));
        public void SetValue(string variableName, string value) => SetValue(variableName, new Value(value));
        public void SetValue(string variableName, bool value) => SetValue(variableName, new Value(value));
        public void Clear() => variables.Clear();
    }
}
