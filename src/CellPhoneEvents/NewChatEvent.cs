namespace CellPhoneEvents
{
    using SDD.Events;

    public class NewChatEvent : Event
    {
        public string ChatNode;

        public NewChatEvent(string chatNode)
        {
            ChatNode = chatNode;
        }
    }
}
