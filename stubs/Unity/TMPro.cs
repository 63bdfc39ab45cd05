// Stand-in for the Unity engine: TextMesh Pro (text, input field, dropdown) as plain state.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        public string text = "";
        public float fontSize = 36f;
        public bool enableWordWrapping = true;
        public bool richText = true;

        /// <summary>Plain estimates: half the font size per character of the longest line, 1.2 font sizes per line.</summary>
        public float preferredWidth => (text ?? "").Split('\n').Max(line => line.Length) * fontSize * 0.5f;
        public float preferredHeight => (text ?? "").Split('\n').Length * fontSize * 1.2f;

        public void ForceMeshUpdate() { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [SerializeField] private string m_Text = "";
        public UnityEvent<string> onValueChanged = new UnityEvent<string>();

        /// <summary>Setting a new value raises onValueChanged, as Unity does.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                if (value == m_Text) return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public int value;
    }
}
