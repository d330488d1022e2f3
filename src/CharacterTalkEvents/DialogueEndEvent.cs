namespace CharacterTalkEvents
{
    using SDD.Events;

    /// <summary>
    /// Raised by LevelLoader when the main dialogue runner stops running.
    /// </summary>
    public class DialogueEndEvent : Event
    {
    }
}
