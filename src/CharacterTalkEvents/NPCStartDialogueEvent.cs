namespace CharacterTalkEvents
{
    using SDD.Events;

    /// <summary>
    /// Asks LevelLoader to start the main dialogue at Node.
    /// </summary>
    public class NPCStartDialogueEvent : Event
    {
        public string Node;

        public NPCStartDialogueEvent(string node)
        {
            Node = node;
        }
    }
}
