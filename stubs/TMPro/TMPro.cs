// Stand-in for TextMesh Pro (TMPro): text components with a plain size estimate instead of rendering.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        [SerializeField] protected string m_text = "";
        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public float fontSize = 36;

        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }

        // Plain estimate: half the font size per character, 1.2 font sizes per line, lines wrapped at the rect's width.
        public Vector2 GetRenderedValues() => GetRenderedValues(true);
        public Vector2 GetRenderedValues(bool onlyVisibleCharacters)
        {
            if (m_text.Length == 0) return Vector2.zero;
            float charWidth = fontSize * 0.5f, wrap = rectTransform.sizeDelta.x, width = 0;
            int lines = 0;
            foreach (var line in m_text.Split('\n'))
            {
                float w = line.Length * charWidth;
                int n = wrap > 0 && w > wrap ? (int)Math.Ceiling(w / wrap) : 1;
                lines += n;
                width = Math.Max(width, n > 1 ? wrap : w);
            }
            return new Vector2(width, lines * fontSize * 1.2f);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }
}
