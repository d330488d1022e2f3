// Stand-in for DOTween's tween engine, Tween and Ease (DG.Tweening).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, OutQuad, OutQuart }

    public class Tween
    {
        internal UnityEngine.Object target;
        internal bool hasTarget, started, active = true, unscaled;
        internal float duration, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal Func<Action<float>> begin;
        Action<float> apply;
        Action onComplete;

        public bool IsActive() => active;
        public void Kill() { active = false; DOTween.tweens.Remove(this); }
        public Tween SetEase(Ease e) { ease = e; return this; }
        public Tween SetUpdate(bool isIndependentUpdate) { unscaled = isIndependentUpdate; return this; }
        public Tween OnComplete(Action action) { onComplete = action; return this; }
        public CustomYieldInstruction WaitForCompletion() => new TweenWaiter(this);

        internal void Update(float dt)
        {
            if (hasTarget && target == null) { Kill(); return; }
            if (!started) { started = true; apply = begin(); }
            elapsed += dt;
            float t = duration <= 0 || elapsed >= duration - 1e-4f ? 1f : elapsed / duration;
            float u = 1f - t;
            apply(ease == Ease.Linear ? t : ease == Ease.OutQuad ? 1f - u * u : 1f - u * u * u * u);
            if (t < 1f) return;
            Kill();
            onComplete?.Invoke();
        }
    }

    class TweenWaiter : CustomYieldInstruction
    {
        readonly Tween tween;
        public TweenWaiter(Tween tween) { this.tween = tween; }
        public override bool keepWaiting => tween.active;
    }

    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

        public static Tween To(Func<float> getter, Action<float> setter, float endValue, float duration) =>
            Make(null, duration, () => { float s = getter(); return k => setter(s + (endValue - s) * k); });

        internal static Tween Make(UnityEngine.Object target, float duration, Func<Action<float>> begin)
        {
            var t = new Tween { target = target, hasTarget = target is not null, duration = duration, begin = begin };
            tweens.Add(t);
            return t;
        }

        /// <summary>
        /// Tweens advance only when this is called with frame times. DOTween updates its active
        /// tweens every frame by itself, with no call needed.
        /// </summary>
        internal static void StandInUpdate(float deltaTime, float unscaledDeltaTime)
        {
            foreach (var t in tweens.ToArray())
                if (t.active) t.Update(t.unscaled ? unscaledDeltaTime : deltaTime);
        }

        internal static void StandInReset()
        {
            foreach (var t in tweens.ToArray()) t.active = false;
            tweens.Clear();
        }
    }
}
