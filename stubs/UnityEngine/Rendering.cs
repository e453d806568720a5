// Stand-in for the Unity engine: materials, shaders, meshes, renderers, lights, LOD groups,
// Graphics and QualitySettings. No renderer is written: these keep the values the code sets and
// reads back.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        internal static readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();

        Shader() { }

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (!s_Shaders.TryGetValue(name, out Shader s) || s.m_Destroyed)
            {
                s = new Shader { name = name };
                s_Shaders[name] = s;
            }
            return s;
        }

        public bool isSupported => true;
        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        public static void SetGlobalFloat(string propertyName, float value) => s_Globals[propertyName] = value;
        public static void SetGlobalVector(string propertyName, Vector4 value) => s_Globals[propertyName] = value;
        public static void SetGlobalTexture(string propertyName, Texture value) => s_Globals[propertyName] = value;
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        readonly HashSet<string> m_Keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source)
        {
            if (source == null) return;
            shader = source.shader;
            name = source.name;
            foreach (KeyValuePair<string, object> kv in source.m_Props) m_Props[kv.Key] = kv.Value;
            m_Keywords.UnionWith(source.m_Keywords);
            renderQueue = source.renderQueue;
        }

        internal override Object CloneAsset() => new Material(this);

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public bool HasProperty(string propertyName) => m_Props.ContainsKey(propertyName) || propertyName == "_Color" || propertyName == "_MainTex";

        public void SetColor(string propertyName, Color color) => m_Props[propertyName] = color;
        public Color GetColor(string propertyName) => m_Props.TryGetValue(propertyName, out object v) && v is Color c ? c : (propertyName == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f));
        public void SetFloat(string propertyName, float value) => m_Props[propertyName] = value;
        public void SetVector(string propertyName, Vector4 vector) => m_Props[propertyName] = vector;
        public void SetTexture(string propertyName, Texture texture) => m_Props[propertyName] = texture;
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        List<int[]> m_Triangles = new List<int[]> { new int[0] };
        List<MeshTopology> m_Topology = new List<MeshTopology> { MeshTopology.Triangles };
        Bounds m_Bounds;

        public Mesh() { name = ""; }

        internal override Object CloneAsset()
        {
            Mesh m = (Mesh)base.CloneAsset();
            m.m_Vertices = (Vector3[])m_Vertices.Clone();
            m.m_Triangles = new List<int[]>();
            foreach (int[] t in m_Triangles) m.m_Triangles.Add((int[])t.Clone());
            m.m_Topology = new List<MeshTopology>(m_Topology);
            m.normals = (Vector3[])normals.Clone();
            m.uv = (Vector2[])uv.Clone();
            m.colors = (Color[])colors.Clone();
            return m;
        }

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }
        public int vertexCount => m_Vertices.Length;
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32
        {
            get { Color32[] r = new Color32[colors.Length]; for (int i = 0; i < r.Length; i++) r[i] = colors[i]; return r; }
            set { Color[] r = new Color[value?.Length ?? 0]; for (int i = 0; i < r.Length; i++) r[i] = value[i]; colors = r; }
        }
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public bool isReadable => true;

        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] t in m_Triangles) all.AddRange(t);
                return all.ToArray();
            }
            set
            {
                m_Triangles = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] };
                m_Topology = new List<MeshTopology> { MeshTopology.Triangles };
            }
        }

        public int subMeshCount
        {
            get => m_Triangles.Count;
            set
            {
                while (m_Triangles.Count < value) { m_Triangles.Add(new int[0]); m_Topology.Add(MeshTopology.Triangles); }
                while (m_Triangles.Count > value && value > 0) { m_Triangles.RemoveAt(m_Triangles.Count - 1); m_Topology.RemoveAt(m_Topology.Count - 1); }
            }
        }

        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        public int[] GetTriangles(int submesh) => submesh >= 0 && submesh < m_Triangles.Count ? (int[])m_Triangles[submesh].Clone() : new int[0];

        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh >= m_Triangles.Count) subMeshCount = submesh + 1;
            m_Triangles[submesh] = triangles != null ? (int[])triangles.Clone() : new int[0];
            m_Topology[submesh] = MeshTopology.Triangles;
        }

        public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles?.ToArray(), submesh);

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            if (submesh >= m_Triangles.Count) subMeshCount = submesh + 1;
            m_Triangles[submesh] = indices != null ? (int[])indices.Clone() : new int[0];
            m_Topology[submesh] = topology;
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices?.ToArray();
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals?.ToArray() ?? new Vector3[0];
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            Vector2[] a = uvs?.ToArray() ?? new Vector2[0];
            switch (channel) { case 0: uv = a; break; case 1: uv2 = a; break; }
        }
        public void SetColors(List<Color32> inColors) => colors32 = inColors?.ToArray() ?? new Color32[0];

        public void Clear() => Clear(true);

        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            normals = new Vector3[0];
            uv = uv2 = new Vector2[0];
            colors = new Color[0];
            boneWeights = new BoneWeight[0];
            m_Triangles = new List<int[]> { new int[0] };
            m_Topology = new List<MeshTopology> { MeshTopology.Triangles };
            m_Bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            for (int s = 0; s < m_Triangles.Count; s++)
            {
                if (m_Topology[s] != MeshTopology.Triangles) continue;
                int[] t = m_Triangles[s];
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    if (t[i] >= n.Length || t[i + 1] >= n.Length || t[i + 2] >= n.Length) continue;
                    Vector3 fn = Vector3.Cross(m_Vertices[t[i + 1]] - m_Vertices[t[i]], m_Vertices[t[i + 2]] - m_Vertices[t[i]]);
                    n[t[i]] += fn; n[t[i + 1]] += fn; n[t[i + 2]] += fn;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }

        public void Optimize() { }
        public void MarkDynamic() { }

        public void CombineMeshes(CombineInstance[] combine) => CombineMeshes(combine, true, true);

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            List<Vector3> verts = new List<Vector3>();
            List<Vector3> norms = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<int[]> subs = new List<int[]>();
            List<int> merged = new List<int>();
            foreach (CombineInstance ci in combine ?? new CombineInstance[0])
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                int offset = verts.Count;
                Matrix4x4 mat = ci.transform;
                bool identity = !useMatrices || mat == Matrix4x4.zero;
                foreach (Vector3 v in m.m_Vertices) verts.Add(identity ? v : mat.MultiplyPoint3x4(v));
                Vector3[] mn = m.normals;
                for (int i = 0; i < m.m_Vertices.Length; i++)
                    norms.Add(i < mn.Length ? (identity ? mn[i] : mat.MultiplyVector(mn[i]).normalized) : Vector3.up);
                Vector2[] mu = m.uv;
                for (int i = 0; i < m.m_Vertices.Length; i++) uvs.Add(i < mu.Length ? mu[i] : Vector2.zero);
                int[] tris = m.GetTriangles(Mathf.Clamp(ci.subMeshIndex, 0, Math.Max(0, m.subMeshCount - 1)));
                int[] shifted = new int[tris.Length];
                for (int i = 0; i < tris.Length; i++) shifted[i] = tris[i] + offset;
                if (mergeSubMeshes) merged.AddRange(shifted);
                else subs.Add(shifted);
            }
            Clear();
            m_Vertices = verts.ToArray();
            normals = norms.ToArray();
            uv = uvs.ToArray();
            if (mergeSubMeshes) m_Triangles = new List<int[]> { merged.ToArray() };
            else m_Triangles = subs.Count > 0 ? subs : new List<int[]> { new int[0] };
            m_Topology = new List<MeshTopology>();
            for (int i = 0; i < m_Triangles.Count; i++) m_Topology.Add(MeshTopology.Triangles);
            RecalculateBounds();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public struct BoneWeight
    {
        public int boneIndex0 { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }

        /// <summary>Like Unity: the first read makes this filter's own copy of the shared mesh.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) { m_Mesh = new Mesh(); m_Owned = true; }
                else if (!m_Owned)
                {
                    Mesh copy = (Mesh)m_Mesh.CloneAsset();
                    copy.name = m_Mesh.name + " Instance";
                    m_Mesh = copy;
                    m_Owned = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Owned = true; }
        }
        bool m_Owned;

        internal override void OnCloned(Component src) { m_Owned = false; }
    }

    public class Renderer : Component
    {
        internal Material[] m_Materials = new Material[0];
        bool[] m_Instanced = new bool[0];
        bool m_Enabled = true;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool useLightProbes { get; set; } = true;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);

        public virtual Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 size = Vector3.one;
                Vector3 center = Vector3.zero;
                MeshFilter mf = m_GameObject != null ? m_GameObject.GetComponent<MeshFilter>() : null;
                if (mf != null && mf.sharedMesh != null)
                {
                    center = mf.sharedMesh.bounds.center;
                    size = mf.sharedMesh.bounds.size;
                }
                return Physics.WorldBounds(t, center, size);
            }
        }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) { m_Materials = new Material[1]; m_Instanced = new bool[1]; }
                m_Materials[0] = value;
                m_Instanced[0] = false;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set
            {
                m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
                m_Instanced = new bool[m_Materials.Length];
            }
        }

        /// <summary>Like Unity: the first read makes this renderer's own copy of the material.</summary>
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0) return null;
                return Instance(0);
            }
            set
            {
                if (m_Materials.Length == 0) { m_Materials = new Material[1]; m_Instanced = new bool[1]; }
                m_Materials[0] = value;
                m_Instanced[0] = true;
            }
        }

        Material Instance(int i)
        {
            if (m_Instanced.Length != m_Materials.Length) Array.Resize(ref m_Instanced, m_Materials.Length);
            if (!m_Instanced[i] && m_Materials[i] != null)
            {
                Material copy = new Material(m_Materials[i]);
                copy.name = m_Materials[i].name + " (Instance)";
                m_Materials[i] = copy;
            }
            m_Instanced[i] = true;
            return m_Materials[i];
        }

        internal override void OnCloned(Component src)
        {
            m_Instanced = new bool[m_Materials.Length];
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public SkinQuality quality { get; set; } = SkinQuality.Auto;
        public bool updateWhenOffscreen { get; set; }
    }

    public sealed class Light : Behaviour
    {
    }

    public sealed class LODGroup : Component
    {
    }

    public sealed class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
    }

    public sealed class QualitySettings
    {
        static readonly string[] s_Names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        static int s_Level = 3;

        internal static void Reset() { s_Level = 3; }

        public static int GetQualityLevel() => s_Level;
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => s_Level = Mathf.Clamp(index, 0, s_Names.Length - 1);
    }
}

namespace UnityEngine.Rendering
{
    public enum ReflectionProbeUsage { Off, BlendProbes }
}
