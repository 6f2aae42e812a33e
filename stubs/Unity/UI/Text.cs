// Stand-in for UnityEngine.UI.Text (the legacy text) and its TextAnchor enum.
namespace UnityEngine
{
    /// <summary>
    /// Only four of Unity's nine TextAnchor values exist here, so their numbers differ from
    /// Unity's.
    /// </summary>
    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter, MiddleRight }
}

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        #region Fields
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        #endregion

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }
    }
}
