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
        static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();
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
        public int maximumLOD { get; set; } = -1;
        public int renderQueue => 2000;
        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        public static int PropertyToID(string name)
        {
            if (!s_PropertyIds.TryGetValue(name, out int id))
            {
                id = s_PropertyIds.Count + 1;
                s_PropertyIds[name] = id;
            }
            return id;
        }

        public static void SetGlobalFloat(string propertyName, float value) => s_Globals[propertyName] = value;
        public static void SetGlobalInt(string propertyName, int value) => s_Globals[propertyName] = (float)value;
        public static void SetGlobalVector(string propertyName, Vector4 value) => s_Globals[propertyName] = value;
        public static void SetGlobalColor(string propertyName, Color value) => s_Globals[propertyName] = value;
        public static void SetGlobalTexture(string propertyName, Texture value) => s_Globals[propertyName] = value;
        public static void SetGlobalMatrix(string propertyName, Matrix4x4 value) => s_Globals[propertyName] = value;
        public static float GetGlobalFloat(string propertyName) => s_Globals.TryGetValue(propertyName, out object v) && v is float f ? f : 0f;
        public static Vector4 GetGlobalVector(string propertyName) => s_Globals.TryGetValue(propertyName, out object v) && v is Vector4 f ? f : Vector4.zero;
        public static void EnableKeyword(string keyword) => s_Globals["keyword:" + keyword] = true;
        public static void DisableKeyword(string keyword) => s_Globals.Remove("keyword:" + keyword);
        public static bool IsKeywordEnabled(string keyword) => s_Globals.ContainsKey("keyword:" + keyword);
        public static void WarmupAllShaders() { }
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
        [Obsolete("Creating materials from shader source string is no longer supported. Use Shader assets instead.")]
        public Material(string contents) { shader = Shader.Find("Hidden/Internal"); }

        internal override Object CloneAsset() => new Material(this);

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public int passCount => 1;
        public string[] shaderKeywords
        {
            get { string[] a = new string[m_Keywords.Count]; m_Keywords.CopyTo(a); return a; }
            set { m_Keywords.Clear(); if (value != null) m_Keywords.UnionWith(value); }
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        static string Key(int id) => "#" + id;

        public bool HasProperty(string propertyName) => m_Props.ContainsKey(propertyName) || propertyName == "_Color" || propertyName == "_MainTex";
        public bool HasProperty(int nameID) => m_Props.ContainsKey(Key(nameID));

        public void SetColor(string propertyName, Color color) => m_Props[propertyName] = color;
        public void SetColor(int nameID, Color color) => m_Props[Key(nameID)] = color;
        public Color GetColor(string propertyName) => m_Props.TryGetValue(propertyName, out object v) && v is Color c ? c : (propertyName == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f));
        public Color GetColor(int nameID) => m_Props.TryGetValue(Key(nameID), out object v) && v is Color c ? c : new Color(0f, 0f, 0f, 0f);
        public void SetFloat(string propertyName, float value) => m_Props[propertyName] = value;
        public void SetFloat(int nameID, float value) => m_Props[Key(nameID)] = value;
        public float GetFloat(string propertyName) => m_Props.TryGetValue(propertyName, out object v) && v is float f ? f : 0f;
        public float GetFloat(int nameID) => m_Props.TryGetValue(Key(nameID), out object v) && v is float f ? f : 0f;
        public void SetInt(string propertyName, int value) => SetFloat(propertyName, value);
        public int GetInt(string propertyName) => (int)GetFloat(propertyName);
        public void SetVector(string propertyName, Vector4 vector) => m_Props[propertyName] = vector;
        public void SetVector(int nameID, Vector4 vector) => m_Props[Key(nameID)] = vector;
        public Vector4 GetVector(string propertyName) => m_Props.TryGetValue(propertyName, out object v) && v is Vector4 f ? f : Vector4.zero;
        public void SetMatrix(string propertyName, Matrix4x4 matrix) => m_Props[propertyName] = matrix;
        public Matrix4x4 GetMatrix(string propertyName) => m_Props.TryGetValue(propertyName, out object v) && v is Matrix4x4 m ? m : Matrix4x4.identity;
        public void SetTexture(string propertyName, Texture texture) => m_Props[propertyName] = texture;
        public void SetTexture(int nameID, Texture texture) => m_Props[Key(nameID)] = texture;
        public Texture GetTexture(string propertyName) => m_Props.TryGetValue(propertyName, out object v) ? v as Texture : null;
        public Texture GetTexture(int nameID) => m_Props.TryGetValue(Key(nameID), out object v) ? v as Texture : null;
        public void SetTextureOffset(string propertyName, Vector2 offset) => m_Props[propertyName + "_ST.offset"] = offset;
        public Vector2 GetTextureOffset(string propertyName) => m_Props.TryGetValue(propertyName + "_ST.offset", out object v) && v is Vector2 o ? o : Vector2.zero;
        public void SetTextureScale(string propertyName, Vector2 scale) => m_Props[propertyName + "_ST.scale"] = scale;
        public Vector2 GetTextureScale(string propertyName) => m_Props.TryGetValue(propertyName + "_ST.scale", out object v) && v is Vector2 o ? o : Vector2.one;
        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);
        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            foreach (KeyValuePair<string, object> kv in mat.m_Props) m_Props[kv.Key] = kv.Value;
        }
        public bool SetPass(int pass) => true;
        public string GetTag(string tag, bool searchFallbacks) => "";
        public string GetTag(string tag, bool searchFallbacks, string defaultValue) => defaultValue;
        public void Lerp(Material start, Material end, float t)
        {
            if (start == null || end == null) return;
            foreach (KeyValuePair<string, object> kv in start.m_Props)
            {
                if (!end.m_Props.TryGetValue(kv.Key, out object e)) continue;
                if (kv.Value is Color a && e is Color b) m_Props[kv.Key] = Color.Lerp(a, b, t);
                else if (kv.Value is float fa && e is float fb) m_Props[kv.Key] = Mathf.Lerp(fa, fb, t);
            }
        }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        public void SetFloat(string name, float value) => m_Props[name] = value;
        public void SetColor(string name, Color value) => m_Props[name] = value;
        public void SetVector(string name, Vector4 value) => m_Props[name] = value;
        public void SetTexture(string name, Texture value) => m_Props[name] = value;
        public float GetFloat(string name) => m_Props.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public Vector4 GetVector(string name) => m_Props.TryGetValue(name, out object v) && v is Vector4 f ? f : Vector4.zero;
        public void Clear() => m_Props.Clear();
        public bool isEmpty => m_Props.Count == 0;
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
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Vector2[] uv3 { get; set; } = new Vector2[0];
        public Vector2[] uv4 { get; set; } = new Vector2[0];
        [Obsolete("Property Mesh.uv1 has been deprecated. Use Mesh.uv2 instead (UnityUpgradable) -> uv2", true)]
        public Vector2[] uv1 { get => uv2; set => uv2 = value; }
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32
        {
            get { Color32[] r = new Color32[colors.Length]; for (int i = 0; i < r.Length; i++) r[i] = colors[i]; return r; }
            set { Color[] r = new Color[value?.Length ?? 0]; for (int i = 0; i < r.Length; i++) r[i] = value[i]; colors = r; }
        }
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public int blendShapeCount => 0;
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
        public int[] GetIndices(int submesh) => GetTriangles(submesh);
        public MeshTopology GetTopology(int submesh) => submesh >= 0 && submesh < m_Topology.Count ? m_Topology[submesh] : MeshTopology.Triangles;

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

        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds) => SetIndices(indices, topology, submesh);

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices?.ToArray();
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals?.ToArray() ?? new Vector3[0];
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            Vector2[] a = uvs?.ToArray() ?? new Vector2[0];
            switch (channel) { case 0: uv = a; break; case 1: uv2 = a; break; case 2: uv3 = a; break; default: uv4 = a; break; }
        }
        public void SetColors(List<Color> inColors) => colors = inColors?.ToArray() ?? new Color[0];
        public void SetColors(List<Color32> inColors) => colors32 = inColors?.ToArray() ?? new Color32[0];
        public void SetTangents(List<Vector4> inTangents) => tangents = inTangents?.ToArray() ?? new Vector4[0];
        public void SetUVs(int channel, List<Vector3> uvs)
        {
            List<Vector2> flat = new List<Vector2>();
            if (uvs != null) foreach (Vector3 v in uvs) flat.Add(v);
            SetUVs(channel, flat);
        }
        public void SetUVs(int channel, List<Vector4> uvs)
        {
            List<Vector2> flat = new List<Vector2>();
            if (uvs != null) foreach (Vector4 v in uvs) flat.Add(v);
            SetUVs(channel, flat);
        }
        public void GetNormals(List<Vector3> result) { result.Clear(); result.AddRange(normals); }
        public void GetColors(List<Color> result) { result.Clear(); result.AddRange(colors); }
        public void GetColors(List<Color32> result) { result.Clear(); result.AddRange(colors32); }
        public void GetTangents(List<Vector4> result) { result.Clear(); result.AddRange(tangents); }
        public void GetUVs(int channel, List<Vector2> result)
        {
            result.Clear();
            switch (channel) { case 0: result.AddRange(uv); break; case 1: result.AddRange(uv2); break; case 2: result.AddRange(uv3); break; default: result.AddRange(uv4); break; }
        }
        public void GetTriangles(List<int> result, int submesh) { result.Clear(); result.AddRange(GetTriangles(submesh)); }
        public void GetIndices(List<int> result, int submesh) { result.Clear(); result.AddRange(GetTriangles(submesh)); }
        public void GetVertices(List<Vector3> result) { result.Clear(); result.AddRange(m_Vertices); }

        public void Clear() => Clear(true);

        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            normals = new Vector3[0];
            tangents = new Vector4[0];
            uv = uv2 = uv3 = uv4 = new Vector2[0];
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

        public void RecalculateTangents() { }
        public void Optimize() { }
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLogerReadable) { }

        public void CombineMeshes(CombineInstance[] combine) => CombineMeshes(combine, true, true);
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) => CombineMeshes(combine, mergeSubMeshes, true);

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
        public Vector4 lightmapScaleOffset { get; set; }
        public Vector4 realtimeLightmapScaleOffset { get; set; }
    }

    public struct BoneWeight
    {
        public float weight0 { get; set; }
        public float weight1 { get; set; }
        public float weight2 { get; set; }
        public float weight3 { get; set; }
        public int boneIndex0 { get; set; }
        public int boneIndex1 { get; set; }
        public int boneIndex2 { get; set; }
        public int boneIndex3 { get; set; }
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
        public bool isVisible => m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        [Obsolete("Property castShadows has been deprecated. Use shadowCastingMode instead.")]
        public bool castShadows { get => shadowCastingMode != ShadowCastingMode.Off; set => shadowCastingMode = value ? ShadowCastingMode.On : ShadowCastingMode.Off; }
        public bool receiveShadows { get; set; } = true;
        public bool useLightProbes { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public Transform probeAnchor { get; set; }
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        public bool isPartOfStaticBatch => false;
        public Matrix4x4 localToWorldMatrix => transform != null ? transform.localToWorldMatrix : Matrix4x4.identity;
        public Matrix4x4 worldToLocalMatrix => transform != null ? transform.worldToLocalMatrix : Matrix4x4.identity;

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

        public Material[] materials
        {
            get
            {
                Material[] r = new Material[m_Materials.Length];
                for (int i = 0; i < r.Length; i++) r[i] = Instance(i);
                return r;
            }
            set
            {
                m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
                m_Instanced = new bool[m_Materials.Length];
                for (int i = 0; i < m_Instanced.Length; i++) m_Instanced[i] = true;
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

        public void SetPropertyBlock(MaterialPropertyBlock properties) { m_Block = properties; }
        public void GetPropertyBlock(MaterialPropertyBlock dest) { }
        MaterialPropertyBlock m_Block;
    }

    public class MeshRenderer : Renderer
    {
        public Mesh additionalVertexStreams { get; set; }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public SkinQuality quality { get; set; } = SkinQuality.Auto;
        public bool updateWhenOffscreen { get; set; }
        public Bounds localBounds { get; set; }
        public bool skinnedMotionVectors { get; set; }
        public void BakeMesh(Mesh mesh)
        {
            if (mesh == null || sharedMesh == null) return;
            mesh.Clear();
            mesh.vertices = sharedMesh.vertices;
            mesh.triangles = sharedMesh.triangles;
            mesh.normals = sharedMesh.normals;
            mesh.uv = sharedMesh.uv;
        }
        public float GetBlendShapeWeight(int index) => 0f;
        public void SetBlendShapeWeight(int index, float value) { }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];
        public bool useWorldSpace { get; set; } = true;
        public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, Math.Max(0, value)); }
        public int numPositions { get => positionCount; set => positionCount = value; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public void SetVertexCount(int count) => positionCount = count;
        public void SetPosition(int index, Vector3 position) { if (index >= 0 && index < m_Positions.Length) m_Positions[index] = position; }
        public Vector3 GetPosition(int index) => index >= 0 && index < m_Positions.Length ? m_Positions[index] : Vector3.zero;
        public void SetPositions(Vector3[] positions) => m_Positions = positions != null ? (Vector3[])positions.Clone() : new Vector3[0];
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public bool autodestruct { get; set; }
        public void Clear() { }
    }

    public sealed class BillboardRenderer : Renderer { }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float bounceIntensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; } = LightShadows.None;
        public float shadowStrength { get; set; } = 1f;
        public float shadowBias { get; set; } = 0.05f;
        public LightRenderMode renderMode { get; set; }
        public int cullingMask { get; set; } = -1;
        public Texture cookie { get; set; }
        public Flare flare { get; set; }
        public bool alreadyLightmapped { get; set; }
        public bool isBaked => false;
    }

    public sealed class Flare : Object { }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.fadeTransitionWidth = 0f;
            this.renderers = renderers;
        }
    }

    public sealed class LODGroup : Component
    {
        LOD[] m_LODs = new LOD[0];
        public Vector3 localReferencePoint { get; set; }
        public float size { get; set; } = 1f;
        public int lodCount => m_LODs.Length;
        public LODFadeMode fadeMode { get; set; }
        public bool animateCrossFading { get; set; }
        public bool enabled { get; set; } = true;
        public LOD[] GetLODs() => (LOD[])m_LODs.Clone();
        public void SetLODs(LOD[] lods) => m_LODs = lods != null ? (LOD[])lods.Clone() : new LOD[0];
        [Obsolete("Use SetLODs instead.")]
        public void SetLODS(LOD[] lods) => SetLODs(lods);
        public void RecalculateBounds() { }
        public void ForceLOD(int index) { }
        public static float crossFadeAnimationDuration { get; set; } = 0.5f;
    }

    public sealed class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
        public static void Blit(Texture source, Material mat) { }
        public static void Blit(Texture source, Material mat, int pass) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
        public static void DrawTexture(Rect screenRect, Texture texture) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
        public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }
        public static string deviceName => SystemInfo.graphicsDeviceName;
        public static RenderBuffer activeColorBuffer => new RenderBuffer();
        public static RenderBuffer activeDepthBuffer => new RenderBuffer();
    }

    public struct RenderBuffer { }

    public sealed class QualitySettings
    {
        static readonly string[] s_Names = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        static int s_Level = 3;

        internal static void Reset() { s_Level = 3; }

        public static string[] names => (string[])s_Names.Clone();
        public static int GetQualityLevel() => s_Level;
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) => s_Level = Mathf.Clamp(index, 0, s_Names.Length - 1);
        public static void IncreaseLevel() => SetQualityLevel(s_Level + 1);
        public static void DecreaseLevel() => SetQualityLevel(s_Level - 1);
        public static void IncreaseLevel(bool applyExpensiveChanges) => SetQualityLevel(s_Level + 1);
        public static void DecreaseLevel(bool applyExpensiveChanges) => SetQualityLevel(s_Level - 1);
        [Obsolete("Use GetQualityLevel and SetQualityLevel")]
        public static QualityLevel currentLevel { get => (QualityLevel)s_Level; set => s_Level = (int)value; }

        public static int pixelLightCount { get; set; } = 4;
        public static ShadowProjection shadowProjection { get; set; }
        public static int shadowCascades { get; set; } = 1;
        public static float shadowDistance { get; set; } = 40f;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; }
        public static int masterTextureLimit { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; }
        public static float lodBias { get; set; } = 1f;
        public static int maximumLODLevel { get; set; }
        public static int particleRaycastBudget { get; set; } = 256;
        public static bool softParticles { get; set; }
        public static bool softVegetation { get; set; }
        public static bool realtimeReflectionProbes { get; set; }
        public static bool billboardsFaceCameraPosition { get; set; }
        public static int maxQueuedFrames { get; set; } = 2;
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static BlendWeights blendWeights { get; set; } = BlendWeights.FourBones;
        public static float asyncUploadTimeSlice { get; set; } = 2f;
        public static int asyncUploadBufferSize { get; set; } = 4;
        public static ColorSpace activeColorSpace => ColorSpace.Gamma;
        public static ColorSpace desiredColorSpace => ColorSpace.Gamma;
    }
}

namespace UnityEngine.Rendering
{
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume = 4 }
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
}
