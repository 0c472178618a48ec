/*
 * A plain stand-in for TextMeshPro (TMPro), which no registry here serves: the label component
 * and the options that the plugin sets, holding the values set on them. No text is laid out.
 */
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset
    {
    }

    public enum TextAlignmentOptions
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }

    public enum FontStyles
    {
        Normal = 0,
        Bold = 1
    }

    public enum TextWrappingModes
    {
        NoWrap,
        Normal
    }

    public enum TextOverflowModes
    {
        Overflow
    }

    public class TextMeshProUGUI : Component
    {
        public TMP_FontAsset font;
        public float fontSize = 36f;
        public FontStyles fontStyle;
        public Color color = new Color(1f, 1f, 1f);
        public string text;
        public TextWrappingModes textWrappingMode;
        public TextOverflowModes overflowMode;
        public TextAlignmentOptions alignment;
        public bool raycastTarget = true;
    }
}
