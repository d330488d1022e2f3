using Yarn.Unity;
using UnityEngine;
using System.Text.RegularExpressions;
using SDD.Events;

public class SceneCallFlowchart : MonoBehaviour
{
    // A(2),B(3)
    private Regex regex = new Regex(@"^(([a-zA-Z0-9_]*)\,([a-zA-Z0-9_]*))$");

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Expects "from,to" made of letters, digits and underscores, with no spaces. Text that does
    /// not match yields empty names, and the event is still raised.
    /// </summary>
    public void Call(string data)
    {
        Match match = regex.Match(data);
        var from = match.Groups[2].Value;
        var to = match.Groups[3].Value;
        
        EventManager.Instance.Raise(new BlockCallEvent(from, to));
    }
}
