/*
 * An event with no fields, so its type alone is the message.
 */
namespace YarnCameraEvents
{
    using SDD.Events;

    public class ReleaseCameraEvent : Event
    {
    }
}
