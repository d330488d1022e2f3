namespace HintEvents
{
    using SDD.Events;

    public class ShowHint : Event
    {
        public string Text;

        public ShowHint(string text)
        {
            Text = text;
        }
    }
}
