// Stand-in for UnityEngine.UI.InputField (the legacy input field): its text.
namespace UnityEngine.UI
{
    /// <summary>
    /// The legacy editable text field: only its text is used here (a single-line field, as Unity's
    /// default, drops line breaks and tabs).
    /// </summary>
    public class InputField : Selectable
    {
        #region Fields
        [SerializeField] protected string m_Text = string.Empty;
        #endregion

        #region Properties
        public string text
        {
            get { return m_Text; }
            set { SetText(value); }
        }
        #endregion

        #region Text
        private void SetText(string value)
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
            value = value.Replace("\n", "").Replace("\t", "");
            m_Text = value;
        }
        #endregion
    }
}
