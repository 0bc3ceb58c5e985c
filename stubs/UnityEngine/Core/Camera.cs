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

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float aspect => (float)Screen.width / Screen.height;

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
    }
}
