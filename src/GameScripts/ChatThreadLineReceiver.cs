namespace GameScripts
{
    using System.Text.RegularExpressions;
    using UnityEngine;
    using Yarn;
    using Yarn.Unity;

    /// <summary>
    /// Sits beside a chat thread's DialogueRunner (the object named after the thread) and turns
    /// its lines into phone content: "📱 Name: text" becomes a message, "📱 reply (text)(Node)" a
    /// reply button. Every line is then completed, so the thread runs on by itself.
    /// </summary>
    public class ChatThreadLineReceiver : MonoBehaviour
    {
        // The same patterns as CellPhone.ParseChatText.
        private const string ChatPattern = @"(?:📱)(?: *)(\w*)(?: *)(?::)(?: ?)(.*)";
        private const string ReplyPattern = @"(?:📱)(?: *)(?:\breply\b)(?: *)(?:\()(.*)(?:\))(?: *)(?:\()(.*)(?:\))";

        [SerializeField] private CellPhone cellPhone;

        private void Awake()
        {
            if (cellPhone == null)
            {
                cellPhone = FindObjectOfType<CellPhone>();
            }

            var runner = GetComponent<DialogueRunner>();
            // The listener captures the runner, so a copy of this object never inherits it and
            // each copy listens once, to its own runner.
            runner.dialogueUI.onLineStartData.AddListener((line, provider) => OnLineStartData(runner, line, provider));
        }

        private void OnLineStartData(DialogueRunner runner, Line line, ILineLocalisationProvider provider)
        {
            var text = provider.GetLocalisedTextForLine(line) ?? "";
            var threadId = runner.gameObject.name;
            var chat = Regex.Match(text, ChatPattern);
            var reply = Regex.Match(text, ReplyPattern);
            if (chat.Success)
            {
                cellPhone.AddMessage(chat.Groups[1].Value, threadId, chat.Groups[2].Value, line.ID);
            }
            else if (reply.Success)
            {
                cellPhone.AddReply(threadId, reply.Groups[1].Value, reply.Groups[2].Value, line.ID);
            }

            runner.dialogueUI.MarkLineComplete();
        }
    }
}
