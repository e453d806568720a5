// Stand-in for the Unity engine (UnityEngine.Camera): no rendering; Camera.main is the enabled
// camera tagged MainCamera; world/screen/viewport conversions use a plain perspective (or
// orthographic) projection of the host's screen size.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> s_Cameras = new List<Camera>();

        internal static void ResetAll() { s_Cameras.Clear(); }

        public Camera()
        {
            s_Cameras.Add(this);
        }

        internal override void OnEngineDestroy()
        {
            s_Cameras.Remove(this);
            base.OnEngineDestroy();
        }

        static bool Usable(Camera c) => !c.m_Destroyed && c.m_GameObject != null && c.m_Enabled && c.m_GameObject.activeInHierarchy;

        public static Camera main
        {
            get
            {
                foreach (Camera c in s_Cameras)
                    if (Usable(c) && c.m_GameObject.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0.02f);
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;

        float? m_Aspect;
        public float aspect
        {
            get => m_Aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => m_Aspect = value;
        }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width;
                float h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
            set
            {
                float w = Screen.width, h = Screen.height;
                rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;

        // ---- conversions ---------------------------------------------------------------------

        /// <summary>World point to normalized device x/y (-1..1) and view depth z.</summary>
        Vector3 WorldToNdc(Vector3 world)
        {
            Transform t = transform;
            Vector3 v = Quaternion.Inverse(t.rotation) * (world - t.position);
            if (orthographic)
                return new Vector3(v.x / (orthographicSize * aspect), v.y / orthographicSize, v.z);
            float f = 1f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
            float z = Math.Abs(v.z) < 1e-6f ? 1e-6f : v.z;
            return new Vector3(v.x * f / aspect / z, v.y * f / z, v.z);
        }

        Vector3 NdcToWorld(float nx, float ny, float depth)
        {
            Transform t = transform;
            Vector3 v;
            if (orthographic)
                v = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, depth);
            else
            {
                float f = 1f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
                v = new Vector3(nx * aspect * depth / f, ny * depth / f, depth);
            }
            return t.position + t.rotation * v;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 n = WorldToNdc(position);
            return new Vector3((n.x + 1f) * 0.5f, (n.y + 1f) * 0.5f, n.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 vp = WorldToViewportPoint(position);
            return ViewportToScreenPoint(vp);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.width != 0f ? (position.x - r.x) / r.width : 0f, r.height != 0f ? (position.y - r.y) / r.height : 0f, position.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position) => NdcToWorld(position.x * 2f - 1f, position.y * 2f - 1f, position.z);

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Ray ViewportPointToRay(Vector3 position)
        {
            if (orthographic)
            {
                Vector3 o = NdcToWorld(position.x * 2f - 1f, position.y * 2f - 1f, nearClipPlane);
                return new Ray(o, transform.forward);
            }
            Vector3 near = NdcToWorld(position.x * 2f - 1f, position.y * 2f - 1f, nearClipPlane);
            Vector3 far = NdcToWorld(position.x * 2f - 1f, position.y * 2f - 1f, nearClipPlane + 1f);
            return new Ray(near, far - near);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
    }
}
