/*
 * Builds one Overhear panel for each Yarn node tagged overhear across yarnScripts and indexes the
 * panels by node name. Each panel shares this manager's scripts, variable storage and current
 * language. ShowTalk and HideTalk toggle a panel by node name and record whether it should be
 * visible. Every panel fades out when a main dialogue starts, and when it ends only the panels
 * marked visible fade back in and resume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Yarn.Unity;

public class OverhearManager : MonoBehaviour
{
    private static OverhearManager _instance;
    /// <summary>
    /// The first access finds the instance in the scene and caches it.
    /// </summary>
    public static OverhearManager Instance { get => _instance == null ? _instance = FindObjectOfType<OverhearManager>() : _instance; }
    [SerializeField] GameObject overhearPrefab;
    Dictionary<string, Overhear> overhears = new Dictionary<string, Overhear>();
    public List<Overhear> overhearsList = new List<Overhear>();
    public InMemoryVariableStorage variableStorage;
    public YarnProgram[] yarnScripts;

    // Start is called before the first frame update
    void Start()
    {
        for (int i = 0; i < yarnScripts.Length; i++)
        {
            // Only nodes whose tags include "overhear" get a panel; for example, two scripts
            // holding three such nodes in total create three panels.
            List<KeyValuePair<string, Yarn.Node>> nodes = yarnScripts[i].GetProgram().Nodes
                .Where(x => x.Value.Tags.Contains("overhear")).ToList();

            for (int j = 0; j < nodes.Count; j++)
            {
                var node = nodes[j];
                // Node names must be unique across all scripts. A repeated name makes
                // Dictionary.Add throw and halts the rest of Start, including the listener
                // registration.
                CreateOverhear(node.Key);
            }
        }

        SDD.Events.EventManager.Instance.AddListener<CharacterTalkEvents.DialogueStartEvent>(OnDialogueStarted);
        SDD.Events.EventManager.Instance.AddListener<CharacterTalkEvents.DialogueEndEvent>(OnDialogueEnded);
    }

    private void OnDestroy()
    {
        SDD.Events.EventManager.Instance.RemoveListener<CharacterTalkEvents.DialogueStartEvent>(OnDialogueStarted);
        SDD.Events.EventManager.Instance.RemoveListener<CharacterTalkEvents.DialogueEndEvent>(OnDialogueEnded);
    }

    private void OnDialogueEnded(CharacterTalkEvents.DialogueEndEvent e)
    {
        // WasVisible is not cleared by the hide that a main dialogue causes, so it decides which
        // panels come back.
        for (int i = 0; i < overhearsList.Count; i++)
        {
            if (overhearsList[i].WasVisible)
            {
                overhearsList[i].Show();
                overhearsList[i].ContinueDialogue();
            }
        }
    }

    private void OnDialogueStarted(CharacterTalkEvents.DialogueStartEvent e)
    {
        for (int i = 0; i < overhearsList.Count; i++)
        {
            overhearsList[i].Hide();
        }
    }

    void CreateOverhear(string key)
    {
        // The prefab must carry an Overhear whose dialogueRunner is already assigned; each panel
        // is parented under this manager.
        var overhear = GameObject.Instantiate(overhearPrefab, transform).GetComponent<Overhear>();
        overhear.dialogueRunner.yarnScripts = yarnScripts;
        overhear.dialogueRunner.variableStorage = variableStorage;
        overhear.dialogueRunner.textLanguage = I2.Loc.LocalizationManager.CurrentLanguageCode;
        overhears.Add(key, overhear);
        overhearsList.Add(overhear);
    }

    public void ShowTalk(string nodeName)
    {
        SetEnable(nodeName, true);
    }

    public void HideTalk(string nodeName)
    {
        SetEnable(nodeName, false);
    }

    private void SetEnable(string nodeName, bool isEnable)
    {
        Overhear overhear;
        // Node names with no panel are ignored.
        if (overhears.TryGetValue(nodeName, out overhear))
        {
            StartCoroutine(WaitAndSetEnable(overhear, nodeName, isEnable));
        }
    }

    IEnumerator WaitAndSetEnable(Overhear overhear, string nodeValue, bool isEnable)
    {
        if (isEnable)
        {

            overhear.Show();
            // The panel is activated and fading in, and its dialogue starts only at the end of the
            // frame.
            yield return new WaitForEndOfFrame();
            overhear.WasVisible = true;
            overhear.StartDialogue(nodeValue);
        }
        else
        {
            // Clearing WasVisible first keeps a later DialogueEndEvent from bringing this panel
            // back.
            overhear.WasVisible = false;
            overhear.Hide();
        }
    }
}
