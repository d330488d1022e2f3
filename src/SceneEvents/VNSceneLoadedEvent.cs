namespace SceneEvents
{
    using SDD.Events;

    public class VNSceneLoadedEvent : Event
    {
    }
}
