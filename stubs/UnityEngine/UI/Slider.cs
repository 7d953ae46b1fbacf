// Stand-in for the Unity engine's UI Slider: a value kept between minValue and maxValue; a change
// raises onValueChanged (nothing is dragged).
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : EventSystems.UIBehaviour
    {
        public class SliderEvent : UnityEvent<float> { }

        float m_Value;

        public float minValue { get; set; } = 0f;
        public float maxValue { get; set; } = 1f;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();

        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
