/*
 * Each physics step casts a ray 10 units straight up against layerMask and, only when the result
 * changes, turns smoke emission off under cover and on in the open.
 */
using UnityEngine;

public class TrainAiSmokeController : MonoBehaviour {
    
    public ParticleSystem smokeParticleSystem;
    public LayerMask layerMask;

    /// <summary>
    /// Starting true means the first step with nothing overhead switches emission on.
    /// </summary>
    private bool isInsideTunnel = true;

    private void FixedUpdate() {
        var ray = new Ray(transform.position, Vector3.up);
        var foundSomething = Physics.Raycast(ray, 10, layerMask);
        if (foundSomething != isInsideTunnel) {
            smokeParticleSystem.enableEmission = !(isInsideTunnel = foundSomething);
        }
    }
}
