// Stand-in for Unity's rendering objects (Renderer, Material, Shader, Mesh, textures, Gizmos...): state only, nothing is drawn. Not the real engine.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        RGB565 = 4,
        ARGB4444 = 5,
        RFloat = 14,
        RHalf = 15,
        R8 = 16,
        RInt = 19
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Vector4> s_GlobalVectors = new Dictionary<string, Vector4>();

        /// <summary>Returns a shader object with that name (every name exists here).</summary>
        public static Shader Find(string name)
        {
            // Each call builds a new Shader object, so two calls with the same name give two
            // different objects; Unity returns the one loaded shader for that name.
            return new Shader { name = name };
        }

        public static void SetGlobalVector(string name, Vector4 value)
        {
            s_GlobalVectors[name] = value;
        }

        public static Vector4 GetGlobalVector(string name)
        {
            Vector4 value;
            s_GlobalVectors.TryGetValue(name, out value);
            return value;
        }
    }

    /// <summary>A material: its shader, main colour, main texture and named colours.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        /// <summary>Copy of another material (shader, colours, texture, name).</summary>
        public Material(Material source)
        {
            shader = source.shader;
            mainTexture = source.mainTexture;
            name = source.name;
            foreach (KeyValuePair<string, Color> kv in source.m_Colors)
            {
                m_Colors[kv.Key] = kv.Value;
            }
        }

        public Shader shader { get; set; }

        public Texture mainTexture { get; set; }

        /// <summary>The "_Color" property (white until set).</summary>
        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public void SetColor(string name, Color value)
        {
            m_Colors[name] = value;
        }

        public Color GetColor(string name)
        {
            Color c;
            return m_Colors.TryGetValue(name, out c) ? c : Color.white;
        }
    }

    /// <summary>
    /// Base of the renderers. <see cref="material"/> gives this renderer its own copy of the shared
    /// material on first use, as in Unity.
    /// </summary>
    public class Renderer : Component
    {
        [SerializeField]
        private bool m_Enabled = true;

        [SerializeField]
        private Material m_SharedMaterial;

        [System.NonSerialized]
        private Material m_InstanceMaterial;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return m_SharedMaterial; }
            set
            {
                m_SharedMaterial = value;
                m_InstanceMaterial = null;
            }
        }

        public Material material
        {
            get
            {
                if (m_SharedMaterial == null)
                {
                    return null;
                }
                if (m_InstanceMaterial == null || m_InstanceMaterial != m_SharedMaterial)
                {
                    m_InstanceMaterial = new Material(m_SharedMaterial) { name = m_SharedMaterial.name + " (Instance)" };
                    m_SharedMaterial = m_InstanceMaterial;
                }
                return m_InstanceMaterial;
            }
            set
            {
                m_SharedMaterial = value;
                m_InstanceMaterial = value;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary>Polyline renderer: the positions and widths are kept.</summary>
    public class LineRenderer : Renderer
    {
        [SerializeField]
        private List<Vector3> m_Positions = new List<Vector3>();

        [SerializeField]
        private float m_StartWidth = 1f;

        [SerializeField]
        private float m_EndWidth = 1f;

        [SerializeField]
        private float m_WidthMultiplier = 1f;

        [SerializeField]
        private bool m_Loop;

        public int positionCount
        {
            get { return m_Positions.Count; }
            set
            {
                while (m_Positions.Count < value)
                {
                    m_Positions.Add(Vector3.zero);
                }
                if (m_Positions.Count > value)
                {
                    m_Positions.RemoveRange(value, m_Positions.Count - value);
                }
            }
        }

        public float startWidth
        {
            get { return m_StartWidth; }
            set { m_StartWidth = value; }
        }

        public float endWidth
        {
            get { return m_EndWidth; }
            set { m_EndWidth = value; }
        }

        public float widthMultiplier
        {
            get { return m_WidthMultiplier; }
            set { m_WidthMultiplier = value; }
        }

        public bool loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        /// <summary>Sets one position; an index outside 0..positionCount-1 is ignored (Unity logs an error).</summary>
        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < m_Positions.Count)
            {
                m_Positions[index] = position;
            }
        }

        public Vector3 GetPosition(int index)
        {
            return index >= 0 && index < m_Positions.Count ? m_Positions[index] : Vector3.zero;
        }
    }

    /// <summary>Mesh data: vertices, normals and triangles (getters return copies, as in Unity).</summary>
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private int[] m_Triangles = new int[0];

        public Mesh()
        {
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_Normals.Clone(); }
            set { m_Normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set { m_Triangles = value == null ? new int[0] : (int[])value.Clone(); }
        }

        public Bounds bounds { get; set; }

        public void SetVertices(List<Vector3> inVertices)
        {
            m_Vertices = inVertices.ToArray();
        }

        public void SetTriangles(List<int> triangles, int submesh)
        {
            // The submesh argument is ignored and the list replaces the whole triangle array,
            // unlike Unity, where it picks which submesh gets the triangles.
            m_Triangles = triangles.ToArray();
        }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Triangles = new int[0];
        }

        /// <summary>No upload here; the data stays readable whatever the argument.</summary>
        public void UploadMeshData(bool markNoLongerReadable)
        {
        }

        /// <summary>Vertex normals as the normalised sum of the adjacent triangles' face normals.</summary>
        public void RecalculateNormals()
        {
            var result = new Vector3[m_Vertices.Length];
            for (int t = 0; t + 2 < m_Triangles.Length; t += 3)
            {
                int a = m_Triangles[t], b = m_Triangles[t + 1], c = m_Triangles[t + 2];
                Vector3 n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                result[a] = result[a] + n;
                result[b] = result[b] + n;
                result[c] = result[c] + n;
            }
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = result[i].normalized;
            }
            m_Normals = result;
        }

        /// <summary>Bounds enclosing the vertices.</summary>
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = new Vector3(System.Math.Min(min.x, v.x), System.Math.Min(min.y, v.y), System.Math.Min(min.z, v.z));
                max = new Vector3(System.Math.Max(max.x, v.x), System.Math.Max(max.y, v.y), System.Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
    }

    /// <summary>Holds a mesh; <see cref="mesh"/> gives this filter its own copy of the shared mesh on first use.</summary>
    public sealed class MeshFilter : Component
    {
        [SerializeField]
        private Mesh m_SharedMesh;

        [System.NonSerialized]
        private Mesh m_InstanceMesh;

        public Mesh sharedMesh
        {
            get { return m_SharedMesh; }
            set
            {
                m_SharedMesh = value;
                m_InstanceMesh = null;
            }
        }

        public Mesh mesh
        {
            get
            {
                if (m_SharedMesh == null)
                {
                    m_InstanceMesh = m_SharedMesh = new Mesh();
                }
                else if (m_InstanceMesh == null || m_InstanceMesh != m_SharedMesh)
                {
                    // Only vertices, normals and triangles are copied, so the copy's bounds keep
                    // their default value until RecalculateBounds is called, unlike Unity, whose
                    // instance copy keeps all of the shared mesh's data.
                    Mesh copy = new Mesh { name = m_SharedMesh.name + " Instance" };
                    copy.vertices = m_SharedMesh.vertices;
                    copy.normals = m_SharedMesh.normals;
                    copy.triangles = m_SharedMesh.triangles;
                    m_InstanceMesh = m_SharedMesh = copy;
                }
                return m_InstanceMesh;
            }
            set
            {
                m_SharedMesh = value;
                m_InstanceMesh = value;
            }
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>The current render target (null = the screen).</summary>
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
            : this(width, height, depth, RenderTextureFormat.ARGB32)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }
    }

    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The pivot argument is ignored and no pivot is kept, unlike Unity, where the sprite's
            // pivot reflects it.
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public static class Graphics
    {
        /// <summary>No drawing happens here.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }

    public static class SystemInfo
    {
        /// <summary>Host: the render texture formats this device lacks (none unless set; cleared by Engine.Reset).</summary>
        public static readonly System.Collections.Generic.List<RenderTextureFormat> unsupportedRenderTextureFormats = new System.Collections.Generic.List<RenderTextureFormat>();

        /// <summary>Every format counts as supported unless the host listed it as unsupported.</summary>
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
        {
            return !unsupportedRenderTextureFormats.Contains(format);
        }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
    }

    public class GUIContent
    {
        public GUIContent()
        {
        }

        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; } = string.Empty;
    }

    /// <summary>Scene-view gizmos: nothing is drawn; colour and matrix are kept.</summary>
    public static class Gizmos
    {
        private static Matrix4x4? s_Matrix;

        public static Color color { get; set; } = Color.white;

        public static Matrix4x4 matrix
        {
            get
            {
                if (s_Matrix == null)
                {
                    s_Matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);
                }
                return s_Matrix.Value;
            }
            set { s_Matrix = value; }
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }
    }
}
