// Stand-in for the UI.Dates asset's DatePicker: a popup calendar that writes the picked date into its input field.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UI.Dates
{
    [Serializable]
    public class DateSelectedEvent : UnityEvent<DateTime>
    {
    }

    /// <summary>
    /// A date picker: its calendar popup (Ref_Calendar, when set) is shown or hidden; picking a day
    /// (SelectDate) sets SelectedDate, writes it into Ref_InputField with DateFormat and fires
    /// OnDaySelected.
    /// </summary>
    public class DatePicker : MonoBehaviour
    {
        public InputField Ref_InputField;
        public GameObject Ref_Calendar;
        public string DateFormat = "dd/MM/yyyy";
        public DateSelectedEvent OnDaySelected = new DateSelectedEvent();

        [SerializeField] private bool m_IsShown;
        [SerializeField] private long m_SelectedTicks;

        public bool IsShown
        {
            get { return m_IsShown; }
        }

        public DateTime SelectedDate
        {
            get { return new DateTime(m_SelectedTicks); }
            set { m_SelectedTicks = value.Ticks; }
        }

        public bool HasSelectedDate
        {
            get { return m_SelectedTicks != 0; }
        }

        public void Show()
        {
            m_IsShown = true;
            if (Ref_Calendar != null)
            {
                Ref_Calendar.SetActive(true);
            }
        }

        public void Hide()
        {
            m_IsShown = false;
            if (Ref_Calendar != null)
            {
                Ref_Calendar.SetActive(false);
            }
        }

        /// <summary>The user picks a day in the calendar.</summary>
        public void SelectDate(DateTime date)
        {
            SelectedDate = date.Date;
            if (Ref_InputField != null)
            {
                Ref_InputField.text = date.ToString(DateFormat, CultureInfo.InvariantCulture);
            }
            OnDaySelected.Invoke(date.Date);
            Hide();
        }
    }
}
