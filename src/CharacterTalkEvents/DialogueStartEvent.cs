namespace CharacterTalkEvents
{
    using SDD.Events;

    /// <summary>
    /// Raised by LevelLoader when the main dialogue runner starts running.
    /// </summary>
    public class DialogueStartEvent : Event
    {
    }
}
