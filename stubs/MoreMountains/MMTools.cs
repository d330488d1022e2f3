// Stand-in for MoreMountains.Tools' state machine, input states, fader event, tween curves and loading scene manager.

namespace MoreMountains.Tools
{
    public class MMStateMachine<T> where T : struct
    {
        public T CurrentState { get; protected set; }

        public virtual void ChangeState(T newState) => CurrentState = newState;
    }

    public static class MMInput
    {
        public enum ButtonStates { Off, ButtonDown, ButtonPressed, ButtonUp }

        public class IMButton
        {
            public string ButtonID;
            public MMStateMachine<ButtonStates> State { get; } = new MMStateMachine<ButtonStates>();

            public IMButton(string buttonID) { ButtonID = buttonID; }
        }
    }

    public static class MMTween
    {
        public enum MMTweenCurve { LinearTween }
    }

    public struct MMFadeInEvent
    {
        public float Duration;
        public MMTween.MMTweenCurve Curve;

        public static void Trigger(float duration, MMTween.MMTweenCurve tween)
        {
            MMEventManager.TriggerEvent(new MMFadeInEvent { Duration = duration, Curve = tween });
        }
    }

    public static class LoadingSceneManager
    {
        // Like the plug-in's loading screen, the scene opens with the game running, not paused.
        public static void LoadScene(string sceneToLoad)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneToLoad);
            MoreMountains.CorgiEngine.GameManager.Instance.UnPause();
        }
    }
}
