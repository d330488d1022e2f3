namespace GameScripts
{
    using TMPro;
    using UnityEngine;

    /// <summary>
    /// One message bubble in an open phone thread.
    /// </summary>
    public class PhoneMessageView : MonoBehaviour
    {
        public TextMeshProUGUI SenderText;
        public TextMeshProUGUI MessageText;

        public void SetData(string sender, string text)
        {
            SenderText.text = sender;
            MessageText.text = text;
        }
    }
}
