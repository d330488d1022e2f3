/*
 * Lets the Submit button advance Yarn dialogue lines and the vertical axis select option buttons.
 * Start subscribes handlers to DialogueUI events that only set flags, and Update acts on input
 * only while the runner is running, a dialogue has started, a line has been shown and time is not
 * paused. A Submit press held as dialogue starts is ignored until released.
 */
using Events = SDD.Events;

using UnityEngine.EventSystems;

public class DialogueKeyInput : UnityEngine.MonoBehaviour
{
	#region Fields

	[UnityEngine.SerializeField]
	private Yarn.Unity.DialogueUI dialogueUI;

	[UnityEngine.SerializeField]
	private Yarn.Unity.DialogueRunner dialogueRunner;

	private bool dialogueStarted = false;

	private bool dialogueUpdated = false;

	private bool optionsStarted = false;

	/// <summary>
	/// Set when Submit goes down on the frame dialogue starts, so that press does not also complete
	/// the first line.
	/// </summary>
	private bool submitButtonInitialyPressed = false;

	#endregion Fields

	#region Methods

	private void Start()
	{
		dialogueUI.onDialogueStart.AddListener(OnDialogueStart);
		dialogueUI.onDialogueEnd.AddListener(OnDialogueEnd);
		dialogueUI.onLineUpdate.AddListener(OnDialogueUpdate);
		dialogueUI.onOptionsStart.AddListener(OnOptionStart);
		dialogueUI.onOptionsEnd.AddListener(OnOptionsEnd);
	}

	private void OnOptionsEnd()
	{
		optionsStarted = false;
	}

	private void OnOptionStart()
	{
		optionsStarted = true;
	}

	private void OnDialogueUpdate(string arg0)
	{
		dialogueUpdated = true;
	}

	private void OnDialogueEnd()
	{
		dialogueStarted = false;
		dialogueUpdated = false;
	}

	private void OnDialogueStart()
	{
		dialogueStarted = true;
		dialogueUpdated = false;
		if (UnityEngine.Input.GetButtonDown("Submit"))
		{
			submitButtonInitialyPressed = true;
		}
	}

	private void Update()
	{
		// Requiring timeScale above zero blocks input while the game is paused.
		if (dialogueRunner.IsDialogueRunning && dialogueStarted && dialogueUpdated && UnityEngine.Time.timeScale > 0)
		{
			if (submitButtonInitialyPressed)
			{
				// Skip the first 'submit' press

				if (UnityEngine.Input.GetButtonUp("Submit"))
				{
					submitButtonInitialyPressed = false;
				}
			}
			else if (!dialogueUI.UserRequestedNextLine && !MainTalkController.Instance.IsAutoTalking && UnityEngine.Input.GetButtonDown("Submit"))
			{
				submitButtonInitialyPressed = false;
				dialogueUI.MarkLineComplete();
				Events.EventManager.Instance.Raise(new CharacterTalkEvents.NotifyLineCompleteEvent());
			}

			if (optionsStarted)
			{
				// Up selects the first button; down scans from the end for the last button active
				// in the hierarchy.
				if (UnityEngine.Input.GetAxisRaw("Vertical") > 0)
				{
					EventSystem.current.SetSelectedGameObject(dialogueUI.optionButtons[0].gameObject);
				}
				else if (UnityEngine.Input.GetAxisRaw("Vertical") < 0)
				{
					for (int i = dialogueUI.optionButtons.Count - 1; i >= 0; i--)
					{
						var option = dialogueUI.optionButtons[i];
						if (option.gameObject.activeInHierarchy)
						{
							EventSystem.current.SetSelectedGameObject(option.gameObject);
							break;
						}

					}
				}
			}
		}
	}

	#endregion Methods
}
