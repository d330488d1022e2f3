/*
 * Event payload that names a target camera, a move duration in seconds and a flag for waiting
 * until the move finishes.
 */
namespace YarnCameraEvents
{
    using SDD.Events;

    public class MoveCameraEvent : Event
    {
        public float Duration;

        public string TargetCamera;

        public bool WaitFinish;

        public MoveCameraEvent(string targetCamera, float duration, bool waitFinish)
        {
            Duration = duration;
            TargetCamera = targetCamera;
            WaitFinish = waitFinish;
        }
    }
}
