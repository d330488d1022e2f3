namespace CharacterTalkEvents
{
    using SDD.Events;

    public class NotifyLineCompleteEvent : Event
    {
    }
}
