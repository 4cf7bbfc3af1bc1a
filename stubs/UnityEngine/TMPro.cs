// Stand-in for the TextMeshPro package (TMPro) (the engine can't be had here): text components keep
// their settings; the dropdown keeps its options and raises onValueChanged when its value changes.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft = 257,
        Top = 258,
        TopRight = 260,
        Left = 513,
        Center = 514,
        Right = 516,
        BottomLeft = 1025,
        Bottom = 1026,
        BottomRight = 1028,
        Midline = 4610
    }

    public enum TextOverflowModes
    {
        Overflow = 0,
        Ellipsis = 1,
        Masking = 2,
        Truncate = 3,
        ScrollRect = 4,
        Page = 5,
        Linked = 6
    }

    public class TMP_FontAsset : ScriptableObject { }

    public abstract class TMP_Text : MaskableGraphic
    {
        /// <summary>
        /// Setting text only stores the string. Unlike TextMeshPro, no mesh is regenerated and no
        /// layout is marked dirty.
        /// </summary>
        public virtual string text { get; set; } = "";

        public TMP_FontAsset font { get; set; }

        public float fontSize { get; set; } = 36f;

        public float fontSizeMin { get; set; }

        public float fontSizeMax { get; set; } = 72f;

        public bool enableAutoSizing { get; set; }

        public bool enableWordWrapping { get; set; } = true;

        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public TextOverflowModes overflowMode { get; set; }

        public void SetText(string sourceText) => text = sourceText;
    }

    /// <summary>
    /// Unlike the package's TextMeshProUGUI, which is a layout element that measures its text, this
    /// stub has no preferred size. LayoutUtility.GetPreferredSize here finds nothing on it, and
    /// layout groups fall back to its sizeDelta.
    /// </summary>
    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_Dropdown : Selectable
    {
        public class DropdownEvent : UnityEvent<int> { }

        public class OptionData
        {
            public OptionData() { }

            public OptionData(string text) => this.text = text;

            public OptionData(Sprite image) => this.image = image;

            public OptionData(string text, Sprite image)
            {
                this.text = text;
                this.image = image;
            }

            public string text { get; set; }

            public Sprite image { get; set; }
        }

        private List<OptionData> m_Options = new List<OptionData>();
        private int m_Value;

        public List<OptionData> options
        {
            get => m_Options;
            set
            {
                m_Options = value ?? new List<OptionData>();
                RefreshShownValue();
            }
        }

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public TMP_Text captionText { get; set; }

        public Image captionImage { get; set; }

        /// <summary>The selected index, clamped to the options; setting a new one raises onValueChanged.</summary>
        public int value
        {
            get => m_Value;
            set => Set(value, true);
        }

        public void SetValueWithoutNotify(int input) => Set(input, false);

        private void Set(int input, bool notify)
        {
            var clamped = Mathf.Clamp(input, 0, System.Math.Max(0, m_Options.Count - 1));
            if (clamped == m_Value) return;
            m_Value = clamped;
            RefreshShownValue();
            if (notify) onValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            var shown = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
            if (captionText) captionText.text = shown?.text ?? "";
            if (captionImage) captionImage.sprite = shown?.image;
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options) => AddOptions(options.Select(o => new OptionData(o)).ToList());

        public void AddOptions(List<Sprite> options) => AddOptions(options.Select(o => new OptionData(o)).ToList());

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }
    }
}
