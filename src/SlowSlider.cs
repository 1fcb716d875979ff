using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A lever: slider (a child) is where the player puts it (OnInputChanged), the output follows it
/// at speed units per second (OnOutputChanged).
/// </summary>
public class SlowSlider : MonoBehaviour
{
    public delegate void ValueChangedAction(float value);
    public event ValueChangedAction OnInputChanged;
    public event ValueChangedAction OnOutputChanged;

    public Slider slider;
    public float speed = 1f;

    float output;

    void Awake()
    {
        slider.onValueChanged.AddListener(InputChanged);
    }

    void InputChanged(float value)
    {
        if (OnInputChanged != null)
        {
            OnInputChanged(value);
        }
    }

    void Update()
    {
        if (output == slider.value)
        {
            return;
        }
        SetOutput(Mathf.MoveTowards(output, slider.value, speed * Time.deltaTime));
    }

    void SetOutput(float value)
    {
        output = value;
        if (OnOutputChanged != null)
        {
            OnOutputChanged(output);
        }
    }

    /// <summary>
    /// Moves the lever and the output to zero at once.
    /// </summary>
    public void ResetToZero()
    {
        slider.value = 0f;
        SetOutput(0f);
    }
}
