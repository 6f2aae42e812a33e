// Stand-in for the HSVPicker asset's ColorPicker: the current colour and its onValueChanged event.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace HSVPicker
{
    [Serializable]
    public class ColorChangedEvent : UnityEvent<Color>
    {
    }

    /// <summary>
    /// The colour picker panel. Setting CurrentColor (from code, or the user picking a colour) fires
    /// onValueChanged when the colour changes.
    /// </summary>
    public class ColorPicker : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.red;

        public ColorChangedEvent onValueChanged = new ColorChangedEvent();

        public Color CurrentColor
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value)
                {
                    return;
                }
                m_Color = value;
                onValueChanged.Invoke(m_Color);
            }
        }
    }
}
