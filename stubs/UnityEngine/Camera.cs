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

        internal static void ResetAll() { s_Cameras.Clear(); current = null; }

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

        public static Camera current { get; internal set; }

        public static Camera[] allCameras
        {
            get
            {
                List<Camera> list = new List<Camera>();
                foreach (Camera c in s_Cameras) if (Usable(c)) list.Add(c);
                list.Sort((a, b) => a.depth.CompareTo(b.depth));
                return list.ToArray();
            }
        }

        public static int allCamerasCount => allCameras.Length;

        public static int GetAllCameras(Camera[] cameras)
        {
            Camera[] all = allCameras;
            int n = Math.Min(all.Length, cameras.Length);
            Array.Copy(all, cameras, n);
            return n;
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0.02f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public RenderingPath actualRenderingPath => renderingPath == RenderingPath.UsePlayerSettings ? RenderingPath.Forward : renderingPath;
        public DepthTextureMode depthTextureMode { get; set; }
        public bool useOcclusionCulling { get; set; } = true;
        public bool hdr { get; set; }
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; } = true;
        public int targetDisplay { get; set; }
        public TransparencySortMode transparencySortMode { get; set; }
        public float[] layerCullDistances { get; set; } = new float[32];
        public bool layerCullSpherical { get; set; }
        public bool stereoEnabled => false;
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Transform t = transform;
                Matrix4x4 m = Matrix4x4.TRS(t.position, t.rotation, Vector3.one).inverse;
                // camera space looks down -z, as in Unity
                Matrix4x4 flip = Matrix4x4.Scale(new Vector3(1f, 1f, -1f));
                return flip * m;
            }
        }
        public Matrix4x4 projectionMatrix
        {
            get => orthographic
                ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
                : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            set { }
        }
        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;
        public void ResetProjectionMatrix() { }
        public void ResetAspect() { m_Aspect = null; }
        public void ResetWorldToCameraMatrix() { }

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
        public Vector3 velocity => Vector3.zero;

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

        public void Render() { }
        public void RenderWithShader(Shader shader, string replacementTag) { }
        public void SetReplacementShader(Shader shader, string replacementTag) { }
        public void ResetReplacementShader() { }
        public void CopyFrom(Camera other)
        {
            if (other == null) return;
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            orthographic = other.orthographic; orthographicSize = other.orthographicSize; depth = other.depth;
            cullingMask = other.cullingMask; backgroundColor = other.backgroundColor; clearFlags = other.clearFlags;
            rect = other.rect; targetTexture = other.targetTexture; renderingPath = other.renderingPath;
            if (transform != null && other.transform != null)
            {
                transform.position = other.transform.position;
                transform.rotation = other.transform.rotation;
            }
        }
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    [Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
    public enum TransparencySortMode { Default, Perspective, Orthographic, CustomAxis }
}
