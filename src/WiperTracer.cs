using UnityEngine;
using System.Collections.Generic;

// This script generates Mesh data based on a Transform's movement. It generates a trail that expands and slowly disappears over time like a windshield wiper. The following settings result in a very condensed, persistent effect using 2 vertices per frame. If you reduce Persistence to 0, you will see temporal aliasing effects moreso than windshield wiper effects and require more vertices generated per frame.
public class WiperTracer : MonoBehaviour 
{
    
    public float edgeDistance = 0.1f;
    public float wiperSize = 0.75f;
    public float persistenceTime = 0.25f;
    public float maxVertCount = 100;
    
    private List<Vector3> mVertices = new List<Vector3>();
    private List<int> mTriangles = new List<int>();
    
    private Transform mReferenceTransform;
    private Vector3 mPreviousPos;
    
    public MeshFilter meshFilter;
    
    private Mesh mGenMesh;
    
    private Vector3 mCurrentPos;
    
    private float mPersistenceTimer = 0;
    
    /// <summary>
    /// meshFilter must be assigned before Awake. All trail points are stored in meshFilter's local
    /// space so the mesh follows that object.
    /// </summary>
    void Awake ()
    {
        meshFilter.mesh = mGenMesh = new Mesh();
        mReferenceTransform = meshFilter.transform;
        mPreviousPos = mReferenceTransform.InverseTransformPoint(transform.position);
    }
    
    void Update () 
    {
        if (mReferenceTransform != null)
        {
            bool bApplyChanges = false;
            mPersistenceTimer += Time.deltaTime;
            
            // Drops at most one oldest vertex pair per frame, on a persistenceTime timer or once
            // over maxVertCount, so the trail fades from its tail.
            if (mPersistenceTimer > persistenceTime || mVertices.Count > maxVertCount)
            {
                mPersistenceTimer = 0;
                if (mVertices.Count > 1)
                {
                    bApplyChanges = true;
                    EraseLastQuad();
                }
            }
        
            
            mCurrentPos = mReferenceTransform.InverseTransformPoint(transform.position);
            // A new pair is added only after moving more than edgeDistance in meshFilter's space,
            // which bounds how fast vertices accumulate.
            if (Vector3.Distance(mCurrentPos, mPreviousPos) > edgeDistance)
            {
                bApplyChanges = true;
                AddQuad();
                mPreviousPos = mCurrentPos;
            }
            
            
            if (bApplyChanges)
                ApplyChanges();
            
        }
    }
    
    /// <summary>
    /// Two triangles sharing the topLeft to bottomRight diagonal. The argument order decides which
    /// side faces front.
    /// </summary>
    void MakeQuad(int topLeft, int bottomLeft, int topRight, int bottomRight)
    {
        mTriangles.Add(bottomLeft);
        mTriangles.Add(topLeft);
        mTriangles.Add(bottomRight);
        mTriangles.Add(topLeft);
        mTriangles.Add(topRight);
        mTriangles.Add(bottomRight);
    }
    
    
    void AddQuad()
    {
        mVertices.Add(meshFilter.transform.InverseTransformPoint(transform.position + 0.5f * wiperSize * transform.forward));
        mVertices.Add(meshFilter.transform.InverseTransformPoint(transform.position - 0.5f * wiperSize * transform.forward));
        int count = mVertices.Count;
        
        
        // A quad needs two vertex pairs, so the first pair adds no triangles.
        if (count > 3)
        {
            // The sign of movement along local x swaps the quad's corners, so the winding stays
            // consistent whichever way the wiper sweeps.
            float angle = Vector3.Dot(mCurrentPos - mPreviousPos, Vector3.right);
            if (angle < 0)
            {
                MakeQuad(count-4, count-3, count-2, count-1);
            }
            else
            {
                MakeQuad(count-2, count-1, count-4, count-3);
            }
        }
    }
    
    /// <summary>
    /// Removes the oldest pair at indices 0 and 1 and its six indices. The remaining indices shift
    /// down by 2 so they still point at the same vertices.
    /// </summary>
    void EraseLastQuad()
    {
        mVertices.RemoveRange(0, 2);
        if (mTriangles.Count > 5)
        {
            mTriangles.RemoveRange(0, 6);
            for (int i = 0; i < mTriangles.Count; ++i)
                mTriangles[i] -= 2;
        }
    }
    
    /// <summary>
    /// Clearing first keeps old triangle indices from referring past the end of a shorter vertex
    /// list.
    /// </summary>
    void ApplyChanges()
    {
        //Apply the changes
        mGenMesh.Clear();
        mGenMesh.SetVertices(mVertices);
        mGenMesh.SetTriangles(mTriangles, 0);
    }

    void OnDrawGizmos()
    {
        Matrix4x4 currentMatrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
        //Must change the Gizmos utilty matrix to properly reflect rotation
        Matrix4x4 gizmosMatrix = Gizmos.matrix;
        Gizmos.matrix = currentMatrix;
        //Draw an example shape
        Gizmos.DrawWireCube(Vector3.zero, new Vector3(0.1f, 0.1f, wiperSize));
        //Set the gizmos back to the old one!
        Gizmos.matrix = gizmosMatrix;
    }
    
    
    
}
