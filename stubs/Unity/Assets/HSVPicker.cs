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

    [Serializable]
    public class HSVChangedEvent : UnityEvent<float, float, float>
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
        public HSVChangedEvent onHSVChanged = new HSVChangedEvent();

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
                float h, s, v;
                Color.RGBToHSV(m_Color, out h, out s, out v);
                onValueChanged.Invoke(m_Color);
                onHSVChanged.Invoke(h, s, v);
            }
        }

        public float H
        {
            get
            {
                float h, s, v;
                Color.RGBToHSV(m_Color, out h, out s, out v);
                return h;
            }
        }

        public float S
        {
            get
            {
                float h, s, v;
                Color.RGBToHSV(m_Color, out h, out s, out v);
                return s;
            }
        }

        public float V
        {
            get
            {
                float h, s, v;
                Color.RGBToHSV(m_Color, out h, out s, out v);
                return v;
            }
        }

        public float R { get { return m_Color.r; } }
        public float G { get { return m_Color.g; } }
        public float B { get { return m_Color.b; } }
        public float A { get { return m_Color.a; } }
    }
}
