namespace CharacterTalkEvents
{
    using SDD.Events;

    public class CharaStartTalkEvent : Event
    {
        public string CharaName;

        public CharaStartTalkEvent(string charaName)
        {
            CharaName = charaName;
        }
    }
}
