/*
 * Handles pause and story-log input during play, and shows or hides the in-game GUI canvas
 * according to AllowPaused. While pausing is allowed, the pause button toggles the game manager's
 * pause state each frame. Tab or the left bumper toggles the story log, and opening the log also
 * pauses the game. When pausing is not allowed, the GUI canvas is made invisible and
 * non-interactive. BackToMainMenu pauses, unloads the dialogue and the visual-novel scene, then
 * loads the main menu.
 */
using System.Collections;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PauseMenuController : MonoBehaviour
{
    [Header("Menus")]
    [SerializeField] private StoryLog storyLog;
    [SerializeField] private CanvasGroup GUICanvas;
    public bool AllowPaused = true;

    private InputManager _inputManager;
    /// <summary>
    /// Found by a scene search on first use, then cached in _inputManager.
    /// </summary>
    private InputManager inputManager
    {
        get
        {
            if (_inputManager == null)
            {
                _inputManager = FindObjectOfType<InputManager>();
            }
            return _inputManager;
        }
    }

    private void Start()
    {
        storyLog.Hide();
    }

    private bool isInputDown;

    private void Update()
    {
        if (AllowPaused)
        {
            // The canvas's interactable flag records whether it is already shown, so alpha and
            // raycasts are written only when the state flips.
            if (!GUICanvas.interactable)
            {
                GUICanvas.interactable = true;
                GUICanvas.alpha = 1f;
                GUICanvas.blocksRaycasts = true;
            }
            if (inputManager.PauseButton.State.CurrentState == MMInput.ButtonStates.ButtonDown)
            {
                if (GameManager.Instance.Paused)
                {
                    GameManager.Instance.UnPause();
                }
                else
                {
                    GameManager.Instance.Pause();
                }
            }

            if (Input.GetKeyDown(KeyCode.Tab))
            {
                if (!storyLog.Interactable)
                {
                    SetLogScreenVisible(true);
                    // Opening the log scrolls it to the newest entry.
                    storyLog.ScrollToBottom();
                }
                else
                {
                    SetLogScreenVisible(false);
                }
            }

            if (Input.GetButtonDown("BumperL1"))
            {
                if (!isInputDown)
                {
                    if (!storyLog.Interactable)
                    {
                        SetLogScreenVisible(true);
                        storyLog.ScrollToBottom();
                    }
                    else
                    {
                        SetLogScreenVisible(false);
                    }

                    // isInputDown is set on a bumper press and cleared on the next frame without
                    // one.
                    isInputDown = true;
                }
            }
            else
            {
                isInputDown = false;
            }

            // A pause press while the log is open also closes the log, and closing it unpauses the
            // game.
            if (storyLog.Interactable && inputManager.PauseButton.State.CurrentState == MMInput.ButtonStates.ButtonDown)
            {
                SetLogScreenVisible(false);
            }
        }
        else
        {
            if (GUICanvas.interactable)
            {
                GUICanvas.interactable = false;
                GUICanvas.alpha = 0f;
                GUICanvas.blocksRaycasts = false;
            }
        }
    }

    /// <summary>
    /// Showing the log pauses the game and hiding it unpauses, so the log's visibility and the
    /// pause state change together.
    /// </summary>
    public void SetLogScreenVisible(bool value)
    {
        if (value)
        {
            storyLog.Show();
            GameManager.Instance.Pause();
        }
        else
        {
            storyLog.Hide();
            GameManager.Instance.UnPause();
        }
    }

    public void TriggerPause()
    {
        GameManager.Instance.Pause();
    }

    public void TriggerUnpause()
    {
        StartCoroutine(WaitAndUnpause());
    }

    /// <summary>
    /// The unpause is deferred to the end of the current frame, after this frame's updates have run
    /// with the game still paused.
    /// </summary>
    IEnumerator WaitAndUnpause()
    {
        yield return new WaitForEndOfFrame();
        GameManager.Instance.UnPause();
    }

    public void BackToMainMenu()
    {
        ToMainMenu();
    }

    async void ToMainMenu()
    {
        // The order matters: the pause event fires first, then the dialogue unloads. The main menu
        // loads only after the awaited scene unload has finished.
        CorgiEngineEvent.Trigger(CorgiEngineEventTypes.Pause);
        PersistentDialogue.Instance.Unload();
        await SceneManager.UnloadSceneAsync("Core/Scenes/VNScene");
        LoadingSceneManager.LoadScene("Core/Scenes/MainMenu");
    }
}
