using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A 0..1 lever: passes on every change of slider (a child).
/// </summary>
public class ZeroToOneSlider : MonoBehaviour
{
    public delegate void ValueChangedAction(float value);
    public event ValueChangedAction onValueChanged;

    public Slider slider;

    void Awake()
    {
        slider.onValueChanged.AddListener(ValueChanged);
    }

    void ValueChanged(float value)
    {
        if (onValueChanged != null)
        {
            onValueChanged(value);
        }
    }

    public void ResetToZero()
    {
        slider.value = 0f;
    }
}
