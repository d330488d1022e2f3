/*
 * Drives an in-game phone UI whose chat threads come from Yarn dialogue. A NewChatEvent names a
 * node, the node's first tag becomes the thread id, and a per-thread DialogueRunner cloned from a
 * prefab runs that node. AddMessage and AddReply record entries under a thread id in a reactive
 * collection: each newly added thread gets a sender button, and choosing one sets currentThread,
 * whose subscriber rebuilds the message list and the reply buttons. Message and reply text is
 * looked up by line id through the thread runner's localisation provider and stripped of its chat
 * markup by ParseChatText.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GameScripts;
using SDD.Events;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Yarn;
using Yarn.Unity;

public class CellPhone : MonoBehaviour
{
    /// <summary>
    /// A message entry stores only ids and the sender; its text is fetched again from the line id
    /// each time it is displayed.
    /// </summary>
    [Serializable]
    public class ReceivedMessage
    {
        public string MessageId;
        public string Sender;
        public string ThreadId;
    }

    /// <summary>
    /// Groups received messages and pending reply options under one thread id; threads are matched
    /// by ThreadId with FirstOrDefault, so the first thread with a given id wins.
    /// </summary>
    [Serializable]
    public class MessageThread
    {
        public string ThreadId;
        public List<ReceivedMessage> receivedMessages = new List<ReceivedMessage>();
        public List<HoldReply> HoldReplies = new List<HoldReply>();
    }
    
    /// <summary>
    /// A reply option that has not been chosen yet: LineId supplies its button text, and TargetNode
    /// is the node the main runner starts when the button is clicked.
    /// </summary>
    [Serializable]
    public class HoldReply
    {
        public string ThreadId;
        public string LineId;
        public string TargetNode;
    }
    
    public GameObject PhoneContainer;
    
    [Header("General Buttons")]
    [SerializeField] private Button mainMenuButton;
    
    [Header("Menu Icons")]
    [SerializeField] private Button messageButton;
    [SerializeField] private Button mapButton;
    
    [Header("Menu Screens")]
    [SerializeField] private RectTransform messageScreen;
    
    [Header("Menu Screens")]
    [SerializeField] private RectTransform messageSenderScreen;
    [SerializeField] private RectTransform mapScreen;
    [SerializeField] private RectTransform mainMenuScreen;
    
    [Header("Sender")]
    [SerializeField] private ContentSizeFitter messageContentSizeFitter;
    [SerializeField] private VerticalLayoutGroup messageLayoutGroup;
    [SerializeField] private PhoneMessageView phoneMessagePrefab;
    [SerializeField] private MessageSenderView messageSenderPrefab;
    
    /// <summary>
    /// Adding to this collection is what creates the thread's sender button, through the ObserveAdd
    /// subscription in Start.
    /// </summary>
    private ReactiveCollection<MessageThread> messageThreads = new ReactiveCollection<MessageThread>();
    /// <summary>
    /// Setting this redraws the message list and reply buttons for the chosen thread; null means no
    /// thread is open and nothing is drawn.
    /// </summary>
    private ReactiveProperty<MessageThread> currentThread = new ReactiveProperty<MessageThread>();

    /// <summary>
    /// One DialogueRunner per thread id, created on first use and reused afterwards.
    /// </summary>
    private Dictionary<string, DialogueRunner> threadChatRunners = new Dictionary<string, DialogueRunner>();
    private CompositeDisposable disposables = new CompositeDisposable();

    /// <summary>
    /// Fixed pool of reply buttons; an inactive button counts as free, so at most
    /// optionButtons.Count replies can show at once.
    /// </summary>
    public List<UnityEngine.UI.Button> optionButtons;
    
    private bool waitingForOptionSelection = false;
    
    public Action<int> currentOptionSelectionHandler;

    private int itMessage;

    public List<PhoneMessageView> phoneMessageViews = new List<PhoneMessageView>();

    [SerializeField] private DialogueRunner subDialogueRunnerPrefab;
    [SerializeField] private DialogueRunner mainDialogueRunner;
    
    private void Start()
    {
        // Clones are instantiated next to these templates under the same parent; hiding the
        // templates keeps them out of the lists while each clone is activated on its own.
        phoneMessagePrefab.gameObject.SetActive(false);
        messageSenderPrefab.gameObject.SetActive(false);

        EventManager.Instance.AddListener<CellPhoneEvents.NewChatEvent>(OnNewChatReceived);
        
        messageButton.onClick.AddListener(MessageButton_OnClick);
        mapButton.onClick.AddListener(MapButton_OnClick);
        mainMenuButton.onClick.AddListener(MainMenuButton_OnClick);
        
        // ObserveAdd fires only when a thread is added, so a thread gets one sender button however
        // many messages arrive later.
        messageThreads.ObserveAdd().Subscribe(messageThread =>
        {
            AddMessageThreadView(messageThread.Value);
        }).AddTo(disposables);

        // The subscriber also receives the initial null value at subscription, which the null
        // check ignores.
        currentThread.Subscribe((MessageThread messageThread) =>
        {
            // if currentThread is not null , we will show all messages of that thread.
            if (messageThread != null)
            {
                ShowAllMessagesView(messageThread);
                // Replies are hidden before redrawing so that buttons held by the previously open
                // thread are freed before this thread's hold replies claim them.
                HideReplies();
                // after showing all messages, we show all replies in that thread.
                if (messageThread.HoldReplies.Count > 0)
                {
                    for (int i = 0; i < messageThread.HoldReplies.Count; i++)
                    {
                        ShowReplyView(messageThread.HoldReplies[i]);
                    }
                }
            }
        });
    }

    private void MainMenuButton_OnClick()
    {
        messageScreen.gameObject.SetActive(false);
        mapScreen.gameObject.SetActive(false);
        mainMenuScreen.gameObject.SetActive(true);
    }
    
    private void MapButton_OnClick()
    {
        messageScreen.gameObject.SetActive(false);
        mapScreen.gameObject.SetActive(true);
        mainMenuScreen.gameObject.SetActive(false);
    }

    private void MessageButton_OnClick()
    {
        messageSenderScreen.gameObject.SetActive(true);
        messageScreen.gameObject.SetActive(false);
        mapScreen.gameObject.SetActive(false);
        mainMenuScreen.gameObject.SetActive(false);
    }

    /// <summary>
    /// Reached from a thread's sender button after currentThread has been set, swapping the thread
    /// list for the message screen.
    /// </summary>
    private void MessageThreadButton_OnClick()
    {
        messageSenderScreen.gameObject.SetActive(false);
        messageScreen.gameObject.SetActive(true);
        mapScreen.gameObject.SetActive(false);
        mainMenuScreen.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // Pairs with the AddListener in Start; disposing also ends the ObserveAdd subscription.
        EventManager.Instance.RemoveListener<CellPhoneEvents.NewChatEvent>(OnNewChatReceived);

        disposables.Dispose();
    }

    /// <summary>
    /// The node must carry at least one tag, since First throws on an empty sequence; that first
    /// tag picks the runner, so nodes sharing a first tag share one runner.
    /// </summary>
    private void OnNewChatReceived(CellPhoneEvents.NewChatEvent e)
    {
        // Get from custom tags
        var threadId = subDialogueRunnerPrefab.Dialogue.GetTagsForNode(e.ChatNode).First();
        var threadRunner = GetOrCreateChatThreadRunner(threadId);
        
        // StartDialogue is deferred through WaitAndRun to the end of the current frame instead of
        // running inside the event handler.
        StartCoroutine(WaitAndRun(() =>
        {
            threadRunner.StartDialogue(e.ChatNode);
        }));
    }
    
    IEnumerator WaitAndRun(Action doing)
    {
        yield return new WaitForEndOfFrame();
        doing?.Invoke();
    }

    /// <summary>
    /// Appends to an existing thread or creates one; a new thread enters the collection only after
    /// the message is stored in it, so its sender button is created with the message already
    /// present. ShowMessageView then draws the message only if that thread is open.
    /// </summary>
    public void AddMessage(string sender, string threadId, string text, string messageId)
    {
        var targetMessage = new ReceivedMessage()
        {
            Sender = sender,
            ThreadId = threadId,
            MessageId = messageId
        };
        var messageThread = messageThreads.FirstOrDefault(x => x.ThreadId == threadId);
        if (messageThread != null)
        {
            messageThread.receivedMessages.Add(targetMessage);
        }
        else
        {
            var newMessageThread = CreateMessageThread(threadId);
            newMessageThread.receivedMessages.Add(targetMessage);
            messageThreads.Add(newMessageThread);
        }
        ShowMessageView(targetMessage);
    }

    private MessageThread CreateMessageThread(string threadId)
    {
        var newMessageThread = new MessageThread()
        {
            ThreadId = threadId
        };
        return newMessageThread;
    }

    /// <summary>
    /// A reply for an unknown thread creates that thread with no messages, which also gives it a
    /// sender button.
    /// </summary>
    public void AddReply(string threadId, string text, string targetNode, string lineId)
    {
        var messageThread = messageThreads.FirstOrDefault(x => x.ThreadId == threadId);
        
        // create new thread if not found similar message thread id
        if (messageThread == null)
        {
            messageThread = CreateMessageThread(threadId);
            messageThreads.Add(messageThread);
        }

        var holdReply = new HoldReply()
        {
            ThreadId = threadId,
            LineId = lineId,
            TargetNode = targetNode
        };
        
        // if this thread is open, show the reply now; it is kept on hold either way
        if (currentThread.Value != null && currentThread.Value.ThreadId == threadId)
        {
            ShowReplyView(holdReply);
        }

        // Held replies are redrawn each time the thread is reopened and are cleared only when one
        // of them is clicked.
        messageThread.HoldReplies.Add(holdReply);
    }

    /// <summary>
    /// The chat pattern is tried first, anywhere in the text: "📱 Ann: hi there" yields "hi there",
    /// the part after the colon and one optional space. A reply line such as "📱 reply (Sure)(x)"
    /// yields "Sure", the first parenthesised part; text matching neither pattern yields null.
    /// </summary>
    private string ParseChatText(string text)
    {
        Debug.Log("Text:" + text);
        // Emoji Parsing
        var chatPattern = @"(?:📱)(?: *)(\w*)(?: *)(?::)(?: ?)(.*)";
        var replyPattern = @"(?:📱)(?: *)(?:\breply\b)(?: *)(?:\()(.*)(?:\))(?: *)(?:\()(.*)(?:\))";
        if (Regex.IsMatch(text, chatPattern))
        {
            return Regex.Match(text,chatPattern).Groups[2].Value;
        }else if (Regex.IsMatch(text, replyPattern))
        {
            return Regex.Match(text,replyPattern).Groups[1].Value;
        }
        
        return null;
    }

    private void AddMessageThreadView(MessageThread messageThread)
    {
        // Each sender button is cloned beside the template and labelled with the thread id; its
        // click handler captures this thread object.
        var go = UnityEngine.Object.Instantiate(messageSenderPrefab.gameObject, messageSenderPrefab.transform.parent);
        go.SetActive(true);

        var messageSender = go.GetComponent<MessageSenderView>();
        messageSender.SetData(messageThread.ThreadId, "");
        messageSender.MessageButton.onClick.AddListener(() =>
        {
            currentThread.Value = messageThread;
            MessageThreadButton_OnClick();
        });
    }

    /// <summary>
    /// Destroys every current message view, then redraws the thread's messages in stored order;
    /// each one goes through ShowMessageView, which checks again that the thread is the open one.
    /// </summary>
    private void ShowAllMessagesView(MessageThread messageThread)
    {
        for (int i = 0; i < phoneMessageViews.Count; i++)
        {
            Destroy(phoneMessageViews[i].gameObject);
        }
        phoneMessageViews.Clear();
        foreach (var receivedMessage in messageThread.receivedMessages)
        {
            ShowMessageView(receivedMessage);
        }
    }
    /// <summary>
    /// Clones the runner prefab under the same parent and names the clone after the thread id
    /// before caching it.
    /// </summary>
    private DialogueRunner GetOrCreateChatThreadRunner(string threadId)
    {
        DialogueRunner runner = null;
        if (!threadChatRunners.TryGetValue(threadId, out runner))
        {
            var dialogueRunner = Instantiate(subDialogueRunnerPrefab, subDialogueRunnerPrefab.transform.parent);
            dialogueRunner.name = threadId;
            runner = dialogueRunner.GetComponent<DialogueRunner>();
            threadChatRunners.Add(threadId, runner);
        }

        return runner;
    }

    /// <summary>
    /// A message whose thread is not in the collection still gets a runner but is never shown. The
    /// text comes from the line id, with no substitutions, through the runner cast to
    /// ILineLocalisationProvider.
    /// </summary>
    private void ShowMessageView(ReceivedMessage message)
    {
        var messageThread = messageThreads.FirstOrDefault(x => x.ThreadId == message.ThreadId);
        var threadRunner = GetOrCreateChatThreadRunner(message.ThreadId);
        if (messageThread != null)
        {
            Yarn.Line line = new Line()
            {
                ID = message.MessageId,
                Substitutions = new string[]{}
            };
            string chatText = ((ILineLocalisationProvider)threadRunner).GetLocalisedTextForLine(line);
            StartCoroutine(IEShowMessage(messageThread, message, chatText));
        }
    }

    /// <summary>
    /// Runs through in its first step, before the yield; the view is created only if the message's
    /// thread is the open one, so messages for other threads are stored now and drawn later by
    /// ShowAllMessagesView.
    /// </summary>
    IEnumerator IEShowMessage(MessageThread sourceThread, ReceivedMessage message, string chatText)
    {

        var text = ParseChatText(chatText);

        if (currentThread.Value != null && currentThread.Value.ThreadId == sourceThread.ThreadId)
        {
            var phoneMessageViewObject = Instantiate(phoneMessagePrefab.gameObject, phoneMessagePrefab.transform.parent);
            var phoneMessageView = phoneMessageViewObject.GetComponent<PhoneMessageView>();
            phoneMessageViews.Add(phoneMessageView);
            phoneMessageView.SetData(message.Sender, text);
            phoneMessageViewObject.SetActive(true);
        }

        yield return null;
    }

    /// <summary>
    /// Claims the first inactive option button; if every button is already active, this reply gets
    /// no button for now but stays in HoldReplies.
    /// </summary>
    private void ShowReplyView(HoldReply holdReply)
    {
        Line line = new Line()
        {
            ID = holdReply.LineId,
            Substitutions = new string[]{}
        };
        var threadRunner = GetOrCreateChatThreadRunner(holdReply.ThreadId);
        string text = ((ILineLocalisationProvider)threadRunner).GetLocalisedTextForLine(line);
        text = ParseChatText(text);

        for (int i = 0; i < optionButtons.Count; i++)
        {
            var optionButton = optionButtons[i];
            if (!optionButton.gameObject.activeSelf)
            {
                optionButton.gameObject.SetActive(true);
                var myButtonText = optionButton.GetComponentInChildren<TextMeshProUGUI>();
                if (myButtonText != null)
                    myButtonText.text = text;
                // Buttons are reused across threads and redraws, so old listeners must be removed;
                // otherwise one click would also fire the handlers of earlier replies.
                optionButton.onClick.RemoveAllListeners();
                // Clicking a reply starts its TargetNode on the main runner, hides all reply
                // buttons and clears every held reply of that thread, so the other choices are
                // dropped as well.
                optionButton.onClick.AddListener(() =>
                {
                    var runner = mainDialogueRunner;
                    runner.StartDialogue(holdReply.TargetNode);
                    HideReplies();
                    var myThread = messageThreads.FirstOrDefault(x => x.ThreadId == holdReply.ThreadId);
                    if (myThread != null)
                    {
                        myThread.HoldReplies.Clear();
                    }
                });
                break;
            }
        }
    }

    public void HideReplies()
    {
        foreach (var optionButton in optionButtons)
        {
            optionButton.gameObject.SetActive(false);
        }
    }
    #region UTILITIES

    /// <summary>
    /// Forces the message list's layout group, size fitter and canvases to recompute immediately
    /// rather than at the next layout pass.
    /// </summary>
    private void UpdateMessageView()
    {
        messageLayoutGroup.CalculateLayoutInputVertical();
        messageLayoutGroup.SetLayoutVertical();
        messageContentSizeFitter.SetLayoutVertical();
        Canvas.ForceUpdateCanvases();
    }

    #endregion

    /// <summary>
    /// Every time the phone is opened, the Yarn variable $check_phone is set to 1; closing it
    /// changes no variable.
    /// </summary>
    public void ToggleShowPhone()
    {
        if (PhoneContainer.gameObject.activeInHierarchy)
        {
            PhoneContainer.SetActive(false);
        }
        else
        {
            PhoneContainer.SetActive(true);
            mainDialogueRunner.variableStorage.SetValue("$check_phone", 1);
        }
    }
}
