/*
 * Drives the title menu. On Start it fades in and shows the load button only when save data
 * exists. It then selects that button, or the new-game button otherwise, as both the EventSystem
 * selection and the main screen's start object. The new and load actions hide the canvas, fade out
 * music and trigger a 2.7 second screen fade; 2.2 seconds in, they set the static load flag and
 * load the same scene. The Show methods switch which of the three menu screens is visible.
 */
using System.Collections;
using DG.Tweening;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuController : MonoBehaviour
{
    [SerializeField] private Button LoadGameButton;

    [SerializeField] private Button NewGameButton;

    [SerializeField] private ButtonSelector buttonSelector;

    [SerializeField] private Canvas mainCanvas;

    [SerializeField]
    [Header("Menus")]
    private MenuScreen mainScreen;

    [SerializeField] private MenuScreen settingScreen;

    [SerializeField] private MenuScreen creditsScreen;

    private GameObject currentSelectedObject;

    // Start is called before the first frame update
    private void Start()
    {
        GlobalFader.Instance.FadeIn(1f, Color.black);


        if (SaveManager.Instance.IsSaveDataExists())
        {
            LoadGameButton.gameObject.SetActive(true);
            // The starting button is chosen and selected before ShowMainScreen runs.
            buttonSelector.SelectButton(LoadGameButton);
            mainScreen.StartObject = LoadGameButton.gameObject;
        }
        else
        {
            LoadGameButton.gameObject.SetActive(false);
            buttonSelector.SelectButton(NewGameButton);
            mainScreen.StartObject = NewGameButton.gameObject;
        }

        ShowMainScreen();
    }

    public void StartNewGame()
    {
        // The canvas is disabled first, which removes the menu buttons while the coroutine waits.
        mainCanvas.gameObject.SetActive(false);

        SoundManager.PlaySFX("SFX", "sfx", "sfx_newgame");
        // Music cross-fades out over 3 and is stopped in the completion callback.
        SoundManager.CrossOut(3, SoundManager.GetCurrentAudioSource(), () => { SoundManager.StopMusic(); });

        StartCoroutine(WaitAndStart());
    }

    private IEnumerator WaitAndStart()
    {
        MoreMountains.Tools.MMFadeInEvent.Trigger(2.7f, MMTween.MMTweenCurve.LinearTween);

        // The scene load starts at 2.2 seconds, before the 2.7 second fade has finished.
        yield return new WaitForSeconds(2.2f);

        // A new game clears stored data and sets the flag to false; WaitAndLoadGame sets it to
        // true and leaves the data intact.
        Core.Scripts.GameStatics.LoadSavedData = false;
        SaveManager.Instance.ResetData();
        LoadingSceneManager.LoadScene("InsideTrainX");
    }

    public void StartLoadGame()
    {
        mainCanvas.gameObject.SetActive(false);

        SoundManager.CrossOut(3, SoundManager.GetCurrentAudioSource(), () => { SoundManager.StopMusic(); });
        StartCoroutine(WaitAndLoadGame());
    }

    private IEnumerator WaitAndLoadGame()
    {
        MMFadeInEvent.Trigger(2.7f, MMTween.MMTweenCurve.LinearTween);

        yield return new WaitForSeconds(2.2f);

        Core.Scripts.GameStatics.LoadSavedData = true;

        LoadingSceneManager.LoadScene("InsideTrainX");
    }

    public void ExitGame()
    {
        Application.Quit();
    }


    /// <summary>
    /// Each Show method shows one screen and hides the other two, so exactly one of the three is
    /// visible after any call.
    /// </summary>
    public void ShowMainScreen()
    {
        mainScreen.Show();
        settingScreen.Hide();
        creditsScreen.Hide();
    }

    public void ShowSettingScreen()
    {
        mainScreen.Hide();
        settingScreen.Show();
        creditsScreen.Hide();
    }

    public void ShowCreditsScreen()
    {
        mainScreen.Hide();
        settingScreen.Hide();
        creditsScreen.Show();
    }


    // Update is called once per frame
    private void Update()
    {
    }
}
