namespace CameraEvents
{
    using SDD.Events;

    public class TeleportCamera : Event
    {
    }
}
