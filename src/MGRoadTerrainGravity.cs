/*
 * Draws a wire cube gizmo at its position, sized by local scale.
 */
using FluffyUnderware.Curvy;
using UnityEngine;

public class MGRoadTerrainGravity : MonoBehaviour
{
    public BoxCollider box;

    private void OnDrawGizmos()
    {
        Gizmos.DrawWireCube(transform.position, transform.localScale);
    }
}
