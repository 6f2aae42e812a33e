// Stand-in for the UI.Dates asset's DatePicker: a popup calendar that writes the picked date into its input field.
using UnityEngine;

namespace UI.Dates
{
    /// <summary>A date picker: Hide hides its calendar popup (Ref_Calendar, when set).</summary>
    public class DatePicker : MonoBehaviour
    {
        public GameObject Ref_Calendar;

        public void Hide()
        {
            if (Ref_Calendar != null)
            {
                Ref_Calendar.SetActive(false);
            }
        }
    }
}
