// Stand-in for TextMeshPro (TMPro), written for this project from its callers; not Unity's or TextMeshPro's code.
// Text and style values are kept; nothing is drawn, and preferred sizes are a plain estimate.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32,
        Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512
    }

    public enum TextAlignmentOptions
    {
        TopLeft, Top, TopRight, TopJustified,
        Left, Center, Right, Justified,
        BottomLeft, Bottom, BottomRight, BottomJustified,
        BaselineLeft, Baseline, BaselineRight,
        MidlineLeft, Midline, MidlineRight,
        CaplineLeft, Capline, CaplineRight
    }

    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }

    public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }

    public abstract class TMP_Text : MaskableGraphic
    {
        string m_Text = "";

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }

        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public TextOverflowModes overflowMode { get; set; }
        public bool richText { get; set; } = true;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public Vector4 margin { get; set; }
        public float lineSpacing { get; set; }
        public float characterSpacing { get; set; }

        public float alpha
        {
            get { return color.a; }
            set { Color c = color; c.a = value; color = c; }
        }

        /// <summary>
        /// Estimate, no font metrics: each character (rich-text tags left out) is half the font size wide plus
        /// characterSpacing, a line is 1.2 font sizes high plus lineSpacing. A width above 0 wraps lines when
        /// wrapping is on. The height limit is not applied, as TextMeshPro reports the full height.
        /// </summary>
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            string plain = richText ? TextTags.Strip(text ?? "") : (text ?? "");
            if (plain.Length == 0) return Vector2.zero;
            float charWidth = fontSize * 0.5f + characterSpacing;
            float lineHeight = fontSize * 1.2f + lineSpacing;
            float usable = width - margin.x - margin.z;
            bool wrap = (textWrappingMode == TextWrappingModes.Normal || textWrappingMode == TextWrappingModes.PreserveWhitespace)
                && width > 0f && usable > 0f;
            float widest = 0f;
            int lines = 0;
            foreach (string line in plain.Split('\n'))
            {
                float w = line.Length * charWidth;
                int count = wrap && w > usable ? (int)Math.Ceiling(w / usable) : 1;
                if (wrap && w > usable) w = usable;
                widest = Math.Max(widest, w);
                lines += count;
            }
            return new Vector2(widest + margin.x + margin.z, lines * lineHeight + margin.y + margin.w);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>Rich-text tags as TextMeshPro reads them, for the stand-in's estimates and HostUi.</summary>
    internal static class TextTags
    {
        static readonly System.Text.RegularExpressions.Regex s_Tag = new System.Text.RegularExpressions.Regex(
            @"<(?:/?(?:b|i|u|s|sup|sub|mark|color|size|alpha|font|font-weight|cspace|mspace|voffset|line-height|line-indent|" +
            @"align|nobr|noparse|lowercase|uppercase|allcaps|smallcaps|indent|margin|style|link|gradient|pos|rotate|width|space|sprite)" +
            @"(?:\s*=[^>]*|\s[^>]*)?|#[0-9a-fA-F]{3,8})>",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        /// <summary>The text without TextMeshPro's tags; &lt;br&gt; becomes a newline.</summary>
        public static string Strip(string s)
        {
            if (s.IndexOf('<') < 0) return s;
            s = System.Text.RegularExpressions.Regex.Replace(s, "<br>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return s_Tag.Replace(s, "");
        }
    }
}
