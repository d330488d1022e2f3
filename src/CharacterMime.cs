/*
 * Lets a character play named animations ("mimes") started by dialogue commands, and holds the
 * character still while one plays. PlayMime finds the matching entry in ParameterNames, clears
 * every animator bool, marks that entry as animating, sets _playing and disables the controller.
 * While _playing is set, HandleInput keeps the character in the Mime movement state and the Frozen
 * condition, and UpdateAnimator pushes the bools to the animator. An additional layer replaces the
 * base animation when its Condition equals CurrentLayeredCondition, which the talk-start event
 * sets to "Talk" for this character. TriggerUnmime restores Idle and Normal and re-enables the
 * controller; the stop command, the end of a dialogue and CharacterSit all call it.
 */
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using System;
using System.Linq;
using TMPro;
using Yarn.Unity;
using SDD.Events;

public class CharacterMime : CharacterAbility
{    
    /// <summary>
    /// Raised by both PlayMime overloads before earlier mimes are cleared; CharacterSit subscribes
    /// to it.
    /// </summary>
    public _OnMime OnPlayMime;
        
    /// <summary>
    /// Raised only from TriggerUnmime, and only when the movement state is Mime or Sit.
    /// </summary>
    public _OnMime OnStopMime;
    
    /// <summary>
    /// Set by PlayMime and cleared by TriggerUnmime; HandleInput and UpdateAnimator read it through
    /// Playing.
    /// </summary>
    bool _playing = false;
    public bool Playing => this._playing;

    /// <summary>
    /// One named animation: its animator bool name, whether it is the selected mime, and the hashed
    /// id that InitializeAnimatorParameters fills in.
    /// </summary>
    [Serializable]
    public class MimeParameter
    {
        [UnityEngine.Serialization.FormerlySerializedAs("MimeAnimationParameterName")]
        public string AnimationParameterName;
        [UnityEngine.Serialization.FormerlySerializedAs("IsMiming")]
        public bool Animating;
        /// <summary>
        /// Written by RegisterAnimatorParameter, so it holds a valid id only after animator
        /// initialization.
        /// </summary>
        [HideInInspector]
        public int MimeAnimationParameter;

        /// <summary>
        /// Alternative animations for the same mime; a layer whose Condition matches
        /// CurrentLayeredCondition suppresses the base bool in UpdateAnimator.
        /// </summary>
        public List<AdditionalMimeLayer> AdditionalMimeLayers = new List<AdditionalMimeLayer>();
    }

    [Serializable]
    public class AdditionalMimeLayer
    {
        public string AnimationParameterName;
        /// <summary>
        /// Compared with == against CurrentLayeredCondition, so a match must be exact and is
        /// case-sensitive.
        /// </summary>
        public string Condition;
        public bool Animating;
        [HideInInspector]
        public int MimeAnimationParameter;
    }

    /// <summary>
    /// Set to "Talk" while this character is the current speaker, and cleared when another
    /// character starts talking or when a dialogue ends while the character is not sitting.
    /// </summary>
    public string CurrentLayeredCondition;
    /// <summary>
    /// Name of the mime chosen by the last PlayMime; UpdateAnimator can enable only the entry with
    /// this name.
    /// </summary>
    public string CurrentAnimationParameter;

    public List<MimeParameter> ParameterNames = new List<MimeParameter>();

    /// <summary>
    /// Hash id of the shared "Miming" bool, which mirrors Playing on each animator update.
    /// </summary>
    int MimingBoolParam;

    /// <summary>
    /// Fetched in Start and read in OnDialogueEnded, so the same GameObject needs a CharacterSit.
    /// </summary>
    CharacterSit characterSit;
    protected override void Start()
    { 
        base.Start();
        // The listeners are removed in OnDestroy so that the event manager stops calling into a
        // destroyed component.
        EventManager.Instance.AddListener<CharacterTalkEvents.DialogueEndEvent>(OnDialogueEnded);
        EventManager.Instance.AddListener<CharacterTalkEvents.CharaStartTalkEvent>(OnCharaStartTalked);
        characterSit = GetComponent<CharacterSit>();
    }

    private void OnDestroy() 
    {
        EventManager.Instance.RemoveListener<CharacterTalkEvents.DialogueEndEvent>(OnDialogueEnded);
        EventManager.Instance.RemoveListener<CharacterTalkEvents.CharaStartTalkEvent>(OnCharaStartTalked);
    }

    void OnCharaStartTalked(CharacterTalkEvents.CharaStartTalkEvent e)
    {
        // Finds the speaker by GameObject name, so the object must be named exactly as the
        // dialogue character is.
        if(e.CharaName == this.gameObject.name)
        {            
            this.CurrentLayeredCondition = "Talk";
        }
        else
        {
            this.CurrentLayeredCondition = string.Empty;
        }
    }

    void OnDialogueEnded(CharacterTalkEvents.DialogueEndEvent e)
    { 
        // While the character sits, the mime keeps running; CharacterSit.EndSit stops it when the
        // character stands.
        if(!characterSit.IsSitting)
        {
            this.TriggerUnmime();
            this._movement.ChangeState(CharacterStates.MovementStates.Idle);
            this.CurrentLayeredCondition = string.Empty;
        }
    }

    protected override void HandleInput()
    {
        // Applied again on each input pass so that other abilities cannot take the character out
        // of the Mime state while it plays.
        if(this.Playing)
        {
            this._movement.ChangeState(CharacterStates.MovementStates.Mime);
            this._character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Frozen);
            this._controller.SetForce(Vector2.zero);
            this._controller.GravityActive(true);
        }
    }

    /// <summary>
    /// True if any entry is flagged; PlayMime clears all entries before it flags the chosen one, so
    /// normally only that entry is set.
    /// </summary>
    public bool IsMiming()
    {
        for (int i = 0; i < this.ParameterNames.Count; i++)
        {
            if(this.ParameterNames[i].Animating)
            {
                return true;
            }
        }

        return false;
    }

    public void TriggerUnmime()
    {
        // In any other movement state the call does nothing: OnStopMime is not raised and _playing
        // stays as it is.
        if(this._movement.CurrentState == CharacterStates.MovementStates.Mime || this._movement.CurrentState == CharacterStates.MovementStates.Sit)
        {
            this.OnStopMime?.Invoke();
            this._playing = false;
            // Clears the flags and the animator bools at once, because once _playing is false
            // UpdateAnimator resets only "Miming".
            this.StopAllMimes();
            this._movement.ChangeState(CharacterStates.MovementStates.Idle);
            this._character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
            this._controller.enabled = true;
        }
    }

    /// <summary>
    /// Turns off every base bool and every layer bool in the animator right away.
    /// </summary>
    private void StopAllMimes()
    {
        for (int i = 0; i < this.ParameterNames.Count; i++)
        {
            var param = this.ParameterNames[i];
            param.Animating = false;
            _animator.UpdateAnimatorBool(param.MimeAnimationParameter, param.Animating, this._character._animatorParameters);

            for (int j = 0; j < param.AdditionalMimeLayers.Count; j++)
            {
                param.AdditionalMimeLayers[j].Animating = false;
                _animator.UpdateAnimatorBool(param.AdditionalMimeLayers[j].MimeAnimationParameter, param.AdditionalMimeLayers[j].Animating, this._character._animatorParameters);
            }
        }
    }
    
    protected override void InitializeAnimatorParameters()
    {
        // Registers the shared bool first, then each entry's bool and its layers' bools; each hash
        // is written through out into its owning object.
        this.RegisterAnimatorParameter("Miming", AnimatorControllerParameterType.Bool, out MimingBoolParam);

        for (int i = 0; i < this.ParameterNames.Count; i++)
        {
            var param = this.ParameterNames[i];
            this.RegisterAnimatorParameter(param.AnimationParameterName, AnimatorControllerParameterType.Bool, out param.MimeAnimationParameter);

            for (int j = 0; j < param.AdditionalMimeLayers.Count; j++)
            {
                var layer = param.AdditionalMimeLayers[j];
                this.RegisterAnimatorParameter(layer.AnimationParameterName, AnimatorControllerParameterType.Bool, out layer.MimeAnimationParameter);
            }
        }
    }

    public override void UpdateAnimator()
    {
        if(this.Playing)
        {
            for (int i = 0; i < this.ParameterNames.Count; i++)
            {
                var param = this.ParameterNames[i];
                // Example: with CurrentAnimationParameter "Wave" and CurrentLayeredCondition
                // "Talk", the layer of "Wave" whose Condition is "Talk" is set true and its other
                // layers false, the base "Wave" bool is forced false, and the bools of all other
                // entries are forced false.
                if (param.AnimationParameterName.Equals(this.CurrentAnimationParameter))
                {
                    bool hasOverride = false;
                    for (int j = 0; j < param.AdditionalMimeLayers.Count; j++)
                    {
                        if (param.AdditionalMimeLayers[j].Condition == this.CurrentLayeredCondition)
                        {
                            param.AdditionalMimeLayers[j].Animating = true;
                            hasOverride = true;
                        }
                        else
                        {
                            param.AdditionalMimeLayers[j].Animating = false;
                        }
                        _animator.UpdateAnimatorBool(param.AdditionalMimeLayers[j].MimeAnimationParameter, param.AdditionalMimeLayers[j].Animating, this._character._animatorParameters);
                    }

                    // A matching layer overrides the base animation, so only one of the two is
                    // shown.
                    if(hasOverride)
                    {
                        _animator.UpdateAnimatorBool(param.MimeAnimationParameter, false, this._character._animatorParameters);
                    }
                    else
                    {
                        _animator.UpdateAnimatorBool(param.MimeAnimationParameter, param.Animating, this._character._animatorParameters);
                    }

                }
                else
                {
                    _animator.UpdateAnimatorBool(param.MimeAnimationParameter, false, this._character._animatorParameters);
                }
            }
            _animator.UpdateAnimatorBool(MimingBoolParam, true, this._character._animatorParameters);
        }
        else
        {
            _animator.UpdateAnimatorBool(MimingBoolParam, false, this._character._animatorParameters);
        }
    }

    /// <summary>
    /// Callable from Yarn scripts as playAnimation; a name with no matching entry does nothing.
    /// </summary>
    [YarnCommand("playAnimation")]
    public void PlayMime(string animationParameterName)
    {
        var param = this.ParameterNames.FirstOrDefault(x => x.AnimationParameterName == animationParameterName);
        if(param != null)
        {
            this.OnPlayMime?.Invoke();
            this.StopAllMimes();
            param.Animating = true;
            this._playing = true;
            // Disabled so that the controller does not move the character during the mime;
            // TriggerUnmime enables it again.
            this._controller.enabled = false;
            this.CurrentAnimationParameter = param.AnimationParameterName;
        }
    }

    [YarnCommand("playAnimationAndTeleport")]
    public void PlayMime(string animationParameterName, string targetTeleportation)
    {
        // Looked up before the name is checked, but used only when a matching entry exists.
        var chara = GameObject.FindObjectOfType<CharTeleporter>();
        var param = this.ParameterNames.FirstOrDefault(x => x.AnimationParameterName == animationParameterName);
        if (param != null)
        {
            this.OnPlayMime?.Invoke();
            this.StopAllMimes();
            param.Animating = true;
            this._playing = true;
            this._controller.enabled = false;
            this.CurrentAnimationParameter = param.AnimationParameterName;
            // Pushes the new bools to the animator before the teleport, rather than on the next
            // animator update.
            this.UpdateAnimator();
            chara.Teleport(this.gameObject, targetTeleportation);
        }
    }

    [YarnCommand("stopPlayAnimation")]
    public void UnplayMime()
    {
        this.TriggerUnmime();
    }

    /// <summary>
    /// Signature shared by OnPlayMime and OnStopMime: no arguments and no return value.
    /// </summary>
    public delegate void _OnMime();
}
