/*
 * Starts Yarn nodes as hints whenever conditions written in word form hold while no dialogue is
 * running. The starthint and stophint commands create or update one HintModel per target node,
 * holding start and stop condition tokens. Each idle frame, Update writes the seconds since the
 * last dialogue end into $idleseconds and then checks every model. EvaluateYarnLogic turns the
 * tokens into a C# expression for the DynamicExpresso interpreter. A true start condition runs the
 * node, and models marked once are dropped after starting; a true stop condition drops the model.
 */
using DynamicExpresso;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Yarn.Unity;

public class HintRunner : MonoBehaviour
{
    [SerializeField]
    private DialogueRunner dialogueRunner;

    [SerializeField]
    private DialogueUI dialogueUI;

    [Serializable]
    public class HintModel
    {
        public bool once;
        public string targetNode;
        public List<string> runningLogic;
        public List<string> stopLogic;
    }

    /// <summary>
    /// At most one model per target node, because both commands update an existing entry before
    /// adding a new one.
    /// </summary>
    private List<HintModel> hintModels = new();

    Interpreter interpreter = new Interpreter();

    private void Start()
    {
        dialogueRunner.AddCommandHandler("starthint", StartHint);
        dialogueRunner.AddCommandHandler("stophint", StopHint);
        dialogueUI.onDialogueEnd.AddListener(OnDialogueEnd);
    }

    /// <summary>
    /// Reset only when dialogue ends, so idle time is counted from the end of the last dialogue.
    /// </summary>
    DateTime lastInteraction = DateTime.Now;

    void OnDialogueEnd()
    {
        lastInteraction = DateTime.Now;
    }

    /// <summary>
    /// Node name at index 0 and condition tokens from index 2 on; the token at index 1 is skipped.
    /// For example, Tip, X, $seen, is, 1 gives the stop logic [$seen, is, 1].
    /// </summary>
    void StopHint(string[] parameters)
    {
        List<string> logicParams = new List<string>();
        var targetNode = parameters[0];
        AddParameters(ref logicParams, 2, parameters);
        var model = hintModels.FirstOrDefault(x => x.targetNode == targetNode);
        if (model != null)
        {
            model.stopLogic = logicParams;
        }
        else
        {
            // A model created here has no start logic, so it never runs its node and is only
            // removed once its stop logic holds.
            model = new HintModel()
            {
                targetNode = targetNode,
                stopLogic = logicParams
            };
            hintModels.Add(model);
        }
    }

    void StartHint(string[] parameters)
    {
        List<string> logicParams = new List<string>();
        string targetNode;
        bool once = false;
        // With a leading "once", every position shifts by one: the node is at index 1 and the
        // tokens start at 3. Re-issuing the command replaces the start logic and once flag but
        // keeps any stop logic.
        if (parameters[0] == "once")
        {
            targetNode = parameters[1];
            AddParameters(ref logicParams, 3, parameters);
            once = true;
        }
        else
        {
            targetNode = parameters[0];
            AddParameters(ref logicParams, 2, parameters);
            once = false;
        }

        var model = hintModels.FirstOrDefault(x => x.targetNode == targetNode);
        if (model != null)
        {
            model.runningLogic = logicParams;
            model.once = once;
        }
        else
        {
            model = new HintModel()
            {
                targetNode = targetNode,
                runningLogic = logicParams,
                once = once
            };
            hintModels.Add(model);
        }
    }

    /// <summary>
    /// Appends everything from startIndex on; a start past the end adds nothing, and Update treats
    /// an empty list as no condition.
    /// </summary>
    public void AddParameters(ref List<string> paramHolders, int startIndex, string[] parameters)
    {
        for (int i = startIndex; i < parameters.Length; i++)
        {
            paramHolders.Add(parameters[i]);
        }
    }

    /// <summary>
    /// Concatenates tokens with no separating spaces except around &amp;&amp; and ||. Variables
    /// become their stored values, "is not" becomes !=, "more/less than" become &gt; and &lt;, and
    /// a lone is, not, more or less maps to ==, !, &gt; or &lt;. For example, if $idleseconds
    /// renders as 42.5, the tokens [$idleseconds, more, than, 30] become "42.5&gt;30", which is
    /// true.
    /// </summary>
    bool EvaluateYarnLogic(ref List<string> parameters)
    {
        string combinedLogic = "";
        for (int i = 0; i < parameters.Count; i++)
        {
            var yarnParamName = parameters[i];
            if (yarnParamName.StartsWith("$"))
            {
                var value = dialogueRunner.variableStorage.GetValue(yarnParamName);
                combinedLogic += value.AsString;
            }
            else if (yarnParamName == "and")
            {
                combinedLogic += " && ";
            }
            else if (yarnParamName == "or")
            {
                combinedLogic += " || ";
            }
            else if (yarnParamName == "is" && i < parameters.Count - 1 && parameters[i + 1] == "not")
            {
                combinedLogic += "!=";
                i++;
            }
            else if (yarnParamName == "more" && i < parameters.Count - 1 && parameters[i + 1] == "than")
            {
                combinedLogic += ">";
                i++;
            }
            else if (yarnParamName == "less" && i < parameters.Count - 1 && parameters[i + 1] == "than")
            {
                combinedLogic += "<";
                i++;
            }
            else
            {
                switch (yarnParamName)
                {
                    case "is":
                        combinedLogic += "==";
                        break;
                    case "not":
                        combinedLogic += "!";
                        break;
                    case "more":
                        combinedLogic += ">";
                        break;
                    case "less":
                        combinedLogic += "<";
                        break;
                    default:
                        combinedLogic += yarnParamName;
                        break;
                }
            }
        }

        var result = false;
        try
        {
           result = interpreter.Eval<bool>(combinedLogic);
        }
        catch (Exception e)
        {
            Debug.LogError($"Error evaluating: {combinedLogic}");
            Console.WriteLine(e);
            // The rethrow ends the whole Update call, so models not yet checked wait for a later
            // frame.
            throw;
        }

        return result;
    }

    void Update()
    {
        if (dialogueRunner.IsDialogueRunning == false)
        {
            // Written only while idle, so during dialogue the variable keeps its last value.
            dialogueRunner.variableStorage.SetValue("$idleseconds", (float)(DateTime.Now - lastInteraction).TotalSeconds);
            // Walking backwards lets RemoveAt drop the current entry without shifting entries
            // still to be visited.
            for (int i = hintModels.Count - 1; i >= 0; i--)
            {
                var hintModel = hintModels[i];
                if (hintModel.runningLogic != null && hintModel.runningLogic.Count > 0)
                {
                    var result = EvaluateYarnLogic(ref hintModel.runningLogic);
                    // A hint started earlier in this frame keeps the others waiting for a later one.
                    if (result == true && dialogueRunner.IsDialogueRunning == false)
                    {
                        dialogueRunner.StartDialogue(hintModel.targetNode);
                        if (hintModel.once)
                        {
                            hintModels.RemoveAt(i);
                            // Skips the stop check for a model that has just been removed.
                            continue;
                        }
                    }
                }

                if (hintModel.stopLogic != null && hintModel.stopLogic.Count > 0)
                {
                    var result = EvaluateYarnLogic(ref hintModel.stopLogic);
                    if (result == true)
                    {
                        // A repeating model that started this frame can still be removed here in
                        // the same pass.
                        hintModels.RemoveAt(i);
                    }
                }
            }
        }
    }
}
