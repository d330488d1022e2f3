namespace CharacterTalkEvents.YarnUtilities
{
    using SDD.Events;

    public static class AutoTalk
    {
        /// <summary>
        /// Raised when a dialogue bubble or the main panel has finished typing a non-empty line.
        /// </summary>
        public class AutoTalkLineFinishEvent : Event
        {
        }
    }
}
