// Stand-in for UnityEngine.UI.InputField (the legacy input field): text, validation and limit, focus, onValueChanged/onEndEdit/onSubmit.
using System;
using TMPro;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// The legacy editable text field; same user model as TMP_InputField (click to focus with the text
    /// selected, typed characters validated, Return submits and ends the edit, deselecting ends it).
    /// </summary>
    public class InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum InputType { Standard, AutoCorrect, Password }

        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }

        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }

        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class EndEditEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        #region Fields
        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] private InputType m_InputType = InputType.Standard;
        [SerializeField] private char m_AsteriskChar = '*';
        [SerializeField] private LineType m_LineType = LineType.SingleLine;
        [SerializeField] private CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private EndEditEvent m_OnEndEdit = new EndEditEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private bool m_ReadOnly;

        [NonSerialized] private OnValidateInput m_OnValidateInput;
        [NonSerialized] private bool m_AllowInput;
        [NonSerialized] private string m_OriginalText = "";
        [NonSerialized] private bool m_WasCanceled;
        [NonSerialized] private int m_CaretPosition;
        [NonSerialized] private int m_CaretSelectPosition;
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

        public bool multiLine
        {
            get { return m_LineType != LineType.SingleLine; }
        }

        #endregion
        #region Text

        /// <summary>
        /// Sets the text as Unity's legacy field does: a single-line field drops line breaks, and with a
        /// validation the characters are validated and the limit applied.
        /// </summary>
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
            value = value.Replace("\0", string.Empty);
            if (m_LineType == LineType.SingleLine)
            {
                value = value.Replace("\n", "").Replace("\t", "");
            }
            if (m_OnValidateInput != null || m_CharacterValidation != CharacterValidation.None)
            {
                m_Text = "";
                int count = m_CharacterLimit > 0 ? Math.Min(m_CharacterLimit, value.Length) : value.Length;
                for (int i = 0; i < count; i++)
                {
                    char c = m_OnValidateInput != null ? m_OnValidateInput(m_Text, m_Text.Length, value[i]) : Validate(m_Text, m_Text.Length, value[i]);
                    if (c != '\0')
                    {
                        m_Text += c;
                    }
                }
            }
            else
            {
                m_Text = m_CharacterLimit > 0 && value.Length > m_CharacterLimit ? value.Substring(0, m_CharacterLimit) : value;
            }
            m_CaretPosition = Math.Min(m_CaretPosition, m_Text.Length);
            m_CaretSelectPosition = Math.Min(m_CaretSelectPosition, m_Text.Length);
            UpdateLabel();
            if (sendCallback)
            {
                SendOnValueChanged();
            }
        }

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

        protected char Validate(string text, int pos, char ch)
        {
            TMP_InputField.CharacterValidation validation;
            switch (m_CharacterValidation)
            {
                case CharacterValidation.Integer: validation = TMP_InputField.CharacterValidation.Integer; break;
                case CharacterValidation.Decimal: validation = TMP_InputField.CharacterValidation.Decimal; break;
                case CharacterValidation.Alphanumeric: validation = TMP_InputField.CharacterValidation.Alphanumeric; break;
                case CharacterValidation.Name: validation = TMP_InputField.CharacterValidation.Name; break;
                case CharacterValidation.EmailAddress: validation = TMP_InputField.CharacterValidation.EmailAddress; break;
                default: return ch;
            }
            return TMP_InputField.ValidateChar(validation, "", text, pos, ch, m_CaretPosition, m_CaretSelectPosition);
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

        public void ActivateInputField()
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject && !EventSystem.current.alreadySelecting)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
            if (m_AllowInput)
            {
                return;
            }
            m_CaretPosition = m_Text.Length;
            m_CaretSelectPosition = 0;
            m_AllowInput = true;
            m_OriginalText = text;
            m_WasCanceled = false;
            UpdateLabel();
        }

        public void DeactivateInputField()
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
            if (IsInteractable())
            {
                if (m_WasCanceled)
                {
                    text = m_OriginalText;
                }
                m_CaretPosition = m_CaretSelectPosition = 0;
                SendOnEndEdit();
            }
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

        #region Typing
        private bool hasTextSelection
        {
            get { return m_CaretPosition != m_CaretSelectPosition; }
        }

        private void DeleteSelection()
        {
            if (m_ReadOnly || !hasTextSelection)
            {
                return;
            }
            int start = Math.Min(m_CaretPosition, m_CaretSelectPosition);
            int end = Math.Max(m_CaretPosition, m_CaretSelectPosition);
            m_Text = m_Text.Remove(start, end - start);
            m_CaretPosition = m_CaretSelectPosition = start;
        }

        public void Backspace()
        {
            if (m_ReadOnly || !m_AllowInput)
            {
                return;
            }
            if (hasTextSelection)
            {
                DeleteSelection();
            }
            else if (m_CaretPosition > 0)
            {
                m_Text = m_Text.Remove(m_CaretPosition - 1, 1);
                m_CaretPosition = m_CaretSelectPosition = m_CaretPosition - 1;
            }
            UpdateLabel();
            SendOnValueChanged();
        }

        public void Append(char input)
        {
            if (m_ReadOnly || !m_AllowInput)
            {
                return;
            }
            if (!multiLine && (input == '\t' || input == '\r' || input == '\n'))
            {
                return;
            }
            if (input == '\r')
            {
                input = '\n';
            }
            if (m_OnValidateInput != null)
            {
                input = m_OnValidateInput(text, m_CaretPosition, input);
            }
            else if (m_CharacterValidation != CharacterValidation.None)
            {
                input = Validate(text, Math.Min(m_CaretPosition, m_CaretSelectPosition), input);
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
            m_Text = m_Text.Insert(m_CaretPosition, input.ToString());
            m_CaretPosition = m_CaretSelectPosition = m_CaretPosition + 1;
            UpdateLabel();
            SendOnValueChanged();
        }

        /// <summary>The user types text into the focused field (an empty string erases the selected text).</summary>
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
                        m_CaretPosition = m_Text.Length;
                        m_CaretSelectPosition = 0;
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

        protected void SendOnEndEdit()
        {
            if (m_OnEndEdit != null)
            {
                m_OnEndEdit.Invoke(m_Text);
            }
        }
        #endregion
    }
}
