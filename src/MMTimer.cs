/*
 * Keeps named countdown timers that Yarn dialogue can start and pause; when a timer started by a
 * command runs out, it starts another dialogue node. Start registers the commands on the
 * DialogueRunner, and they turn string arguments into StartTimer and PauseTimer calls. Update
 * counts down running timers, fires expired ones and then removes them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Yarn.Unity;

public class MMTimer : MonoBehaviour
{
    public DialogueRunner dialogueRunner;

    public List<Timer> Timers = new List<Timer>();

    /// <summary>
    /// Scratch list reused each frame, so that Timers is not changed while it is being iterated.
    /// </summary>
    private List<Timer> ToBeRemovedTimers = new List<Timer>();

    [System.Serializable]
    public class Timer 
    {
        public string Id;
        public float InitialSeconds;
        public float CurrentSeconds;

        public bool CountingDown = false;
        public UnityEvent OnTimesUp = new UnityEvent();
    }

    // Start is called before the first frame update
    public void Start()
    {
        this.dialogueRunner.AddCommandHandler("startTimer", CommandStartTimer);
        this.dialogueRunner.AddCommandHandler("pauseTimer", CommandPauseTimer);
    }

    // Update is called once per frame
    void Update()
    {
        this.ToBeRemovedTimers.Clear();
        for (int i = 0; i < this.Timers.Count; i++)
        {
            var timer = this.Timers[i];

            if (timer.CountingDown)
            {
                timer.CurrentSeconds -= Time.deltaTime;
            }
                        
            // Checked for paused timers too, so a paused timer at or below zero still fires.
            if (timer.CurrentSeconds <= 0)
            {
                timer.OnTimesUp?.Invoke();
                this.ToBeRemovedTimers.Add(timer);
            }
        }

        for (int i = 0; i < this.ToBeRemovedTimers.Count; i++)
        {
            this.Timers.Remove(this.ToBeRemovedTimers[i]);
        }
    }

    public void StartTimer(string id, string initialSeconds, UnityAction onTimesUp)
    {        
        // Looks up by id: starting an existing id again only resumes it and keeps its seconds and
        // callback.
        Timer find = this.Timers.FirstOrDefault(x => x.Id == id);
        if (find == null)
        {
            Timer timer = new Timer();
            timer.Id = id;
            timer.CountingDown = true;
            timer.OnTimesUp.AddListener(onTimesUp);
            // Parses with the current culture; on failure the value stays 0 and the timer fires on
            // the next Update.
            float.TryParse(initialSeconds, out timer.InitialSeconds);
            
            timer.CurrentSeconds = timer.InitialSeconds;
            this.Timers.Add(timer);
        }
        else
        {
            find.CountingDown = true;
        }
    }

    public void PauseTimer(string id)
    {
        Timer find = this.Timers.FirstOrDefault(x => x.Id == id);
        if(find != null)
        {
            find.CountingDown = false;
        }
    }

    /// <summary>
    /// Yarn form: startTimer id seconds node, for example "startTimer t1 30 Escape" starts node
    /// Escape after 30 seconds; fewer than three parameters throws.
    /// </summary>
    public void CommandStartTimer(string[] parameters)
    {
        // Copied into a local so that the closure keeps the node name.
        var targetNode = parameters[2];

        this.StartTimer(parameters[0], parameters[1], delegate 
        {
            this.dialogueRunner.StartDialogue(targetNode);
        });
    }

    /// <summary>
    /// Yarn form: pauseTimer id; an unknown id is ignored.
    /// </summary>
    public void CommandPauseTimer(string[] parameters)
    {
        PauseTimer(parameters[0]);
    }
}
