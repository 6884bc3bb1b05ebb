// Stand-in for TextMeshPro (TMPro): text components hold their text, font, style, size and color;
// link tags in the text are listed in textInfo. Nothing is meshed or drawn.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0x0,
        Bold = 0x1,
        Underline = 0x4,
        LowerCase = 0x8,
        Lowercase = 0x8,
        UpperCase = 0x10,
        Uppercase = 0x10,
        SmallCaps = 0x20
    }

    public enum FontWeight
    {
        Thin = 100,
        Regular = 400
    }

    public class TMP_FontAsset : ScriptableObject { }

    public class TMP_SpriteAsset : ScriptableObject { }

    /// <summary>Extra mesh a 3D text uses for fallback-font glyphs.</summary>
    public class TMP_SubMesh : MonoBehaviour { }

    /// <summary>Extra mesh a UI text uses for fallback-font glyphs.</summary>
    public class TMP_SubMeshUI : Graphic { }

    /// <summary>A &lt;link="id"&gt;…&lt;/link&gt; span of a text.</summary>
    public struct TMP_LinkInfo
    {
        internal string linkId;

        public string GetLinkID() { return linkId; }
    }

    public class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public abstract class TMP_Text : Graphic
    {
        private static readonly Regex s_LinkTag = new Regex("<link=\"?([^\">]*)\"?>", RegexOptions.Compiled);
        private static readonly Regex s_Tag = new Regex("<[^>]*>", RegexOptions.Compiled);

        [SerializeField] private string m_text = "";
        private TMP_TextInfo m_TextInfo;

        public virtual string text
        {
            get { return m_text; }
            set
            {
                m_text = value ?? "";
                m_TextInfo = null;
            }
        }

        public TMP_FontAsset font { get; set; }
        public TMP_SpriteAsset spriteAsset { get; set; }
        public float fontSize { get; set; } = 36f;
        public FontStyles fontStyle { get; set; }
        public FontWeight fontWeight { get; set; } = FontWeight.Regular;

        /// <summary>The alpha of color.</summary>
        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        /// <summary>What the last text update found in the text: its link tags.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_TextInfo == null)
                    ForceMeshUpdate();
                return m_TextInfo;
            }
        }

        /// <summary>Re-reads the text into textInfo (no mesh is built here).</summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            var links = new List<TMP_LinkInfo>();
            foreach (Match m in s_LinkTag.Matches(m_text))
                links.Add(new TMP_LinkInfo { linkId = m.Groups[1].Value });
            m_TextInfo = new TMP_TextInfo { linkInfo = links.ToArray() };
        }

        /// <summary>
        /// An estimate without glyph metrics: each character (rich-text tags left out) is half the
        /// font size wide, each line one font size high.
        /// </summary>
        public Vector2 GetPreferredValues(string text)
        {
            string[] lines = s_Tag.Replace(text ?? "", "").Split('\n');
            int longest = 0;
            foreach (string line in lines)
                longest = Math.Max(longest, line.Length);
            return new Vector2(longest * fontSize * 0.5f, lines.Length * fontSize);
        }
    }

    /// <summary>TextMeshPro text on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
        /// <summary>Fonts are not loaded here; nothing to refresh.</summary>
        public void UpdateFontAsset() { }
    }

    /// <summary>TextMeshPro text in the 3D world.</summary>
    public class TextMeshPro : TMP_Text
    {
        /// <summary>Fonts are not loaded here; nothing to refresh.</summary>
        public void UpdateFontAsset() { }
    }

    public static class TMP_TextUtilities
    {
        /// <summary>No glyphs are laid out here, so no link is under any position: -1.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            return -1;
        }
    }
}
