/*
 * Sends each spoken line either to a pooled speech bubble that follows a character in the scene or
 * to the main dialogue panel. The choice depends on whether the main panel's CanvasGroup is
 * currently interactable. Start clones the bubble pool from a prefab and subscribes to the
 * DialogueUI events, whose handlers then hide, reuse or assign bubbles as lines, options and
 * dialogue boundaries arrive. Bubbles are handed out by character name through a memory dictionary
 * that HideCharaDialogueUIs empties, so a name keeps its bubble only until the next hide. The
 * clearTalk and setTalkOffset commands let scripts clear bubbles and set per-character offsets,
 * and Update keeps the main panel pinned over a cutscene target while one is set.
 */
using CharacterTalkEvents.YarnUtilities;
using DG.Tweening;
using SDD.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Yarn.OptionSet;
using Yarn.Unity;

public class DialogueCharacterMover : MonoBehaviour
{
    [FormerlySerializedAs("dialogueUI")]
    [SerializeField]
    private DialogueUI mainDialogueUI;

    [FormerlySerializedAs("dialogueRunner")]
    [SerializeField]
    private DialogueRunner mainDialogueRunner;

    [Header("Main Panel")]
    [FormerlySerializedAs("mainCharacterPanel")]
    [FormerlySerializedAs("targetPanel")]
    [SerializeField]
    private RectTransform mainPanel;

    [SerializeField]
    private TextMeshProUGUI mainPanelText;

    [SerializeField]
    private MainDialogueMover mainDialogueMover;

    [Header("NPC Talk Panel Prefab")]
    [FormerlySerializedAs("npcDialogueUICount")]
    public int charDialogueUICount = 5;

    [FormerlySerializedAs("npcDialogueUIPrefab")]
    [SerializeField]
    private CharDialogueUI charDialogueUiPrefab;

    /// <summary>
    /// The bubble pool. A clone that is inactive in the hierarchy counts as free for
    /// GetCharDialogue.
    /// </summary>
    private List<CharDialogueUI> CharDialogueUIs = new();
    /// <summary>
    /// Maps a character name to the bubble it was given. It is emptied by HideCharaDialogueUIs,
    /// after which every name is assigned afresh from the start of the pool.
    /// </summary>
    private Dictionary<string, CharDialogueUI> charaDialogueMemory = new();

    [Serializable]
    public class CharaOffsetModel
    {
        public string Name;
        public Vector2 Offset;
    }

    /// <summary>
    /// Filled by setTalkOffset, emptied at each dialogue start and read when a bubble line begins.
    /// Names are matched exactly, unlike GetCharacter, which ignores case.
    /// </summary>
    public List<CharaOffsetModel> CharaTalkOffsets = new();
    /// <summary>
    /// Bubble of DialogueUI.mainCharacter. It is kept so that OnOptionsEnd can clear its buttons
    /// and OnDialogueEnd can stop it following.
    /// </summary>
    private CharDialogueUI mainCharacterDialogueUI;
    private CanvasGroup mainPanelCanvasGroup;

    private bool dialogueRunning;

    void Start()
    {
        // Hides the panel through its CanvasGroup rather than deactivating it. The interactable
        // flag set here is what later routes lines into bubble mode.
        SetDefaultDialogueContainerVisible(false);

        for (int i = 0; i < charDialogueUICount; i++)
        {
            // Clones are parented beside the prefab so they share its canvas. The prefab itself
            // never joins the pool.
            var charDialogueUI = Instantiate(charDialogueUiPrefab.gameObject, charDialogueUiPrefab.transform.parent).GetComponent<CharDialogueUI>();
            charDialogueUI.gameObject.SetActive(false);
            CharDialogueUIs.Add(charDialogueUI);
        }

        if (mainDialogueUI != null)
        {
            mainDialogueUI.onLineStartNameAndStory.AddListener(OnLineStartNameAndStory);
            mainDialogueUI.onLineStart.AddListener(OnLineStart);
            mainDialogueUI.onDialogueStart.AddListener(OnDialogueStart);
            mainDialogueUI.onDialogueEnd.AddListener(OnDialogueEnd);
            mainDialogueUI.onCreateOptionButton.AddListener(OnCreateOptionButton);
            mainDialogueUI.onOptionsEnd.AddListener(OnOptionsEnd);
            mainDialogueUI.onSkippingEnd.AddListener(OnSkippingEnd);
            mainDialogueUI.onCompoundStarted.AddListener(OnCompoundStarted);
        }

        if (mainDialogueRunner != null)
        {
            // Script commands: clearTalk hides all bubbles, and setTalkOffset stores a
            // per-character offset.
            mainDialogueRunner.AddCommandHandler("clearTalk", ClearTalk);
            mainDialogueRunner.AddCommandHandler("setTalkOffset", TalkOffset);
        }
    }

    public Camera relativeDialogueCam;
    public Transform targetMainDialogue;
    void Update()
    {
        if (relativeDialogueCam != null && targetMainDialogue != null)
        {
            // Only runs while a cutscene talk target and camera are set; OnLineStartNameAndStory
            // sets them, and bubble lines clear them.
            Vector2 screenPos = relativeDialogueCam.WorldToScreenPoint(targetMainDialogue.position);
            SetMainCanvasPosition(screenPos);
        }
    }

    /// <summary>
    /// Expects the name, x and y as the first three parameters; with fewer, indexing throws. A
    /// value that fails to parse becomes 0. For example, the parameters Ana, 12, -4 store (12, -4)
    /// for Ana.
    /// </summary>
    void TalkOffset(string[] parameters)
    {
        var charaName = parameters[0];
        float x = 0;
        float.TryParse(parameters[1], out x);

        float y = 0;
        float.TryParse(parameters[2], out y);

        var model = CharaTalkOffsets.FirstOrDefault(model => model.Name == charaName);
        if (model != null)
        {
            // Editing the components in place works because Offset is a field of a class instance,
            // so the stored model changes directly.
            model.Offset.x = x;
            model.Offset.y = y;
        }
        else
        {
            model = new()
            {
                Name = charaName,
                Offset = new Vector2(x, y)
            };
            CharaTalkOffsets.Add(model);
        }
    }

    void ClearTalk(string[] parameters)
    {
        HideCharaDialogueUIs();
    }

    void OnDialogueStart()
    {
        dialogueRunning = true;
        // Offsets last for one dialogue only, so setTalkOffset has to run again inside each
        // dialogue that needs it.
        CharaTalkOffsets.Clear();
    }

    void OnCompoundStarted()
    {
        HideCharaDialogueUIs();
    }

    void OnSkippingEnd()
    {
        Debug.Log("Skipping end");
    }

    void OnOptionsEnd()
    {
        if (mainCharacterDialogueUI != null)
        {
            mainCharacterDialogueUI.ClearOptionsButton();
        }
    }

    void OnCreateOptionButton(string optionText, Option option, Action action)
    {
        // With no scene character matching the main character, this returns before hiding anything
        // or creating a button.
        var character = GetCharacter(mainDialogueUI.mainCharacter);
        if (character == null)
        {
            return;
        }

        // After this hide every bubble is inactive and the name memory is empty. GetCharDialogue
        // therefore returns the first pooled bubble, and each option of a set lands on that same
        // bubble.
        HideCharaDialogueUIs();

        var charDialogue = GetCharDialogue(mainDialogueUI.mainCharacter);
        mainCharacterDialogueUI = charDialogue;
        mainCharacterDialogueUI.panelFollower.SetTargetFollow(character.BubbleTalkLocation);
        // The callback captures the local bubble rather than the field, so it still clears the
        // right buttons even if OnDialogueEnd has reset the field.
        mainCharacterDialogueUI.CreateOptionButton(optionText, option, () =>
        {
            action();
            charDialogue.ClearOptionsButton();
        });
    }

    void OnDialogueEnd()
    {
        HideCharaDialogueUIs();
        if (mainCharacterDialogueUI != null)
        {
            // Detaches the follower so the released bubble stops tracking the character.
            mainCharacterDialogueUI.panelFollower.SetTargetFollow(null);
            mainCharacterDialogueUI = null;
        }

        dialogueRunning = false;
    }

    void OnLineStart()
    {
        // While lines are being skipped, the bubbles of earlier lines are left up; hiding only
        // happens on normal lines.
        if (mainDialogueUI.skipLineCount <= 0)
            HideCharaDialogueUIs();
    }

    public void SetMainCanvasLocalPosition(Vector2 targetLocalPosition)
    {
        mainPanel.localPosition = targetLocalPosition;
    }

    public void SetMainCanvasPosition(Vector2 targetPosition)
    {
        mainPanel.position = targetPosition;
    }

    /// <summary>
    /// A missing CanvasGroup on the panel makes the first call throw. The lookup is cached after
    /// that.
    /// </summary>
    public void SetDefaultDialogueContainerVisible(bool value)
    {
        if (mainPanel == null)
        {
            return;
        }

        if (mainPanelCanvasGroup == null)
        {
            mainPanelCanvasGroup = mainPanel.GetComponent<CanvasGroup>();
        }

        if (value)
        {
            mainPanelCanvasGroup.alpha = 1;
            mainPanelCanvasGroup.interactable = true;
            mainPanelCanvasGroup.blocksRaycasts = true;
        }
        else
        {
            mainPanelCanvasGroup.alpha = 0;
            mainPanelCanvasGroup.interactable = false;
            mainPanelCanvasGroup.blocksRaycasts = false;
        }
    }

    public void SetMainCanvasActive(bool value)
    {
        if (mainPanel == null)
        {
            return;
        }

        mainPanel.gameObject.SetActive(value);
    }

    bool IsDefaultDialogueContainerVisible()
    {
        if (mainPanel == null)
        {
            return false;
        }

        if (mainPanelCanvasGroup == null)
        {
            mainPanelCanvasGroup = mainPanel.GetComponent<CanvasGroup>();
        }

        // The interactable flag serves as the visibility state, since
        // SetDefaultDialogueContainerVisible writes it together with alpha and raycasts.
        return mainPanelCanvasGroup.interactable;
    }

    void OnLineStartNameAndStory(string charaName, string story)
    {
        // The talk event is raised before any routing, so it fires even when the speaker has no
        // scene character and the method returns early.
        EventManager.Instance.Raise(new CharacterTalkEvents.CharaStartTalkEvent(charaName));

        RectTransform target = null;
        // Bubble mode applies while the main panel is hidden; otherwise the line goes to the main
        // panel.
        if (!IsDefaultDialogueContainerVisible())
        {
            var character = GetCharacter(charaName);
            if (character == null)
            {
                return;
            }

            var charaDialogueUi = GetCharDialogue(charaName);
            if (charaDialogueUi != null)
            {
                // Clearing the cutscene target stops Update from moving the main panel during
                // bubble lines.
                relativeDialogueCam = null;
                targetMainDialogue = null;
                charaDialogueUi.SetBackgroundColor(character.BubbleColor);
                charaDialogueUi.panelFollower.SetTargetFollow(character.BubbleTalkLocation);
                target = charaDialogueUi.rectTransform;
                target.gameObject.SetActive(true);
                // The name stays in RunningDialogue until the bubble reports its talk finished or
                // the DialogueUI object is disabled, whichever comes first.
                mainDialogueUI.RunningDialogue.Add(charaName);
                charaDialogueUi.OnTalkFinished = () =>
                {
                    mainDialogueUI.RunningDialogue.Remove(charaName);
                    charaDialogueUi.OnTalkFinished = null;
                };
                mainDialogueUI.gameObject.OnDisableAsObservable().Subscribe(target =>
                {
                    mainDialogueUI.RunningDialogue.Remove(charaName);
                });
                charaDialogueUi.gameObject.SetActive(true);
                charaDialogueUi.SetTextContent(story);
                var fitter = charaDialogueUi.SizeFitter;
                // Toggling the fitter, running both layout passes and forcing a canvas update
                // sizes the bubble to the new text in this same frame.
                fitter.enabled = false;
                fitter.enabled = true;
                fitter.SetLayoutHorizontal();
                fitter.SetLayoutVertical();
                Canvas.ForceUpdateCanvases();
                if (charaName == mainDialogueUI.mainCharacter)
                {
                    mainCharacterDialogueUI = charaDialogueUi;
                }

                // Without a stored offset the bubble gets zero, so a pooled bubble never carries
                // an earlier speaker's offset.
                var offset = CharaTalkOffsets.FirstOrDefault(x => x.Name == charaName);
                if (offset != null)
                {
                    charaDialogueUi.Offset = offset.Offset;
                }
                else
                {
                    charaDialogueUi.Offset = Vector2.zero;
                }
            }
            else
            {
                Debug.LogError("NPC Dialogue not found! Maybe spawn it more with increase charDialogueUICount?");
            }
        }
        else
        {
            // Main panel mode. A Talk/<name> child of the active cutscene pins the panel to that
            // object through the tagged cutscene camera. If the camera is missing, the previous
            // tracking values stay. With no such child, the panel goes to the default position.
            var currentCutscene = CutsceneController.Instance.GetCurrentActiveCutscene();
            if (currentCutscene != null)
            {
                var cutsceneDialogueTarget = currentCutscene.transform.Find($"Talk/{charaName}");
                if (cutsceneDialogueTarget != null)
                {
                    var cutsceneCam = GameObject.FindGameObjectWithTag("CutsceneCamera")
                    ?.GetComponent<Camera>();
                    if (cutsceneCam != null)
                    {
                        relativeDialogueCam = cutsceneCam;
                        targetMainDialogue = cutsceneDialogueTarget;
                    }
                }
                else
                {
                    relativeDialogueCam = null;
                    targetMainDialogue = null;
                    SetMainCanvasLocalPosition(CutsceneController.Instance.defaultDialoguePosition.localPosition);
                }

                // The hide also deactivates the main panel, so an empty story leaves it hidden and
                // only a non-empty one brings it back.
                HideCharaDialogueUIs();
                if (!string.IsNullOrEmpty(story))
                {
                    SetMainCanvasActive(true);
                }
                else
                {
                    SetMainCanvasActive(false);
                }
            }
            else
            {
                HideCharaDialogueUIs();
                if (!string.IsNullOrEmpty(story))
                {
                    SetMainCanvasActive(true);
                }
                else
                {
                    SetMainCanvasActive(false);
                }

                SetMainCanvasLocalPosition(CutsceneController.Instance.defaultDialoguePosition.localPosition);
            }
            // Text, sizing and RunningDialogue tracking for the main panel are handled by
            // MainDialogueMover.
            mainDialogueMover.OnLineStartNameAndStory(charaName, story);
        }

        if (target == null)
        {
            target = mainPanel;
        }
    }

    /// <summary>
    /// Returns the bubble remembered for the name. Otherwise it takes the first inactive one,
    /// records it and renames it "&lt;name&gt;_Balloon". It returns null when every bubble is
    /// active. Follower offsets are zeroed on each call; the talk offset is applied afterwards by
    /// the caller.
    /// </summary>
    CharDialogueUI GetCharDialogue(string charaName)
    {
        CharDialogueUI allowed = null;
        if (!charaDialogueMemory.TryGetValue(charaName, out allowed))
        {
            for (int i = 0; i < CharDialogueUIs.Count; i++)
            {
                if (!CharDialogueUIs[i].gameObject.activeInHierarchy)
                {
                    allowed = CharDialogueUIs[i];
                    charaDialogueMemory.Add(charaName, allowed);
                    allowed.gameObject.name = charaName + "_Balloon";
                    break;
                }
            }
        }

        if (allowed != null)
        {
            allowed.panelFollower.WorldOffset = Vector3.zero;
            allowed.panelFollower.RectOffset = Vector2.zero;
        }

        return allowed;
    }

    /// <summary>
    /// Only active bubbles are deactivated and emptied. Clearing the memory means the next lines
    /// reassign bubbles from the start of the pool, and the main panel's text is emptied and the
    /// panel deactivated.
    /// </summary>
    public void HideCharaDialogueUIs()
    {
        for (int i = 0; i < CharDialogueUIs.Count; i++)
        {
            if (CharDialogueUIs[i].gameObject.activeInHierarchy)
            {
                CharDialogueUIs[i].gameObject.SetActive(false);
                CharDialogueUIs[i].SetTextContent("");
            }
        }
        charaDialogueMemory.Clear();
        if (mainPanel != null)
        {
            mainPanelText.text = "";
        }
        SetMainCanvasActive(false);
    }

    public CharacterTalk GetCharacter(string charaName)
    {
        // Searches every active CharacterTalk on each call and matches the GameObject name
        // ignoring case, so "ana" finds an object named "Ana". The first match wins, and null
        // means no match.
        var chars = FindObjectsOfType<CharacterTalk>();
        CharacterTalk target = null;
        for (int i = 0; i < chars.Length; i++)
        {
            if (chars[i].gameObject.name.ToLower() == charaName.ToLower())
            {
                target = chars[i];
                break;
            }
        }

        return target;
    }

    /// <summary>
    /// Only the pooled bubbles are retyped; the main panel is left alone.
    /// </summary>
    public void RetypeAllDialogues()
    {
        // Dialogue
        for (int i = 0; i < CharDialogueUIs.Count; i++)
        {
            CharDialogueUIs[i].Retype();
        }
    }
}
