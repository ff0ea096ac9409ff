// Stand-in for TextMeshPro (TMPro): font assets, text components and the input field as plain data holders; the
// input field raises onValueChanged when its text changes. No text is laid out or drawn. Not the real product; just
// enough for the plug-in to run.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum FontStyles
    {
        Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32,
        Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512,
    }

    public enum TextAlignmentOptions
    {
        TopLeft = 257, Top = 258, TopRight = 260, Left = 513, Center = 514, Right = 516,
        BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, MidlineLeft = 8705, Midline = 8706, MidlineRight = 8708,
    }

    public enum TextWrappingModes { NoWrap = 0, Normal = 1, PreserveWhitespace = 2, PreserveWhitespaceNoWrap = 3 }

    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5, Linked = 6 }

    public static class ShaderUtilities
    {
        public static string Keyword_Outline = "OUTLINE_ON";
        public static int ID_OutlineWidth = Shader.PropertyToID("_OutlineWidth");
        public static int ID_OutlineColor = Shader.PropertyToID("_OutlineColor");
        public static int ID_FaceDilate = Shader.PropertyToID("_FaceDilate");
    }

    public abstract class TMP_Asset : ScriptableObject
    {
        public Material material;
    }

    public class TMP_FontAsset : TMP_Asset { }

    public abstract class TMP_Text : MaskableGraphic
    {
        private TMP_FontAsset m_Font;
        private Material m_SharedMaterial;
        private string m_Text = "";

        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }

        // Like TMP, a new font brings its own material.
        public TMP_FontAsset font
        {
            get => m_Font;
            set
            {
                if (m_Font == value) return;
                m_Font = value;
                m_SharedMaterial = value != null ? value.material : null;
            }
        }

        public Material fontSharedMaterial { get => m_SharedMaterial; set => m_SharedMaterial = value; }
        public float fontSize { get; set; } = 36f;
        public float fontSizeMin { get; set; } = 18f;
        public float fontSizeMax { get; set; } = 72f;
        public bool enableAutoSizing { get; set; }
        public FontStyles fontStyle { get; set; }
        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;
        public TextOverflowModes overflowMode { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text
    {
        // [RequireComponent] gives every TextMeshPro its MeshRenderer.
        public Renderer renderer => GetComponent<Renderer>();
    }

    public class TMP_InputField : Selectable
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        private string m_Text = "";
        private TMP_FontAsset m_FontAsset;
        private float m_PointSize = 14f;

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public RectTransform textViewport { get; set; }
        public TMP_Text textComponent { get; set; }
        public Graphic placeholder { get; set; }
        public LineType lineType { get; set; }
        public int characterLimit { get; set; }
        public Color caretColor { get; set; } = new Color(0.196f, 0.196f, 0.196f, 1f);
        public bool customCaretColor { get; set; }
        public Color selectionColor { get; set; } = new Color(0.66f, 0.8f, 1f, 0.75f);

        // Focus is the host's to give: ActivateInputField focuses, DeactivateInputField clears.
        [NoCopy] private bool m_Focused;
        public bool isFocused => m_Focused;
        /// <summary>
        /// Focus changes at once here and clearSelection is ignored; in TextMeshPro,
        /// ActivateInputField only takes effect on a later update.
        /// </summary>
        public void ActivateInputField() => m_Focused = true;
        public void DeactivateInputField(bool clearSelection = false) => m_Focused = false;

        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
                if (value == m_Text) return;
                m_Text = value;
                if (textComponent != null) textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }

        public TMP_FontAsset fontAsset
        {
            get => m_FontAsset;
            set
            {
                m_FontAsset = value;
                if (textComponent != null) textComponent.font = value;
                if (placeholder is TMP_Text p) p.font = value;
            }
        }

        public float pointSize
        {
            get => m_PointSize;
            set
            {
                m_PointSize = value;
                if (textComponent != null) textComponent.fontSize = value;
                if (placeholder is TMP_Text p) p.fontSize = value;
            }
        }
    }
}
