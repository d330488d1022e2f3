using SDD.Events;

/// <summary>
/// Carries the two block names of SceneCallFlowchart.Call("from,to").
/// </summary>
public class BlockCallEvent : Event
{
    public string From;

    public string To;

    public BlockCallEvent(string from, string to)
    {
        From = from;
        To = to;
    }
}
