using System;
using System.Collections;
using System.Collections.Generic;
using SDD.Events;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Yarn.OptionSet;

/// <summary>
/// A speech bubble: types its line out, then calls OnTalkFinished, and holds the option buttons
/// made from its template.
/// </summary>
public class CharDialogueUI : MonoBehaviour
{
    public DialoguePanelFollower panelFollower;
    public ContentSizeFitter SizeFitter;
    [SerializeField] private TextMeshProUGUI textContent;
    [SerializeField] private Image background;
    [SerializeField] private Button optionButtonTemplate;
    [SerializeField] private float charactersPerSecond = 40f;

    public Action OnTalkFinished;

    private readonly List<Button> optionButtons = new List<Button>();
    private string currentText = "";
    private bool typingFinished = true;
    private Coroutine typing;

    public RectTransform rectTransform => GetComponent<RectTransform>();

    public Vector2 Offset
    {
        get => panelFollower.RectOffset;
        set => panelFollower.RectOffset = value;
    }

    public void SetBackgroundColor(Color color)
    {
        background.color = color;
    }

    /// <summary>
    /// An empty text is cleared at once, even on an inactive bubble, and counts as finished
    /// without raising AutoTalkLineFinishEvent.
    /// </summary>
    public void SetTextContent(string text)
    {
        currentText = text ?? "";
        if (typing != null)
        {
            StopCoroutine(typing);
            typing = null;
        }

        typingFinished = false;
        if (currentText.Length == 0)
        {
            textContent.text = "";
            typingFinished = true;
            OnTalkFinished?.Invoke();
        }
        else if (!gameObject.activeInHierarchy)
        {
            // Nothing can be typed on an inactive bubble, so the whole line shows at once.
            textContent.text = currentText;
            FinishTyping();
        }
        else
        {
            typing = StartCoroutine(TypeText());
        }
    }

    /// <summary>
    /// Types the current line again from the start if its typing was cut off, e.g. by the bubble
    /// being hidden.
    /// </summary>
    public void Retype()
    {
        if (!typingFinished && gameObject.activeInHierarchy)
        {
            SetTextContent(currentText);
        }
    }

    IEnumerator TypeText()
    {
        int shown = 0;
        float due = 0f;
        textContent.text = "";
        while (shown < currentText.Length)
        {
            yield return null;
            due += Time.deltaTime * charactersPerSecond;
            while (shown < due && shown < currentText.Length)
            {
                // A rich text tag is shown whole, never cut in half.
                int tagEnd = currentText[shown] == '<' ? currentText.IndexOf('>', shown) : -1;
                shown = tagEnd >= 0 ? tagEnd + 1 : shown + 1;
            }

            textContent.text = currentText.Substring(0, shown);
        }

        typing = null;
        FinishTyping();
    }

    void FinishTyping()
    {
        typingFinished = true;
        OnTalkFinished?.Invoke();
        EventManager.Instance.Raise(new CharacterTalkEvents.YarnUtilities.AutoTalk.AutoTalkLineFinishEvent());
    }

    protected void OnDisable()
    {
        typing = null;
    }

    public void CreateOptionButton(string text, Option option, Action action)
    {
        gameObject.SetActive(true);
        var button = Instantiate(optionButtonTemplate, optionButtonTemplate.transform.parent);
        button.gameObject.SetActive(true);
        button.GetComponentInChildren<TextMeshProUGUI>().text = text;
        button.onClick.AddListener(() => action());
        optionButtons.Add(button);
    }

    public void ClearOptionsButton()
    {
        foreach (var button in optionButtons)
        {
            Destroy(button.gameObject);
        }

        optionButtons.Clear();
    }
}
