// Stand-in for TextMesh Pro's texts: TMP_Text, TextMeshProUGUI and TMP_FontAsset.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>A TextMesh Pro font: an asset known by its name.</summary>
    public class TMP_FontAsset : ScriptableObject
    {
    }

    /// <summary>A TextMesh Pro text: the string it shows.</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        #region Fields
        [SerializeField] protected string m_text = string.Empty;
        #endregion

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }
    }

    /// <summary>The UI (canvas) TextMesh Pro text.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
