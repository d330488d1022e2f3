/*
 * Connects Corgi Engine spawn and camera events to a ProCamera2D camera. Spawn events record the
 * first player as Target, following events add that player as a camera target or clear all
 * targets, and a TeleportCamera event from the SDD event manager snaps the camera to Target. The
 * MM listeners follow the component's enabled state, while the SDD listener is added in Start and
 * removed in OnDestroy.
 */
using System.Linq;
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using Com.LuisPedroFonseca.ProCamera2D;

public class CorgiProCamHandler : MonoBehaviour, MMEventListener<CorgiEngineEvent>, MMEventListener<MMCameraEvent>
{
    [SerializeField]
    ProCamera2D procam;

    public bool AssignCameraOnSpawn;
    private Transform Target;
    private bool FollowsPlayer;

    private void Awake()
    {
    }

    /// <summary>
    /// On Start(), we trigger the assignment of the camera's target.
    /// </summary>
    private void Start()
    {
        // With no players the method returns early, so no target is assigned and the teleport
        // listener is never registered.
        if ((LevelManager.Instance.Players == null) || (LevelManager.Instance.Players.Count == 0))
        {
            Debug.LogWarning("CameraController : The LevelManager couldn't find a Player character. Make sure there's one set in the Level Manager. The camera script won't work without that.");
            return;
        }

        AssignTarget();
        SDD.Events.EventManager.Instance.AddListener<CameraEvents.TeleportCamera>(OnCameraTeleported);
    }

    private void OnDestroy()
    {
        SDD.Events.EventManager.Instance.RemoveListener<CameraEvents.TeleportCamera>(OnCameraTeleported);
    }

    void OnCameraTeleported(CameraEvents.TeleportCamera e)
    {
        TeleportCameraToTarget();
    }

    protected virtual void OnEnable()
    {
        this.MMEventStartListening<CorgiEngineEvent>();
        this.MMEventStartListening<MMCameraEvent>();
    }

    protected virtual void OnDisable()
    {
        this.MMEventStopListening<CorgiEngineEvent>();
        this.MMEventStopListening<MMCameraEvent>();
    }

    private void Update()
    {
    }

    /// <summary>
    /// Catches CorgiEngineEvents and acts on them
    /// </summary>
    /// <param name="corgiEngineEvent">the event being triggered</param>
    public void OnMMEvent(CorgiEngineEvent corgiEngineEvent)
    {
        switch (corgiEngineEvent.EventType)
        {
            case CorgiEngineEventTypes.PlayerSpawn:
                AssignTarget();
                break;
            case CorgiEngineEventTypes.SpawnComplete:
                AssignTarget();
                break;
        }
    }

    /// <summary>
    /// Attempts to grab the player and assign it to the camera
    /// </summary>
    protected virtual void AssignTarget()
    {
        // When AssignCameraOnSpawn is off, Target stays null, and every teleport does nothing,
        // including the one after StartFollowing.
        if(!AssignCameraOnSpawn)
        {
            return;
        }
        // Target is kept even when the warning below fires; the check only logs.
        Target = LevelManager.Instance.Players[0].transform;
        if (Target.GetComponent<CorgiController>() == null)
        {
            Debug.LogWarning("CameraController : The Player character doesn't have a CorgiController associated to it, the Camera won't work.");
            return;
        }
    }


    /// <summary>
    /// Catches MMCameraEvents and acts on them
    /// </summary>
    /// <param name="cameraEvent">the event being triggered</param>
    public void OnMMEvent(MMCameraEvent cameraEvent)
    {
        switch (cameraEvent.EventType)
        {
            // After adding the player as a camera target, the camera is snapped straight to
            // Target's position.
            case MMCameraEventTypes.StartFollowing:
                StartFollowing();
                TeleportCameraToTarget();
                break;
            case MMCameraEventTypes.StopFollowing:
                StopFollowing();
                break;
        }
    }

    void StartFollowing()
    {
        FollowsPlayer = true;
        var target = LevelManager.Instance.Players[0].transform;
        // The player is added only if it is not already a camera target, so repeated
        // StartFollowing events do not stack duplicates.
        if (procam.CameraTargets.FirstOrDefault(x => x.TargetTransform == target) == null)
            procam.AddCameraTarget(LevelManager.Instance.Players[0].transform);
    }

    void StopFollowing()
    {
        // Clears every camera target, not only the player.
        procam.CameraTargets.Clear();
    }

    public void TeleportCameraToTarget()
    {
        if(Target != null)
        {
            // Only the x and y of Target's position are used.
            var pos = Target.position;
            procam.MoveCameraInstantlyToPosition(new Vector2(pos.x, pos.y));
        }
    }
}
