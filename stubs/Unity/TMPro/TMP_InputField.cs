// Stand-in for TextMesh Pro's TMP_InputField: text with validation and limit, focus, and its value/deselect events.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// An editable text field. Setting text fires onValueChanged when it changes. The user focuses it
    /// with a click (selecting its text), types characters (each validated against the content type
    /// and the character limit, firing onValueChanged), and ends the edit by selecting something else
    /// (onDeselect). See EventSystem.Type/Deselect for the simulated user.
    /// </summary>
    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        public enum ContentType { Standard, IntegerNumber, DecimalNumber, Password }

        public enum InputType { Standard, Password }

        public enum CharacterValidation { None, Integer, Decimal }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SelectionEvent : UnityEvent<string>
        {
        }

        #region Fields
        [SerializeField] protected TMP_Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] private ContentType m_ContentType = ContentType.Standard;
        [SerializeField] private InputType m_InputType = InputType.Standard;
        [SerializeField] private char m_AsteriskChar = '*';
        [SerializeField] private CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private SelectionEvent m_OnDeselect = new SelectionEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] protected string m_Text = string.Empty;

        [NonSerialized] private bool m_AllowInput;
        // Selection inside the text: anchor and focus, as string indexes.
        [NonSerialized] private int m_StringPosition;
        [NonSerialized] private int m_StringSelectPosition;
        #endregion

        #region Properties
        public string text
        {
            get { return m_Text; }
            set { SetText(value); }
        }

        public bool isFocused
        {
            get { return m_AllowInput; }
        }

        public TMP_Text textComponent
        {
            get { return m_TextComponent; }
            set
            {
                m_TextComponent = value;
                UpdateLabel();
            }
        }

        public Graphic placeholder
        {
            get { return m_Placeholder; }
            set
            {
                m_Placeholder = value;
                UpdateLabel();
            }
        }

        public SelectionEvent onDeselect
        {
            get { return m_OnDeselect; }
            set { m_OnDeselect = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        /// <summary>Maximum number of characters the user can type (0: no limit).</summary>
        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set
            {
                m_CharacterLimit = Math.Max(0, value);
                UpdateLabel();
            }
        }

        public ContentType contentType
        {
            get { return m_ContentType; }
            set
            {
                if (m_ContentType == value)
                {
                    return;
                }
                m_ContentType = value;
                EnforceContentType();
            }
        }
        #endregion

        #region Text
        private void SetText(string value, bool sendCallback = true)
        {
            if (text == value)
            {
                return;
            }
            if (value == null)
            {
                value = "";
            }
            m_Text = value.Replace("\0", string.Empty);
            if (m_StringPosition > m_Text.Length)
            {
                m_StringPosition = m_StringSelectPosition = m_Text.Length;
            }
            else if (m_StringSelectPosition > m_Text.Length)
            {
                m_StringSelectPosition = m_Text.Length;
            }
            UpdateLabel();
            if (sendCallback)
            {
                SendOnValueChanged();
            }
        }

        /// <summary>
        /// Shows the text in the text component (asterisks for a password) and the placeholder while
        /// the text is empty.
        /// </summary>
        protected void UpdateLabel()
        {
            string value = m_Text ?? "";
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = value.Length == 0;
            }
            if (m_TextComponent != null)
            {
                m_TextComponent.text = m_InputType == InputType.Password ? new string(m_AsteriskChar, value.Length) : value;
            }
        }

        private void EnforceContentType()
        {
            switch (m_ContentType)
            {
                case ContentType.Standard:
                    m_InputType = InputType.Standard;
                    m_CharacterValidation = CharacterValidation.None;
                    break;
                case ContentType.IntegerNumber:
                    m_InputType = InputType.Standard;
                    m_CharacterValidation = CharacterValidation.Integer;
                    break;
                case ContentType.DecimalNumber:
                    m_InputType = InputType.Standard;
                    m_CharacterValidation = CharacterValidation.Decimal;
                    break;
                case ContentType.Password:
                    m_InputType = InputType.Password;
                    m_CharacterValidation = CharacterValidation.None;
                    break;
            }
            UpdateLabel();
        }
        #endregion

        #region Lifecycle and focus
        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Text == null)
            {
                m_Text = string.Empty;
            }
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        /// <summary>Focuses the field (it becomes the EventSystem's selection); its text is selected.</summary>
        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            // Focus takes effect at once in this stub, so isFocused is true as soon as this
            // returns. TextMesh Pro only requests activation here and focuses the field on its
            // next update, so there isFocused stays false until then.
            ActivateInputFieldInternal();
        }

        private void ActivateInputFieldInternal()
        {
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject && !EventSystem.current.alreadySelecting)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
            if (m_AllowInput)
            {
                return;
            }
            // Activation always selects the whole text (anchor at the end, focus at 0), and this
            // stub has no setting to turn that off. In TextMesh Pro this depends on
            // onFocusSelectAll.
            m_StringPosition = m_Text.Length;
            m_StringSelectPosition = 0;
            m_AllowInput = true;
            UpdateLabel();
        }

        /// <summary>Ends the edit.</summary>
        public void DeactivateInputField(bool clearSelection = false)
        {
            if (!m_AllowInput)
            {
                return;
            }
            m_AllowInput = false;
            if (m_Placeholder != null)
            {
                m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
            }
            m_StringPosition = m_StringSelectPosition = m_Text.Length;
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
            SendOnFocusLost();
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (!IsActive() || !IsInteractable() || eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
            // The pointer position is ignored, so a press never moves the caret. TextMesh Pro
            // places the caret at the pressed character once the field has focus.
            base.OnPointerDown(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                ActivateInputField();
            }
        }
        #endregion

        #region Typing (what the keyboard does while the field is focused)
        private bool hasTextSelection
        {
            get { return m_StringPosition != m_StringSelectPosition; }
        }

        private void DeleteSelection()
        {
            if (!hasTextSelection)
            {
                return;
            }
            int start = Math.Min(m_StringPosition, m_StringSelectPosition);
            int end = Math.Max(m_StringPosition, m_StringSelectPosition);
            m_Text = m_Text.Remove(start, end - start);
            m_StringPosition = m_StringSelectPosition = start;
        }

        /// <summary>The Backspace key.</summary>
        public void Backspace()
        {
            if (!m_AllowInput)
            {
                return;
            }
            if (hasTextSelection)
            {
                DeleteSelection();
            }
            else if (m_StringPosition > 0)
            {
                m_Text = m_Text.Remove(m_StringPosition - 1, 1);
                m_StringPosition = m_StringSelectPosition = m_StringPosition - 1;
            }
            UpdateLabel();
            SendOnValueChanged();
        }

        /// <summary>A typed character: validated, then it replaces the selection or is inserted at the caret.</summary>
        public void Append(char input)
        {
            if (!m_AllowInput)
            {
                return;
            }
            if (input == '\t' || input == '\r' || input == '\n')
            {
                return;
            }
            if (m_CharacterValidation != CharacterValidation.None)
            {
                // The character replaces the selection, so it is checked against the text without it.
                int start = Math.Min(m_StringPosition, m_StringSelectPosition);
                input = Validate(text.Remove(start, Math.Abs(m_StringPosition - m_StringSelectPosition)), start, input);
            }
            if (input == '\0')
            {
                return;
            }
            DeleteSelection();
            if (m_CharacterLimit > 0 && m_Text.Length >= m_CharacterLimit)
            {
                UpdateLabel();
                return;
            }
            m_Text = m_Text.Insert(m_StringPosition, input.ToString());
            m_StringPosition = m_StringSelectPosition = m_StringPosition + 1;
            UpdateLabel();
            SendOnValueChanged();
        }

        protected char Validate(string text, int pos, char ch)
        {
            if (!enabled)
            {
                return ch;
            }
            return ValidateChar(m_CharacterValidation, text, pos, ch, m_StringPosition, m_StringSelectPosition);
        }

        /// <summary>TextMesh Pro's character validation.</summary>
        internal static char ValidateChar(CharacterValidation validation, string text, int pos, char ch, int anchor, int focus)
        {
            if (validation == CharacterValidation.Integer || validation == CharacterValidation.Decimal)
            {
                bool cursorBeforeDash = pos == 0 && text.Length > 0 && text[0] == '-';
                bool selectionAtStart = anchor == 0 || focus == 0;
                if (!cursorBeforeDash)
                {
                    if (ch >= '0' && ch <= '9')
                    {
                        return ch;
                    }
                    if (ch == '-' && (pos == 0 || selectionAtStart))
                    {
                        return ch;
                    }
                    if (ch == '.' && validation == CharacterValidation.Decimal && !text.Contains("."))
                    {
                        return ch;
                    }
                }
            }
            return '\0';
        }

        /// <summary>
        /// The user types text into the focused field: each character goes through Append (an empty
        /// string is a Backspace over the selected text).
        /// </summary>
        public void SimulateTyping(string typed)
        {
            if (!m_AllowInput)
            {
                return;
            }
            if (typed.Length == 0)
            {
                if (hasTextSelection || m_Text.Length > 0)
                {
                    if (!hasTextSelection)
                    {
                        m_StringPosition = m_Text.Length;
                        m_StringSelectPosition = 0;
                    }
                    Backspace();
                }
                return;
            }
            foreach (char c in typed)
            {
                Append(c);
            }
        }
        #endregion

        #region Events
        private void SendOnValueChanged()
        {
            if (m_OnValueChanged != null)
            {
                m_OnValueChanged.Invoke(text);
            }
        }

        protected void SendOnFocusLost()
        {
            if (m_OnDeselect != null)
            {
                m_OnDeselect.Invoke(m_Text);
            }
        }
        #endregion
    }
}
