// Stand-in for Unity's Camera (host engine, not rebuilt): Camera.main and a perspective WorldToViewportPoint.
using System;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private int m_CullingMask = -1;
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private float m_FarClipPlane = 1000f;
        [SerializeField] private Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        [SerializeField] private float m_Depth;

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
        public float depth { get { return m_Depth; } set { m_Depth = value; } }
        public float aspect => (float)Screen.width / Screen.height;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        // For the host: the main camera is the first enabled Camera on an active scene object tagged "MainCamera";
        // failing that, one on an object named "Main Camera"; failing that, the first enabled Camera.
        public static Camera main
        {
            get
            {
                Camera named = null, any = null;
                foreach (Camera c in Runtime.Live<Camera>())
                {
                    if (!c.enabled || !c.gameObject.activeInHierarchy) continue;
                    if (c.gameObject.tag == "MainCamera") return c;
                    if (named == null && c.gameObject.name == "Main Camera") named = c;
                    if (any == null) any = c;
                }
                return named ?? any;
            }
        }

        // x, y in 0..1 across the screen (aspect 1920/1080), z = distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tanHalf = (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = Math.Abs(v.z) < 1e-6f ? 1e-6f : v.z;
            return new Vector3(0.5f + 0.5f * v.x / (z * tanHalf * aspect), 0.5f + 0.5f * v.y / (z * tanHalf), v.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 vp = WorldToViewportPoint(position);
            return new Vector3(vp.x * Screen.width, vp.y * Screen.height, vp.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float tanHalf = (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * position.z * tanHalf * aspect, (position.y - 0.5f) * 2f * position.z * tanHalf, position.z);
            return transform.position + transform.rotation * local;
        }
    }
}
