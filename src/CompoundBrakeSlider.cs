using UnityEngine;

/// <summary>
/// The single brake control: a service brake lever and a dynamic brake lever shown together.
/// </summary>
public class CompoundBrakeSlider : MonoBehaviour
{
    public SlowSlider serviceSlider;
    public ZeroToOneSlider dynamicSlider;

    public void ResetToZero()
    {
        serviceSlider.ResetToZero();
        dynamicSlider.ResetToZero();
    }
}
