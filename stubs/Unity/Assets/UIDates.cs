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

        public void Hide()
        {
            m_IsShown = false;
            if (Ref_Calendar != null)
            {
                Ref_Calendar.SetActive(false);
            }
        }
    }
}
