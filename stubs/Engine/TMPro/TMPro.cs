// Stand-in for TextMeshPro (TMPro: TMP_Text, TextMeshProUGUI, TextMeshPro, TMP_FontAsset, the parsed
// text info with its links, TMP_TextUtilities): texts hold their string and style values; the text
// info (links, characters without rich-text tags) is parsed from the text. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }
    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028,
    }
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

    public class TMP_FontAsset : ScriptableObject
    {
        public Material material;
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        string textValue = "";
        TMP_TextInfo info;
        Material sharedMaterial, instanceMaterial;
        public virtual string text { get => textValue; set { textValue = value ?? ""; info = null; } }
        public void SetText(string sourceText) => text = sourceText;
        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36;
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public Vector4 margin { get; set; }
        public bool richText { get; set; } = true;
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;
        public Material fontSharedMaterial
        {
            get => sharedMaterial ??= font?.material ?? new Material((Shader)null) { name = "TMP Default Material" };
            set { sharedMaterial = value; instanceMaterial = null; }
        }
        /// <summary>This text's own copy of the font material (made on first use, then also the shared one, as TMP does).</summary>
        public Material fontMaterial
        {
            get => instanceMaterial ??= sharedMaterial = new Material(fontSharedMaterial) { name = fontSharedMaterial.name + " (Instance)" };
            set => instanceMaterial = sharedMaterial = value;
        }
        public override Material material { get => fontSharedMaterial; set => fontSharedMaterial = value; }
        public TMP_TextInfo textInfo => info ??= new TMP_TextInfo(this);
        public void ForceMeshUpdate() => info = null;
        public string GetParsedText() => textInfo.parsedText;
    }

    public class TextMeshProUGUI : TMP_Text { }
    public class TextMeshPro : TMP_Text { }

    public struct TMP_LinkInfo
    {
        public TMP_Text textComponent;
        public int hashCode, linkIdFirstCharacterIndex, linkIdLength, linkTextfirstCharacterIndex, linkTextLength;
        internal string id, linkText;
        public string GetLinkID() => id;
        public string GetLinkText() => linkText;
    }

    /// <summary>The text parsed: the visible characters (rich-text tags removed) and the &lt;link&gt; spans.</summary>
    public class TMP_TextInfo
    {
        /// <summary>
        /// Sprite tags are removed like the others, so a sprite adds nothing to parsedText or
        /// characterCount; TMP counts each sprite as one character.
        /// </summary>
        static readonly Regex tag = new Regex(@"<(/?)(link|b|i|u|s|color|size|sprite|font|material|mark|align|alpha|sup|sub|br|nobr|noparse|indent|line-height|cspace|mspace|voffset|style|gradient|smallcaps|allcaps|lowercase|uppercase|pos|space|width|rotate|margin|#[0-9a-fA-F]{3,8})(=[^>]*|\s[^>]*)?>", RegexOptions.IgnoreCase);
        public TMP_Text textComponent;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public int linkCount;
        public int characterCount;
        internal string parsedText;

        public TMP_TextInfo(TMP_Text text)
        {
            textComponent = text;
            string src = text.text;
            if (!text.richText) { parsedText = src; characterCount = src.Length; return; }
            var sb = new StringBuilder();
            var links = new List<TMP_LinkInfo>();
            int pos = 0, open = -1;
            // Tags inside a noparse span are still removed and parsed here; TMP shows them as
            // plain text.
            foreach (Match m in tag.Matches(src))
            {
                sb.Append(src, pos, m.Index - pos);
                pos = m.Index + m.Length;
                if (m.Groups[2].Value.ToLowerInvariant() == "br") sb.Append('\n');
                if (m.Groups[2].Value.ToLowerInvariant() != "link") continue;
                if (m.Groups[1].Value == "")
                {
                    var id = m.Groups[3].Value.TrimStart('=', ' ').Trim('"', '\'');
                    links.Add(new TMP_LinkInfo { textComponent = text, id = id, hashCode = id.GetHashCode(), linkIdFirstCharacterIndex = m.Index + 6, linkIdLength = id.Length, linkTextfirstCharacterIndex = sb.Length });
                    open = links.Count - 1;
                }
                else if (open >= 0)
                {
                    var l = links[open];
                    l.linkTextLength = sb.Length - l.linkTextfirstCharacterIndex;
                    l.linkText = sb.ToString(l.linkTextfirstCharacterIndex, l.linkTextLength);
                    links[open] = l; open = -1;
                }
            }
            sb.Append(src, pos, src.Length - pos);
            parsedText = sb.ToString();
            characterCount = parsedText.Length;
            linkInfo = links.ToArray();
            linkCount = linkInfo.Length;
        }
    }

    public static class TMP_TextUtilities
    {
        /// <summary>The link under a screen position. Without glyph layout, the text is taken as one line
        /// of equal-width characters spanning its rectangle.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            var rt = text.rectTransform;
            var info = text.textInfo;
            if (rt == null || info.characterCount == 0) return -1;
            var corners = new Vector3[4];
            rt.GetWorldCorners(corners);
            Vector2 min = RectTransformUtility.WorldToScreenPoint(camera, corners[0]), max = RectTransformUtility.WorldToScreenPoint(camera, corners[2]);
            if (position.x < min.x || position.x > max.x || position.y < min.y || position.y > max.y || max.x <= min.x) return -1;
            int index = Math.Min(info.characterCount - 1, (int)((position.x - min.x) / (max.x - min.x) * info.characterCount));
            for (int i = 0; i < info.linkCount; i++)
                if (index >= info.linkInfo[i].linkTextfirstCharacterIndex && index < info.linkInfo[i].linkTextfirstCharacterIndex + info.linkInfo[i].linkTextLength) return i;
            return -1;
        }
    }
}
