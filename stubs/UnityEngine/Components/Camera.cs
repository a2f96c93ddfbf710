// Stand-in for UnityEngine.Camera (the engine is not available here): nothing is drawn. It keeps its
// settings, and converts points between world and viewport space with Unity's perspective (or
// orthographic) projection from its transform, fieldOfView and the aspect of the Screen.
// Camera.current is null, as in Unity outside rendering.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        private static readonly List<Camera> s_enabled = new List<Camera>();

        [SerializeField] private Color m_BackGroundColor = new Color(0.192157f, 0.301961f, 0.474510f, 0.019608f);
        [SerializeField] private Rect m_NormalizedViewPortRect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] private float m_NearClipPlane = 0.3f;
        [SerializeField] private float m_FarClipPlane = 1000f;
        [SerializeField] private float m_FieldOfView = 60f;
        [SerializeField] private bool m_Orthographic;
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private int m_CullingMask = -1;
        [SerializeField] private float[] m_LayerCullDistances = new float[32];
        [NonSerialized] private float m_aspect = -1f;

        public static Camera current { get { return null; } }

        public Color backgroundColor { get { return m_BackGroundColor; } set { m_BackGroundColor = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = Mathf.Clamp(value, 0.00001f, 179f); } }
        [Obsolete("use orthographic")] public bool isOrthoGraphic { get { return m_Orthographic; } set { m_Orthographic = value; } }

        /// <summary>Per-layer far distances (0 = farClipPlane); Unity copies the 32 values in and out.</summary>
        public float[] layerCullDistances
        {
            get { return (float[])m_LayerCullDistances.Clone(); }
            set
            {
                if (value == null || value.Length != 32) { throw new UnityException("Array needs to contain exactly 32 floats for layerCullDistances."); }
                m_LayerCullDistances = (float[])value.Clone();
            }
        }

        public float aspect
        {
            get
            {
                if (m_aspect > 0f) { return m_aspect; }
                float h = pixelHeight;
                return h > 0f ? pixelWidth / h : 1f;
            }
            set { m_aspect = value; }
        }

        public Rect pixelRect
        {
            get
            {
                Rect r = m_NormalizedViewPortRect;
                return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height);
            }
        }

        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        /// <summary>x, y in 0..1 across the camera's view; z is the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfH = HalfHeightAt(local.z);
            float halfW = halfH * aspect;
            float x = halfW != 0f ? local.x / halfW : 0f;
            float y = halfH != 0f ? local.y / halfH : 0f;
            return new Vector3((x + 1f) * 0.5f, (y + 1f) * 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfH = HalfHeightAt(position.z);
            float halfW = halfH * aspect;
            Vector3 local = new Vector3((position.x * 2f - 1f) * halfW, (position.y * 2f - 1f) * halfH, position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>Half the view's height at a distance in front of the camera.</summary>
        private float HalfHeightAt(float distance)
        {
            if (m_Orthographic) { return m_OrthographicSize; }
            return distance * Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        private void OnEnable()
        {
            if (!s_enabled.Contains(this)) { s_enabled.Add(this); }
        }

        private void OnDisable() { s_enabled.Remove(this); }

        private void OnDestroy() { s_enabled.Remove(this); }
    }
}
