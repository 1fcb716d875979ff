/*
 * Defines a lamp setting, made of a material and a blink flag, and a three-lamp signal aspect.
 * Both have the same shape as the classes nested in SemaforDisplay.
 */
using UnityEngine;

public class SemaforLight
{
    public Material material;
    public bool pulsate;
    public SemaforLight(Material material, bool pulsate)
    {
        this.material = material;
        this.pulsate = pulsate;
    }
    /// <summary>
    /// Copy constructor; the new lamp shares the same Material reference.
    /// </summary>
    public SemaforLight(SemaforLight light)
    {
        material = light.material;
        pulsate = light.pulsate;
    }
}


public class SemaforSignalLight
{
    public SemaforState.Signal signal;
    public SemaforLight[] light = new SemaforLight[3] { null, null, null };
    /// <summary>
    /// Copies the first three array entries, so the array must hold at least three; the lamp
    /// objects themselves are shared, not copied.
    /// </summary>
    public SemaforSignalLight(SemaforState.Signal signal, SemaforLight[] light)
    {
        this.signal = signal;
        this.light[0] = light[0];
        this.light[1] = light[1];
        this.light[2] = light[2];
    }
    public SemaforSignalLight(SemaforState.Signal signal, SemaforLight l1, SemaforLight l2, SemaforLight l3)
    {
        this.signal = signal;
        light[0] = l1;
        light[1] = l2;
        light[2] = l3;
    }
}
