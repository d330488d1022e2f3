// Stand-in for DOTween's shortcut methods DOMove, DORotate, DOAnchorPos and DOFade (DG.Tweening).
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static float L(float a, float b, float k) => a + (b - a) * k;

        public static Tween DOMove(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Make(target, duration, () =>
            {
                Vector3 s = target.position;
                return k => target.position = new Vector3(L(s.x, endValue.x, k), L(s.y, endValue.y, k), L(s.z, endValue.z, k));
            });

        public static Tween DORotate(this Transform target, Vector3 endValue, float duration) =>
            DOTween.Make(target, duration, () => k =>
            {
                // The rotation jumps to the end value on the last step and is set as
                // localRotation. DOTween's DORotate interpolates the world rotation over the
                // duration instead.
                if (k >= 1f) target.localRotation = Quaternion.Euler(endValue.x, endValue.y, endValue.z);
            });

        public static Tween DOAnchorPos(this RectTransform target, Vector2 endValue, float duration) =>
            DOTween.Make(target, duration, () =>
            {
                Vector2 s = target.anchoredPosition;
                return k => target.anchoredPosition = new Vector2(L(s.x, endValue.x, k), L(s.y, endValue.y, k));
            });

        public static Tween DOFade(this Graphic target, float endValue, float duration) =>
            DOTween.Make(target, duration, () =>
            {
                float s = target.color.a;
                return k => { Color c = target.color; c.a = L(s, endValue, k); target.color = c; };
            });

        public static Tween DOFade(this CanvasGroup target, float endValue, float duration) =>
            DOTween.Make(target, duration, () =>
            {
                float s = target.alpha;
                return k => target.alpha = L(s, endValue, k);
            });
    }
}
