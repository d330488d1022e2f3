// Stand-in for the Corgi Engine's Character, its abilities, states, controller and animator helper (MoreMountains.CorgiEngine).
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    // In this namespace rather than MoreMountains.Tools: CharacterSit calls it importing only MoreMountains.CorgiEngine.
    public static class MMAnimatorExtensions
    {
        public static bool UpdateAnimatorBool(this Animator animator, int parameter, bool value, HashSet<int> parameterList)
        {
            if (!parameterList.Contains(parameter)) return false;
            animator.SetBool(parameter, value);
            return true;
        }
    }

    public class CharacterStates
    {
        public enum MovementStates { Idle, Walking, Jumping, Mime, Sit }
        public enum CharacterConditions { Normal, Frozen }
    }

    public class Character : MonoBehaviour
    {
        public enum FacingDirections { Left, Right }

        public bool IsFacingRight { get; protected set; } = true;
        public MMStateMachine<CharacterStates.MovementStates> MovementState { get; } = new MMStateMachine<CharacterStates.MovementStates>();
        public MMStateMachine<CharacterStates.CharacterConditions> ConditionState { get; } = new MMStateMachine<CharacterStates.CharacterConditions>();
        public HashSet<int> _animatorParameters { get; } = new HashSet<int>();

        public virtual void Face(FacingDirections direction)
        {
            IsFacingRight = direction == FacingDirections.Right;
            var scale = transform.localScale;
            scale.x = Mathf.Abs(scale.x) * (IsFacingRight ? 1 : -1);
            transform.localScale = scale;
        }

        /// <summary>
        /// Only HandleInput and UpdateAnimator are driven here, and no ability process steps run.
        /// The Corgi Engine's Character calls those steps each frame.
        /// </summary>
        protected virtual void Update()
        {
            var abilities = GetComponents<CharacterAbility>();
            foreach (var a in abilities)
                if (a.enabled && a.AbilityInitialized && a.AbilityPermitted && a._inputManager != null) a.HandleInput();
            foreach (var a in abilities)
                if (a.enabled && a.AbilityInitialized) a.UpdateAnimator();
        }
    }

    public class CharacterAbility : MonoBehaviour
    {
        public bool AbilityPermitted = true;
        public bool AbilityInitialized { get; private set; }

        protected Character _character;
        protected CorgiController _controller;
        protected MMStateMachine<CharacterStates.MovementStates> _movement;
        protected Animator _animator;
        protected internal InputManager _inputManager;

        protected virtual void Start() => Initialization();

        protected virtual void Initialization()
        {
            _character = GetComponent<Character>();
            _controller = GetComponent<CorgiController>();
            _movement = _character.MovementState;
            _animator = GetComponentInChildren<Animator>();
            _inputManager = FindObjectOfType<InputManager>();
            InitializeAnimatorParameters();
            AbilityInitialized = true;
        }

        protected internal virtual void HandleInput() { }

        protected virtual void InitializeAnimatorParameters() { }

        public virtual void UpdateAnimator() { }

        protected virtual void RegisterAnimatorParameter(string parameterName, AnimatorControllerParameterType parameterType, out int parameter)
        {
            parameter = Animator.StringToHash(parameterName);
            // The hash is added whenever an Animator exists, and parameterType is ignored. The
            // Corgi Engine adds it only when the animator has a parameter of that name and type.
            if (_animator != null) _character._animatorParameters.Add(parameter);
        }
    }

    public class CharacterJump : CharacterAbility { }

    public class CharacterPause : CharacterAbility { }

    public class CorgiController : MonoBehaviour
    {
        public Vector2 Speed { get; protected set; }
        public bool IsGravityActive { get; protected set; } = true;

        /// <summary>
        /// These only store values, so nothing moves the object. The Corgi Engine's controller
        /// applies speed and gravity to it each frame.
        /// </summary>
        public virtual void SetForce(Vector2 force) => Speed = force;
        public virtual void GravityActive(bool state) => IsGravityActive = state;
    }
}
