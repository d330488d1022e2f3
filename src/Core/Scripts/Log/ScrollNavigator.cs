namespace Core.Scripts.Log
{
    using UnityEngine;

    /// <summary>
    /// Marks the story log's scroll navigation; it has no behaviour of its own.
    /// </summary>
    public class ScrollNavigator : MonoBehaviour
    {
    }
}
