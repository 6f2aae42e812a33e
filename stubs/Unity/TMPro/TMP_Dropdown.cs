// Stand-in for TextMesh Pro's TMP_Dropdown: options, value with onValueChanged, caption, open/pick.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// A list of options with one chosen (value). Setting value to a different index fires
    /// onValueChanged and shows the option in the caption. A click opens the list (only when active,
    /// enabled and interactable); picking an item sets value and closes it (EventSystem.Pick).
    /// </summary>
    public class TMP_Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        #region Fields
        [SerializeField] private TMP_Text m_CaptionText;
        [SerializeField] private int m_Value;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        [NonSerialized] private bool m_Expanded;
        #endregion

        public TMP_Text captionText
        {
            get { return m_CaptionText; }
            set
            {
                m_CaptionText = value;
                RefreshShownValue();
            }
        }

        public List<OptionData> options
        {
            get
            {
                if (m_Options == null)
                {
                    m_Options = new List<OptionData>();
                }
                return m_Options;
            }
            set
            {
                m_Options = value ?? new List<OptionData>();
                RefreshShownValue();
            }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public int value
        {
            get { return m_Value; }
            set { SetValue(value); }
        }

        /// <summary>Whether the list is open (after a click, until an item is picked or it is closed).</summary>
        public bool IsExpanded
        {
            get { return m_Expanded; }
        }

        public void SetValueWithoutNotify(int input)
        {
            SetValue(input, false);
        }

        private void SetValue(int input, bool sendCallback = true)
        {
            if (input == m_Value || options.Count == 0)
            {
                return;
            }
            m_Value = Mathf.Clamp(input, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        protected override void Start()
        {
            base.Start();
            RefreshShownValue();
        }

        protected override void OnDisable()
        {
            m_Expanded = false;
            base.OnDisable();
        }

        /// <summary>Shows the chosen option's text in the caption.</summary>
        public void RefreshShownValue()
        {
            OptionData data = null;
            if (options.Count > 0 && m_Value >= 0)
            {
                data = options[Mathf.Clamp(m_Value, 0, options.Count - 1)];
            }
            if (m_CaptionText != null)
            {
                m_CaptionText.text = data != null && data.text != null ? data.text : "";
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                this.options.Add(new OptionData(option));
            }
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        /// <summary>Opens the list, if active, enabled and interactable.</summary>
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Expanded)
            {
                return;
            }
            m_Expanded = true;
        }

        public void Hide()
        {
            m_Expanded = false;
        }

        /// <summary>The user clicks the item at index in the open list: it becomes the value and the list closes.</summary>
        public void OnSelectItem(int index)
        {
            if (!m_Expanded)
            {
                return;
            }
            value = index;
            Hide();
            Select();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            Show();
        }
    }
}
