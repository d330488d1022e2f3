/*
 * Runs the moving-ghost-train cinematic and records its result. The Yarn MovingTrain command
 * starts a coroutine that shakes the camera, starts the train background animation and sets
 * CinematicState.GhostTrainMoving. ApplyCinematicState and the enable handler on the animator's
 * object turn the "Moving" bool on again from that state, so the train keeps moving after the
 * state is applied or after its object is re-enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Yarn.Unity;
using UniRx.Triggers;
using UniRx;
using MoreMountains.Tools;
using DG.Tweening;
using Com.LuisPedroFonseca.ProCamera2D;

public class CinematicEventHandler : MonoBehaviour
{
    [System.Serializable]
    public class CinematicStateData
    {
        /// <summary>
        /// Set to true in DoMovingTrain; nothing in this class sets it back to false.
        /// </summary>
        public bool GhostTrainMoving = false;
    }

    public Animator trainBackgroundAnimator;

    public CinematicStateData CinematicState = new CinematicStateData();

    public void ApplyCinematicState(CinematicStateData cinematicState)
    {
        this.CinematicState = cinematicState;

        // Only turns the animation on; a false flag leaves the animator as it is.
        if(cinematicState.GhostTrainMoving)
        {
            this.trainBackgroundAnimator.SetBool("Moving", true);
        }
    }

    void Start()
    {
        // Applies the bool again each time the animator's object is enabled.
        this.trainBackgroundAnimator.gameObject.OnEnableAsObservable().Subscribe(delegate
        {
            if(this.CinematicState.GhostTrainMoving)
            {
                this.trainBackgroundAnimator.SetBool("Moving", true);
            }
        });
    }

    void Update()
    {
        
    }

    [YarnCommand("MovingTrain")]
    public void MovingTrain()
    {
        this.StartCoroutine(this.DoMovingTrain());
    }

    IEnumerator DoMovingTrain()
    {
        var procam = FindObjectOfType<ProCamera2D>();
        // Found by name, separately from trainBackgroundAnimator, so an object with that name must
        // exist in the scene.
        var backgroundAnimator = GameObject.Find("WakeUpGhostTrainBackground").GetComponent<Animator>();

        if(procam == null)
        {
            yield break;
        }

        // Camera control is turned off so that it does not override the scripted moves.
        procam.enabled = false;

        // The two targets lie 0.01 units below and above the starting position, so each pair of
        // tweens swings the camera 0.02 units.
        Vector3 upPos = procam.transform.position;        
        upPos.y -= 0.01f;

        Vector3 downPos = procam.transform.position;
        downPos.y += 0.01f;

        // Each tween is awaited in turn: two 1-second moves, then the animation starts, then two
        // 0.5-second moves and twelve 0.2-second moves, 5.4 seconds in all.
        yield return procam.transform.DOMove(upPos, 1.0f).WaitForCompletion();
        yield return procam.transform.DOMove(downPos, 1.0f).WaitForCompletion();

        backgroundAnimator.SetBool("Moving", true);
        this.CinematicState.GhostTrainMoving = true;

        yield return procam.transform.DOMove(upPos, 0.5f).WaitForCompletion();
        yield return procam.transform.DOMove(downPos, 0.5f).WaitForCompletion();

        yield return procam.transform.DOMove(upPos, 0.2f).WaitForCompletion();
        yield return procam.transform.DOMove(downPos, 0.2f).WaitForCompletion();

        yield return procam.transform.DOMove(upPos, 0.2f).WaitForCompletion();
        yield return procam.transform.DOMove(downPos, 0.2f).WaitForCompletion();

        yield return procam.transform.DOMove(upPos, 0.2f).WaitForCompletion();
        yield return procam.transform.DOMove(downPos, 0.2f).WaitForCompletion();

        yield return procam.transform.DOMove(upPos, 0.2f).WaitForCompletion();
        yield return procam.transform.DOMove(downPos, 0.2f).WaitForCompletion();

        yield return procam.transform.DOMove(upPos, 0.2f).WaitForCompletion();
        yield return procam.transform.DOMove(downPos, 0.2f).WaitForCompletion();

        yield return procam.transform.DOMove(upPos, 0.2f).WaitForCompletion();
        yield return procam.transform.DOMove(downPos, 0.2f).WaitForCompletion();

        // Hands the camera back to ProCamera2D from the last target position.
        procam.enabled = true;

    }
}
