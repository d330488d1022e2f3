namespace GameScripts
{
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// One entry of the phone's thread list; CellPhone opens the thread from MessageButton.
    /// </summary>
    public class MessageSenderView : MonoBehaviour
    {
        public Button MessageButton;
        public TextMeshProUGUI SenderText;
        public TextMeshProUGUI MessageText;

        public void SetData(string sender, string text)
        {
            SenderText.text = sender;
            MessageText.text = text;
        }
    }
}
