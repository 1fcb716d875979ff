// Stand-in for Unity's Camera, CanvasGroup and RectTransformUtility: pinhole projection maths and UI group flags, no rendering. Not the real engine.
namespace UnityEngine
{
    /// <summary>
    /// A perspective camera: projects with a plain pinhole model (vertical fieldOfView) onto its
    /// target texture's size, or Screen.width x Screen.height without one.
    /// </summary>
    public class Camera : Behaviour
    {
        /// <summary>Every camera made, in the order made (a faster lookup than a scene search); destroyed ones are dropped when met.</summary>
        internal static readonly System.Collections.Generic.List<Camera> all = new System.Collections.Generic.List<Camera>();

        [SerializeField]
        private float m_FieldOfView = 60f;

        [SerializeField]
        private RenderTexture m_TargetTexture;

        /// <summary>The first enabled Camera on an active GameObject tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                all.RemoveAll(c => c.destroyed);
                foreach (Camera camera in all)
                {
                    if (camera.enabled && camera.gameObject.activeInHierarchy && !camera.gameObject.isAsset && camera.CompareTag("MainCamera"))
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView
        {
            get { return m_FieldOfView; }
            set { m_FieldOfView = value; }
        }

        public RenderTexture targetTexture
        {
            get { return m_TargetTexture; }
            set { m_TargetTexture = value; }
        }

        public int pixelWidth
        {
            get { return m_TargetTexture != null ? m_TargetTexture.width : Screen.width; }
        }

        public int pixelHeight
        {
            get { return m_TargetTexture != null ? m_TargetTexture.height : Screen.height; }
        }

        /// <summary>Screen pixels (origin bottom-left); z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 d = position - t.position;
            float x = Vector3.Dot(d, t.right);
            float y = Vector3.Dot(d, t.up);
            float z = Vector3.Dot(d, t.forward);
            float w = pixelWidth;
            float h = pixelHeight;
            float tanHalf = (float)System.Math.Tan(m_FieldOfView * 0.5f * System.Math.PI / 180.0);
            float aspect = w / h;
            float sx = (x / (z * tanHalf * aspect) + 1f) * 0.5f * w;
            float sy = (y / (z * tanHalf) + 1f) * 0.5f * h;
            return new Vector3(sx, sy, z);
        }

        /// <summary>Ray from the camera position through a screen pixel.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            Transform t = transform;
            float w = pixelWidth;
            float h = pixelHeight;
            float tanHalf = (float)System.Math.Tan(m_FieldOfView * 0.5f * System.Math.PI / 180.0);
            float nx = pos.x / w * 2f - 1f;
            float ny = pos.y / h * 2f - 1f;
            Vector3 dir = t.forward + t.right * (nx * tanHalf * (w / h)) + t.up * (ny * tanHalf);
            return new Ray(t.position, dir.normalized);
        }
    }

    /// <summary>Alpha and interaction flags for a UI subtree.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField]
        private float m_Alpha = 1f;

        [SerializeField]
        private bool m_Interactable = true;

        [SerializeField]
        private bool m_BlocksRaycasts = true;

        [SerializeField]
        private bool m_IgnoreParentGroups = false;

        public float alpha
        {
            get { return m_Alpha; }
            set { m_Alpha = System.Math.Clamp(value, 0f, 1f); }
        }

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public bool blocksRaycasts
        {
            get { return m_BlocksRaycasts; }
            set { m_BlocksRaycasts = value; }
        }

        public bool ignoreParentGroups
        {
            get { return m_IgnoreParentGroups; }
            set { m_IgnoreParentGroups = value; }
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Casts the screen point onto the rectangle's plane (straight along +z for a null camera, i.e. a
        /// screen-space overlay canvas) and returns the hit in the rectangle's local space. False when the
        /// ray misses the plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Ray ray = cam != null
                ? cam.ScreenPointToRay(screenPoint)
                : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
            Vector3 normal = rect.forward;
            float denom = Vector3.Dot(ray.direction, normal);
            if (System.Math.Abs(denom) < 1e-6f)
            {
                return false;
            }
            float enter = Vector3.Dot(rect.position - ray.origin, normal) / denom;
            if (enter <= 0f)
            {
                return false;
            }
            Vector3 world = ray.origin + ray.direction * enter;
            Vector3 local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}
