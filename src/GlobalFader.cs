/*
 * Fades a full-screen image to or from a color. Instance uses a fader already in the scene or,
 * failing that, instantiates the "GlobalFader" resource prefab and keeps it across scene loads.
 * Each fade coroutine sets the image color with alpha at the starting end, kills any running fade
 * tween so two never fight over alpha, starts a DOTween fade, waits the duration, then calls the
 * callback. The string overloads take an HTML color string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

public class GlobalFader : MonoBehaviour
{
    private static GlobalFader _Instance;            //インスタンス

    public static GlobalFader Instance
    {
        get
        {
            if (_Instance == null)
            {

                _Instance = GameObject.FindObjectOfType<GlobalFader>();

                if (_Instance == null)
                {
                    var fader = GameObject.Instantiate(Resources.Load("GlobalFader")) as GameObject;
                    _Instance = fader.GetComponent<GlobalFader>();
                    DontDestroyOnLoad(fader);
                }
            }

            return _Instance;
        }
    }

    [SerializeField]
    private Image fadeImage;

    Tween fadingTween;

    public void FadeOut(float duration, Color fadeColor, Action onComplete)
    {
        StartCoroutine(IEFadeOut(duration, fadeColor, onComplete));
    }
    public void FadeOut(float duration, string color, Action onComplete)
    {
        Color fcolor = fadeImage.color;
        // A null or empty string keeps the image's current color; otherwise the parsed HTML color,
        // for example "#FF0000" for red, replaces it.
        if (!string.IsNullOrEmpty(color))
        {
            ColorUtility.TryParseHtmlString(color, out fcolor);
        }
        StartCoroutine(IEFadeOut(duration, fcolor, onComplete));
    }

    IEnumerator IEFadeOut(float duration, Color fadeColor, Action onComplete)
    {
        fadeImage.color = new Color(fadeColor.r, fadeColor.g, fadeColor.b, 0);
        if (fadingTween != null && fadingTween.IsActive())
        {
            fadingTween.Kill();
            fadingTween = null;
        }
        fadingTween = fadeImage.DOFade(1f, duration);
        // The callback runs on its own timer of the same length rather than on the tween, so a
        // later fade that kills this tween does not stop this callback.
        yield return new WaitForSeconds(duration);
        onComplete?.Invoke();
    }

    public void FadeIn(float duration, Color color, Action onComplete = null)
    {
        StartCoroutine(IEFadeIn(duration, color, onComplete));
    }

    public void FadeIn(float duration, string color, Action onComplete)
    {
        Color fcolor = fadeImage.color;
        if (!string.IsNullOrEmpty(color))
        {
            ColorUtility.TryParseHtmlString(color, out fcolor);
        }
        StartCoroutine(IEFadeIn(duration, fcolor, onComplete));
    }

    IEnumerator IEFadeIn(float duration, Color fadeColor, Action onComplete)
    {
        fadeImage.color = new Color(fadeColor.r, fadeColor.g, fadeColor.b, 1);
        if (fadingTween != null && fadingTween.IsActive())
        {
            fadingTween.Kill();
            fadingTween = null;
        }
        fadingTween = fadeImage.DOFade(0, duration);
        yield return new WaitForSeconds(duration);
        onComplete?.Invoke();
    }
}
