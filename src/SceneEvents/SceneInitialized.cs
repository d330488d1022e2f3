namespace SceneEvents
{
    using SDD.Events;

    public class SceneInitialized : Event
    {
    }
}
