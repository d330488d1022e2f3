// Stand-in for the Corgi Engine's InputManager, GameManager, LevelManager, events, ButtonActivated and teleporter state (MoreMountains.CorgiEngine).
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.Events;

namespace MoreMountains.CorgiEngine
{
    public class InputManager : MonoBehaviour
    {
        public string PlayerID = "Player1";
        public MMInput.IMButton JumpButton { get; } = new MMInput.IMButton("Jump");
        public MMInput.IMButton PauseButton { get; } = new MMInput.IMButton("Pause");
        public Vector2 PrimaryMovement { get; protected set; }

        protected virtual void Update()
        {
            foreach (var b in new[] { JumpButton, PauseButton })
            {
                var name = PlayerID + "_" + b.ButtonID;
                var held = b.State.CurrentState == MMInput.ButtonStates.ButtonDown || b.State.CurrentState == MMInput.ButtonStates.ButtonPressed;
                b.State.ChangeState(Input.GetButtonDown(name) ? MMInput.ButtonStates.ButtonDown
                    : Input.GetButtonUp(name) ? MMInput.ButtonStates.ButtonUp
                    : held ? MMInput.ButtonStates.ButtonPressed : MMInput.ButtonStates.Off);
            }
            PrimaryMovement = new Vector2(Input.GetAxis(PlayerID + "_Horizontal"), Input.GetAxis(PlayerID + "_Vertical"));
        }
    }

    public enum CorgiEngineEventTypes { PlayerSpawn, SpawnComplete, Pause, UnPause }

    public struct CorgiEngineEvent
    {
        public CorgiEngineEventTypes EventType;

        public CorgiEngineEvent(CorgiEngineEventTypes eventType) { EventType = eventType; }

        public static void Trigger(CorgiEngineEventTypes eventType) => MMEventManager.TriggerEvent(new CorgiEngineEvent(eventType));
    }

    public enum MMCameraEventTypes { StartFollowing, StopFollowing }

    public struct MMCameraEvent
    {
        public MMCameraEventTypes EventType;

        public MMCameraEvent(MMCameraEventTypes eventType) { EventType = eventType; }

        public static void Trigger(MMCameraEventTypes eventType) => MMEventManager.TriggerEvent(new MMCameraEvent(eventType));
    }

    public class GameManager : MonoBehaviour, MMEventListener<CorgiEngineEvent>
    {
        static GameManager _instance;
        public static GameManager Instance
        {
            get
            {
                if (_instance == null) _instance = FindObjectOfType<GameManager>();
                if (_instance == null) _instance = new GameObject("GameManager").AddComponent<GameManager>();
                return _instance;
            }
        }

        public bool Paused { get; protected set; }

        protected virtual void Awake() => DontDestroyOnLoad(gameObject);
        protected virtual void OnEnable() => this.MMEventStartListening<CorgiEngineEvent>();
        protected virtual void OnDisable() => this.MMEventStopListening<CorgiEngineEvent>();

        public virtual void Pause()
        {
            Time.timeScale = 0f;
            Paused = true;
        }

        public virtual void UnPause()
        {
            Time.timeScale = 1f;
            Paused = false;
        }

        public virtual void OnMMEvent(CorgiEngineEvent e)
        {
            if (e.EventType == CorgiEngineEventTypes.Pause) Pause();
            else if (e.EventType == CorgiEngineEventTypes.UnPause) UnPause();
        }
    }

    public class LevelManager : MonoBehaviour
    {
        static LevelManager _instance;
        public static LevelManager Instance
        {
            get
            {
                if (_instance == null) _instance = FindObjectOfType<LevelManager>();
                if (_instance == null) _instance = new GameObject("LevelManager").AddComponent<LevelManager>();
                return _instance;
            }
        }

        public List<Character> Players { get; protected set; } = new List<Character>();

        /// <summary>
        /// Players are only the characters already in the scene with the Player tag. The Corgi
        /// Engine's LevelManager instantiates its player prefabs and spawns them.
        /// </summary>
        protected virtual void Awake()
        {
            Players.Clear();
            foreach (var c in FindObjectsOfType<Character>())
                if (c.CompareTag("Player")) Players.Add(c);
        }
    }

    public class ButtonActivated : MonoBehaviour
    {
        public UnityEvent OnActivation = new UnityEvent();

        /// <summary>
        /// The event is invoked with no activation checks. The Corgi Engine's ButtonActivated first
        /// checks conditions such as remaining uses.
        /// </summary>
        public virtual void TriggerButtonAction() => OnActivation?.Invoke();
    }
}

namespace MoreMountains.CorgiEngine.Teleporter
{
    public enum MMTeleportState { Idle, Entering, AfterDestination, Exiting }
}
