/*
 * Drives a visual-novel character from Yarn commands: moving it to a named object with a linear
 * tween, flipping it by negating its starting x scale, toggling its sprite, and setting animator
 * bools. PlayAnimation makes the named parameter the only one on, and within it turns on the
 * layers whose Condition matches CurrentLayeredCondition in place of the base bool. On each
 * talk-start event the mover sets its condition to "Talk" if the speaker name equals its object
 * name, or clears it, then replays its last animation; dialogue end clears that animation.
 */
using DG.Tweening;
using SDD.Events;
using System.Collections.Generic;
using UnityEngine;
using Yarn.Unity;

public class VNObjectMover : MonoBehaviour
{
    public bool IsActive
    {
        get
        {
            // Reports the sprite child, not this object, so a mover whose sprite is hidden counts
            // as inactive even while this object stays active.
            return Sprite.activeInHierarchy;
        }
    }
    [Header("Animation")]
    public List<MimeParameter> ParameterNames = new List<MimeParameter>();
    /// <summary>
    /// Compared with each AdditionalMimeLayer.Condition in PlayAnimation; set to "Talk" or empty by
    /// the talk-start event.
    /// </summary>
    public string CurrentLayeredCondition;
    [SerializeField]
    private GameObject Sprite;

    private Vector3 initialLocalScale;

    Animator animator;
    string lastTriggeredAnimation;
    void Start()
    {
        // Captured once here; Face and FaceTo always build the scale from it, so repeated flips
        // never compound.
        initialLocalScale = this.transform.localScale;
        this.animator = Sprite.GetComponent<Animator>();

        EventManager.Instance.AddListener<CharacterTalkEvents.DialogueEndEvent>(OnDialogueEnded);
        EventManager.Instance.AddListener<CharacterTalkEvents.CharaStartTalkEvent>(OnCharaStartTalked);
    }

    private void OnDestroy()
    {
        EventManager.Instance.RemoveListener<CharacterTalkEvents.DialogueEndEvent>(OnDialogueEnded);
        EventManager.Instance.RemoveListener<CharacterTalkEvents.CharaStartTalkEvent>(OnCharaStartTalked);
    }

    private void OnDialogueEnded(CharacterTalkEvents.DialogueEndEvent e)
    {
        // Empty, unlike null, still passes the checks in OnCharaStartTalked, so the next talk
        // event calls PlayAnimation with "", which matches no parameter unless one is named "" and
        // so sets every bool false.
        lastTriggeredAnimation = string.Empty;
    }

    private void OnCharaStartTalked(CharacterTalkEvents.CharaStartTalkEvent e)
    {
        if (e.CharaName == gameObject.name)
        {
            CurrentLayeredCondition = "Talk";
            // Starts null, so before any playAnimation command a talk event changes only the
            // condition.
            if (lastTriggeredAnimation != null)
            {
                PlayAnimation(lastTriggeredAnimation);
            }

        }
        else
        {
            CurrentLayeredCondition = string.Empty;
            if (lastTriggeredAnimation != null)
            {
                PlayAnimation(lastTriggeredAnimation);
            }
        }
    }
    void Update()
    {
        
    }


    /// <summary>
    /// キャラクターを移動させる　Yarnから呼び出す用
    /// </summary>
    /// <param name="destinationName">目的地のオブジェクト名</param>
    /// <param name="duration">実行時間</param>
    [YarnCommand("move")]
    public void Move(string destinationName, string duration)
    {
        var obj = GameObject.Find(destinationName);
        if (obj != null)
        {
            float durat;
            // If duration does not parse, durat is 0 and the move ends at once; "1.5" gives a 1.5
            // second tween.
            float.TryParse(duration, out durat);
            transform.DOMove(obj.transform.position, durat).SetEase(Ease.Linear);
        }
    }

    /// <summary>
    /// キャラクターを移動させる　Yarnから呼び出す用
    /// </summary>
    /// <param name="destinationName">目的地のオブジェクト名</param>
    /// <param name="isActive">移動完了後のキャラクターの有効状態</param>
    /// <param name="duration">実行時間</param>
    [YarnCommand("moveAndSetActive")]
    public void Move(string destinationName, string isActive, string duration)
    {
        var obj = GameObject.Find(destinationName);
        if (obj != null)
        {
            float durat;
            float.TryParse(duration, out durat);
            // The active state is applied only in OnComplete, after the character arrives.
            transform.DOMove(obj.transform.position, durat).SetEase(Ease.Linear).OnComplete(
                () =>
                {
                    SetActive(isActive);
                }
            );
        }
    }
    /// <summary>
    /// キャラクターを左右に反転させる
    /// </summary>
    [YarnCommand("face")]
    public void Face(string face)
    {
        // Any other value, in any letter case, leaves the scale as it is.
        if (face.ToLower() == "left")
        {
            this.transform.localScale = new Vector3(-initialLocalScale.x, initialLocalScale.y, initialLocalScale.z);
        }
        else if (face.ToLower() == "right")
        {
            this.transform.localScale = new Vector3(initialLocalScale.x, initialLocalScale.y, initialLocalScale.z);
        }
    }


    [YarnCommand("faceTo")]
    public void FaceTo(string targetObjectName)
    {
        var obj = GameObject.Find(targetObjectName);
        if (obj == null)
        {
            return;
        }
        // When both x positions are equal, neither branch runs and the facing is kept.
        if (obj.transform.position.x < transform.position.x)
        {
            this.transform.localScale = new Vector3(-initialLocalScale.x, initialLocalScale.y, initialLocalScale.z);
        }
        else if (obj.transform.position.x > transform.position.x)
        {
            this.transform.localScale = new Vector3(initialLocalScale.x, initialLocalScale.y, initialLocalScale.z);
        }

    }

    [YarnCommand("setActive")]
    public void SetActive(string active)
    {
        if (Sprite != null)
        {
            bool act;
            // Text that bool.TryParse rejects, such as "yes", gives false and hides the sprite.
            bool.TryParse(active, out act);
            Sprite.SetActive(act);
        }
    }

    public void SetActive(bool active)
    {
        if (Sprite != null)
        {
            Sprite.SetActive(active);
        }
    }

    [YarnCommand("playAnimation")]
    public void PlayAnimation(string boolTrigger)
    {
        if (animator != null)
        {
            for (int i = 0; i < this.ParameterNames.Count; i++)
            {
                // With parameters Idle and Wave, playAnimation Wave turns Wave on and Idle off,
                // and clears every layer bool under Idle.
                if (this.ParameterNames[i].AnimationParameterName == boolTrigger)
                {
                    this.lastTriggeredAnimation = boolTrigger;
                    ParameterNames[i].Animating = true;
                    var hasOtherConditionAnimation = false;
                    for (int j = 0; j < this.ParameterNames[i].AdditionalMimeLayers.Count; j++)
                    {
                        if (CurrentLayeredCondition == this.ParameterNames[i].AdditionalMimeLayers[j].Condition)
                        {
                            this.ParameterNames[i].AdditionalMimeLayers[j].Animating = true;
                            hasOtherConditionAnimation = true;
                        }
                        else
                        {
                            this.ParameterNames[i].AdditionalMimeLayers[j].Animating = false;
                        }
                        animator.SetBool(this.ParameterNames[i].AdditionalMimeLayers[j].AnimationParameterName, this.ParameterNames[i].AdditionalMimeLayers[j].Animating);
                    }
                    // A matching layer replaces the base animation, so the base bool goes false
                    // and only the layer's bool stays true.
                    if (hasOtherConditionAnimation)
                    {
                        animator.SetBool(this.ParameterNames[i].AnimationParameterName, false);
                    }
                    else
                    {
                        animator.SetBool(this.ParameterNames[i].AnimationParameterName, true);
                    }
                }
                else
                {
                    ParameterNames[i].Animating = false;
                    animator.SetBool(this.ParameterNames[i].AnimationParameterName, false);
                    for (int j = 0; j < this.ParameterNames[i].AdditionalMimeLayers.Count; j++)
                    {
                        this.ParameterNames[i].AdditionalMimeLayers[j].Animating = false;
                        animator.SetBool(this.ParameterNames[i].AdditionalMimeLayers[j].AnimationParameterName, this.ParameterNames[i].AdditionalMimeLayers[j].Animating);
                    }
                }
            }
        }
    }

    [System.Serializable]
    public class MimeParameter
    {
        public string AnimationParameterName;
        public bool Animating;
        [HideInInspector]
        public int MimeAnimationParameter;
        public List<AdditionalMimeLayer> AdditionalMimeLayers = new List<AdditionalMimeLayer>();
    }

    [System.Serializable]
    public class AdditionalMimeLayer
    {
        public string AnimationParameterName;
        public string Condition;
        public bool Animating;
        [HideInInspector]
        public int MimeAnimationParameter;
    }
}
