/*
 * Extension methods that build an approximate world-space Rect for a RectTransform and test two
 * such rects for overlap with Unity's Rect.Overlaps.
 */
namespace CharacterTalkEvents.YarnUtilities
{
    using UnityEngine;

    public static class RectTransformExtensions
    {
        public static bool Overlaps(this RectTransform a, RectTransform b)
        {
            return a.WorldRect().Overlaps(b.WorldRect());
        }
        /// <summary>
        /// With allowInverse true, Rect.Overlaps also accepts rects with negative width or height,
        /// which WorldRect yields when lossyScale is negative.
        /// </summary>
        public static bool Overlaps(this RectTransform a, RectTransform b, bool allowInverse)
        {
            return a.WorldRect().Overlaps(b.WorldRect(), allowInverse);
        }
        public static Rect WorldRect(this RectTransform rectTransform)
        {
            Vector2 sizeDelta = rectTransform.sizeDelta;
            float width = sizeDelta.x * rectTransform.lossyScale.x;
            float height = sizeDelta.y * rectTransform.lossyScale.y;
            Vector3 position = rectTransform.position;
            // The rect is centred on the transform's position. For example, sizeDelta (100, 50),
            // lossyScale 2 and position (0, 0) give x -100, y -50, width 200 and height 100.
            return new Rect(position.x - width / 2f, position.y - height / 2f, width, height);
        }
    }
}
