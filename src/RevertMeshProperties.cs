/*
 * Turns the shared mesh on this object's MeshFilter inside out. One method negates every normal,
 * and the other reverses the winding of each triangle, which changes the side that faces render
 * on. Both edit sharedMesh, so every object using that mesh asset changes, and a missing filter or
 * mesh does nothing.
 */
using UnityEngine;

public class RevertMeshProperties : MonoBehaviour
{
    internal void RevertNormals()
    {
        var meshFilter = GetComponent<MeshFilter>();
        if (meshFilter != null)
        {
            var mesh = meshFilter.sharedMesh;
            if (mesh != null)
            {
                // The normals property returns a copy, so the edited array must be assigned back.
                var normals = mesh.normals;
                for (int n = 0; n < normals.Length; n++)
                    normals[n] *= -1;
                mesh.normals = normals;
            }
        }
    }

    internal void RevertTriangles()
    {
        var meshFilter = GetComponent<MeshFilter>();
        if (meshFilter != null)
        {
            var mesh = meshFilter.sharedMesh;
            if (mesh != null)
            {
                var triangles = mesh.triangles;
                var swap = 0;
                for (int t = 0; t < triangles.Length; t += 3)
                {
                    // Swapping the second and third index turns, e.g., (0,1,2) into (0,2,1),
                    // reversing winding while keeping the first vertex.
                    swap = triangles[t + 1];
                    triangles[t + 1] = triangles[t + 2];
                    triangles[t + 2] = swap;
                }
                mesh.triangles = triangles;
                // Sends the data to the GPU; false keeps the CPU copy readable for later edits.
                mesh.UploadMeshData(false);
            }
        }
    }
}
