// Stand-in for TextMesh Pro (TMPro): text components keep their text and colour; the input field keeps its text and caret and raises its events.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// Only Overflow is defined in this stub, while TextMesh Pro's TextOverflowModes also has other
    /// modes such as Ellipsis, Masking and Truncate.
    /// </summary>
    public enum TextOverflowModes { Overflow = 0 }

    public abstract class TMP_Text : Graphic
    {
        [SerializeField] protected string m_text = string.Empty;
        public virtual string text { get { return m_text; } set { m_text = value; } }
        public float alpha
        {
            get { return color.a; }
            set { Color c = color; color = new Color(c.r, c.g, c.b, value); }
        }
        public TextOverflowModes overflowMode;
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }

        public OnValidateInput onValidateInput;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        [SerializeField] private string m_Text = string.Empty;
        private int m_Caret;

        public bool isFocused { get; private set; }
        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? string.Empty;
                if (m_Text == value) return;
                m_Text = value;
                m_Caret = Math.Min(m_Caret, m_Text.Length);
                onValueChanged.Invoke(m_Text);
            }
        }
        public int caretPosition { get { return m_Caret; } set { m_Caret = Mathf.Clamp(value, 0, m_Text.Length); } }

        /// <summary>
        /// Both flags are ignored here and no selection is made; in TextMesh Pro, shift extends the
        /// selection to the start or end of the line.
        /// </summary>
        public void MoveToStartOfLine(bool shift, bool ctrl) { caretPosition = 0; }
        public void MoveToEndOfLine(bool shift, bool ctrl) { caretPosition = m_Text.Length; }
        public void ActivateInputField() { isFocused = true; }
        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        // Host input: each typed character goes through onValidateInput ('\0' drops it) and is inserted at the caret.
        public void TypeText(string chars)
        {
            isFocused = true;
            foreach (char typed in chars)
            {
                char c = onValidateInput != null ? onValidateInput(m_Text, m_Caret, typed) : typed;
                if (c == '\0') continue;
                m_Text = m_Text.Insert(m_Caret, c.ToString());
                m_Caret++;
                onValueChanged.Invoke(m_Text);
            }
        }

        // Host input: Enter in a single-line field raises onSubmit, then ends the edit (onEndEdit).
        public void Submit()
        {
            onSubmit.Invoke(m_Text);
            isFocused = true;
            DeactivateInputField();
        }
    }
}
