/*
 * Lets Yarn scripts play cutscenes: the playCutscene command logs the track name and passes it to
 * the Animate component fetched from this object in Start.
 */
using M8.Animator;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using Yarn.Unity;

public class CutsceneCaller : MonoBehaviour
{
    Animate m8Animator;
    void Start()
    {
        m8Animator = GetComponent<Animate>();
    }

    void Update()
    {
        
    }

    /// <summary>
    /// カットシーンを再生する
    /// </summary>
    /// <param name="trackName"></param>
    [YarnCommand("playCutscene")]
    public void Play(string trackName)
    {
        Debug.Log("Play cutscene:" + trackName);
        m8Animator.Play(trackName);
    }
}
