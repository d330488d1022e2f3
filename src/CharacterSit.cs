/*
 * Lets the character sit on chairs it overlaps. The trigger callbacks track colliders tagged
 * "Chair" and block jumping while any is in range. Pressing jump then starts sitting: this freezes
 * and disables the controller, notifies each chair's MMChair and tweens the character onto the
 * first chair. Pressing jump again, horizontal input or the Yarn standUp command ends sitting, and
 * if a mime is playing, CharacterMime.TriggerUnmime is called. Input is ignored while a dialogue
 * runs.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using UnityEngine;
using Yarn.Unity;

public class CharacterSit : CharacterAbility
{
    private bool isSitting = false;

    /// <summary>
    /// Chair triggers overlapped right now, held without duplicates; the first one is the target
    /// for sitting.
    /// </summary>
    private List<Collider2D> chairColliders = new List<Collider2D>();

    protected const string _sitAnimationParameterName = "Sit";

    protected int _sitAnimationParameter;
    public bool IsSitting => this.isSitting;

    BoxCollider2D _boxCollider;

    CharacterJump _characterJump;

    LevelLoader levelLoader;

    CharacterMime _characterMime;

    protected override void Initialization()
    {
        base.Initialization();
        // Needs a CharacterMime on the same object; EndSit and UpdateAnimator use it as well.
        _characterMime = base.GetComponent<CharacterMime>();
        _characterMime.OnPlayMime += OnPlayMime;
        this._characterJump = this.GetComponent<CharacterJump>();

        levelLoader = FindObjectOfType<LevelLoader>();
    }

    void OnPlayMime()
    {
    }

    protected override void Start()
    {
        base.Start();
        _boxCollider = gameObject.GetComponent<BoxCollider2D>();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Chair") && !chairColliders.Contains(other))
        {
            chairColliders.Add(other);
        }

        // Evaluated again on every trigger event, including events from colliders that are not
        // chairs.
        CheckNoChairs();
    }

    void CheckNoChairs()
    {
        if(this.chairColliders.Count > 0)
        {
            // Jumping is disabled near a chair because the same button starts sitting.
            if (this._characterJump != null)
            {
                this._characterJump.AbilityPermitted = false;
            }
        }
        else
        {
            if(this._characterJump != null)
            {
                this._characterJump.AbilityPermitted = true;
            }
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Chair") && chairColliders.Contains(other))
        {
            chairColliders.Remove(other);
        }
        CheckNoChairs();
    }

    protected override void HandleInput()
    {        
        if(this.IsTalking())
        {
            return;
        }

        
        // A single press toggles: it stands the character up if it is sitting, and otherwise sits
        // only when a chair is in range.
        if (this._inputManager.JumpButton.State.CurrentState == MoreMountains.Tools.MMInput.ButtonStates.ButtonDown)
        {
            if(!this.isSitting)
            {                
                if(this.chairColliders.Count > 0)
                {
                    this.StartSit();
                }
            }
            else
            {
                // Enabled explicitly because the chair is still overlapped and CheckNoChairs would
                // otherwise keep jumping off.
                if (this._characterJump != null)
                {
                    this._characterJump.AbilityPermitted = true;
                }

                this.EndSit();
            }
        }

        if(this.isSitting)
        {
            // Any non-zero horizontal input stands the character up; it is checked after the
            // button, so holding a direction ends in the same pass a sit that has just started.
            if(this._inputManager.PrimaryMovement.x > 0 || this._inputManager.PrimaryMovement.x < 0)
            {
                this.EndSit();
            }
        }
    }

    /// <summary>
    /// Precondition: chairColliders must not be empty, since index 0 is read; HandleInput checks
    /// this.
    /// </summary>
    public void StartSit()
    {
        Debug.Log("START SIT");

        this.isSitting = true;
        this._movement.ChangeState(CharacterStates.MovementStates.Sit);
        this._character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Frozen);
        this._controller.SetForce(Vector2.zero);
        this._controller.GravityActive(false);
        this._controller.enabled = false;

        for (int i = 0; i < this.chairColliders.Count; i++)
        {
            chairColliders[i].GetComponent<MMChair>().StartSit();
        }

        Vector3 pos = this.chairColliders[0].transform.position;
        // Example: with the chair at (3, 1) and the character at z = 0, the character tweens to
        // (3, 1, 0) over 0.5 seconds.
        this.transform.DOMove(new Vector3(pos.x, pos.y, this.transform.position.z), 0.5f);
    }

    [YarnCommand("standUp")]
    public void EndSit()
    {
        Debug.Log("STAND UP");

        this.isSitting = false;
        this._controller.SetForce(Vector2.zero);
        this._controller.GravityActive(true);
        this._controller.enabled = true;

        for (int i = 0; i < this.chairColliders.Count; i++)
        {
            chairColliders[i].GetComponent<MMChair>().EndSit();
        }

        // The condition stays Frozen while a dialogue runs.
        if(!this.IsTalking())
        {
            this._character.ConditionState.ChangeState(CharacterStates.CharacterConditions.Normal);
        }

        // When a mime plays, TriggerUnmime sets Idle itself, because the movement state is still
        // Sit or Mime.
        if(this._characterMime.IsMiming())
        {
            this._characterMime.TriggerUnmime();
        }
        else
        {
            this._movement.ChangeState(CharacterStates.MovementStates.Idle);
        }
        
    }

    protected override void InitializeAnimatorParameters()
    {
        this.RegisterAnimatorParameter(_sitAnimationParameterName, AnimatorControllerParameterType.Bool, out this._sitAnimationParameter);
    }

    public override void UpdateAnimator()
    {        
        // The sit bool is left alone while a mime plays, so it does not compete with the mime
        // animation.
        if(!this._characterMime.IsMiming())
        {
            this._animator.UpdateAnimatorBool(this._sitAnimationParameter, this.IsSitting, this._character._animatorParameters);
        }
    }

    /// <summary>
    /// Finds the LevelLoader lazily, so the check works even if none existed when Initialization
    /// ran; returns false while none is present.
    /// </summary>
    bool IsTalking()
    {
        if(this.levelLoader == null)
        {
            this.levelLoader = FindObjectOfType<LevelLoader>();
        }

        return this.levelLoader != null && levelLoader.IsDialogRunning;
    }
}
