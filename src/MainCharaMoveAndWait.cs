/*
 * The moveAndWait command walks the Player-tagged character to a named scene object. It turns the
 * character toward the target, plays the walk mime, tweens at constant speed, then plays idle and
 * calls the command's completion callback. The Player components are looked up lazily and cached.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Yarn.Unity;

public class MainCharaMoveAndWait : MonoBehaviour
{
    public DialogueRunner dialogueRunner;
    private CharacterMime characterMime;
    private MainCharaVNObjectMover mainCharaObjectMover;

    // Start is called before the first frame update
    void Start()
    {
        dialogueRunner.AddCommandHandler("moveAndWait", MoveAndWait);
    }

    void MoveAndWait(string[] parameters, Action oncomplete)
    {
        // Parameters are the target's GameObject name and a speed in world units per second.
        var objectTargetName = parameters[0];
        float speed;
        float.TryParse(parameters[1], out speed);
        var objectTarget = GameObject.Find(objectTargetName);
        if (objectTarget != null)
        {
            var mime = GetCharacterMime();
            var charaMover = GetMainCharaObjectMover();
            if (mime.transform.position.x < objectTarget.transform.position.x)
            {
                // When the x positions are equal, the current facing is left unchanged.
                charaMover.Face("right");
            }
            else if (mime.transform.position.x > objectTarget.transform.position.x)
            {
                charaMover.Face("left");
            }

            mime.PlayMime("Walk");
            var distance = Vector3.Distance(mime.transform.position, objectTarget.transform.position);
            // Converts speed into a tween time, so 6 units at speed 2 take 3 seconds.
            var duration = distance / speed;
            StartCoroutine(MoveAndWait(objectTarget, duration, oncomplete));
        }
        else
        {
            // An unknown target completes at once so the dialogue can continue.
            oncomplete?.Invoke();
        }
    }

    IEnumerator MoveAndWait(GameObject targetObject, float duration, Action oncomplete)
    {
        // Uses the characterMime field, which is filled by the GetCharacterMime call above, so
        // that call has to come first. Linear easing keeps the speed constant.
        var tween = characterMime.transform.DOMove(targetObject.transform.position, duration)
            .SetEase(Ease.Linear);
        yield return tween.WaitForCompletion();
        characterMime.PlayMime("Idle");
        oncomplete?.Invoke();
    }

    // Update is called once per frame
    void Update()
    {

    }

    CharacterMime GetCharacterMime()
    {
        if (characterMime == null)
        {
            // The tag lookup is repeated on later calls until a Player with this component is
            // found.
            var go = GameObject.FindGameObjectWithTag("Player");
            if (go != null)
            {
                characterMime = go.GetComponent<CharacterMime>();
            }
        }

        return characterMime;
    }

    MainCharaVNObjectMover GetMainCharaObjectMover()
    {
        if (mainCharaObjectMover == null)
        {
            var go = GameObject.FindGameObjectWithTag("Player");
            if (go != null)
            {
                mainCharaObjectMover = go.GetComponent<MainCharaVNObjectMover>();
            }
        }

        return mainCharaObjectMover;
    }
}
