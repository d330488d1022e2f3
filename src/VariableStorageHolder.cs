using Yarn.Unity;

/// <summary>
/// The story's one variable storage, shared by the dialogue runners and the save code.
/// </summary>
public class VariableStorageHolder : InMemoryVariableStorage
{
    private static VariableStorageHolder _instance;
    /// <summary>
    /// Found on first access and cached; while none exists, every access searches the scenes again
    /// and returns null.
    /// </summary>
    public static VariableStorageHolder Instance { get => _instance == null ? _instance = FindObjectOfType<VariableStorageHolder>() : _instance; }
}
