// Stand-in for the Unity engine (UnityEngine.UI.InputField): text with limit and line rules, caret positions,
// focus through the event system selection, onValueChanged and onEndEdit, the content type's character rule
// (an integer field keeps digits and a leading minus, as the engine's validation does). No keyboard typing is simulated.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        /// <summary>
        /// Only two of Unity's content types exist here, and IntegerNumber keeps Unity's number, 2.
        /// </summary>
        public enum ContentType { Standard = 0, IntegerNumber = 2 }

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] Text m_TextComponent;
        [SerializeField] Graphic m_Placeholder;
        [SerializeField] int m_CharacterLimit;
        [SerializeField] LineType m_LineType = LineType.SingleLine;
        [SerializeField] ContentType m_ContentType = ContentType.Standard;
        [SerializeField] bool m_ReadOnly;
        [SerializeField] string m_Text = string.Empty;
        [SerializeField] SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        int m_CaretPosition;
        int m_CaretSelectPosition;
        bool m_AllowInput;

        public Text textComponent { get { return m_TextComponent; } set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; } }
        public LineType lineType { get { return m_LineType; } set { m_LineType = value; } }
        public ContentType contentType { get { return m_ContentType; } set { m_ContentType = value; } }
        public bool multiLine { get { return m_LineType != LineType.SingleLine; } }
        public bool readOnly { get { return m_ReadOnly; } set { m_ReadOnly = value; } }
        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public bool isFocused { get { return m_AllowInput; } }

        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set
            {
                m_CharacterLimit = Math.Max(0, value);
                if (m_CharacterLimit > 0 && m_Text.Length > m_CharacterLimit) text = m_Text.Substring(0, m_CharacterLimit);
            }
        }

        // Setting a different text applies the line rule and characterLimit, clamps the caret, fires onValueChanged.
        public string text
        {
            get { return m_Text; }
            set
            {
                if (m_Text == value) return;
                if (value == null) value = "";
                value = value.Replace("\0", string.Empty);
                if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
                if (m_ContentType == ContentType.IntegerNumber)
                {
                    string digits = "";
                    foreach (char c in value) if (c >= '0' && c <= '9' || c == '-' && digits.Length == 0) digits += c;
                    value = digits;
                }
                m_Text = m_CharacterLimit > 0 && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value;
                if (m_CaretPosition > m_Text.Length) m_CaretPosition = m_CaretSelectPosition = m_Text.Length;
                else if (m_CaretSelectPosition > m_Text.Length) m_CaretSelectPosition = m_Text.Length;
                m_OnValueChanged.Invoke(m_Text);
                UpdateLabel();
            }
        }

        public int caretPosition
        {
            get { return m_CaretSelectPosition; }
            set { selectionAnchorPosition = value; selectionFocusPosition = value; }
        }

        public int selectionAnchorPosition
        {
            get { return m_CaretPosition; }
            set { m_CaretPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        }

        public int selectionFocusPosition
        {
            get { return m_CaretSelectPosition; }
            set { m_CaretSelectPosition = Mathf.Clamp(value, 0, m_Text.Length); }
        }

        void UpdateLabel()
        {
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }

        // Focus at once (the engine waits for its next LateUpdate); the whole text gets selected, as in the engine.
        public void ActivateInputField()
        {
            // Unity also returns when there is no textComponent or when it has no font. Focus here
            // needs neither.
            if (!IsActive() || !IsInteractable()) return;
            if (!m_AllowInput)
            {
                m_AllowInput = true;
                m_CaretPosition = m_Text.Length;
                m_CaretSelectPosition = 0;
            }
        }

        // Losing focus fires onEndEdit with the text.
        public void DeactivateInputField()
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            // Unity fires onEndEdit only when a textComponent is set, and it then puts the caret
            // and selection back to 0. Here the event fires without one, and both positions stay
            // where they were.
            if (IsInteractable()) m_OnEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }
    }
}
