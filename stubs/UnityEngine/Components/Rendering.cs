// Stand-in for UnityEngine.Shader, Material, Mesh, MeshFilter, Renderer, Graphics, Gizmos,
// QualitySettings, RenderSettings, GUIElement and GUITexture (the engine is not available here):
// nothing is drawn. Shaders are placeholders found by name; materials, meshes, global shader values,
// quality level and render settings keep what the game sets and give it back; drawing calls do nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_found = new Dictionary<string, Shader>();
        private static readonly HashSet<string> s_keywords = new HashSet<string>();
        private static readonly Dictionary<string, Vector4> s_vectors = new Dictionary<string, Vector4>();
        private static readonly Dictionary<string, float> s_floats = new Dictionary<string, float>();

        [SerializeField] private int m_MaximumLOD = -1;

        /// <summary>A placeholder shader with that name (the same object for the same name).</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) { return null; }
            Shader s;
            if (!s_found.TryGetValue(name, out s) || s == null) { s_found[name] = s = new Shader { name = name }; }
            return s;
        }

        public int maximumLOD { get { return m_MaximumLOD; } set { m_MaximumLOD = value; } }
        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        public static void EnableKeyword(string keyword) { s_keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_keywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { return s_keywords.Contains(keyword); }

        public static void SetGlobalColor(string propertyName, Color color) { s_vectors[propertyName] = color; }
        public static void SetGlobalVector(string propertyName, Vector4 vec) { s_vectors[propertyName] = vec; }
        public static void SetGlobalFloat(string propertyName, float value) { s_floats[propertyName] = value; }

        public static Color GetGlobalColor(string propertyName) { Vector4 v; return s_vectors.TryGetValue(propertyName, out v) ? (Color)v : new Color(0f, 0f, 0f, 0f); }
        public static Vector4 GetGlobalVector(string propertyName) { Vector4 v; return s_vectors.TryGetValue(propertyName, out v) ? v : Vector4.zero; }
        public static float GetGlobalFloat(string propertyName) { float f; return s_floats.TryGetValue(propertyName, out f) ? f : 0f; }
    }

    public class Material : Object
    {
        /// <summary>One property value a material keeps (serialized, so copies and loaded materials have them).</summary>
        [Serializable]
        internal sealed class Property
        {
            public string name;
            public Vector4 vector;
            public float value;
            public Texture texture;
        }

        [SerializeField] private Shader m_Shader;
        [SerializeField] private List<Property> m_SavedProperties = new List<Property>();
        [SerializeField] private List<string> m_ShaderKeywords = new List<string>();

        private Material() { }

        public Material(Shader shader)
        {
            m_Shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        public Material(Material source)
        {
            if (source == null) { throw new ArgumentNullException("source"); }
            name = source.name;
            m_Shader = source.m_Shader;
            m_ShaderKeywords = new List<string>(source.m_ShaderKeywords);
            foreach (Property p in source.m_SavedProperties)
            {
                m_SavedProperties.Add(new Property { name = p.name, vector = p.vector, value = p.value, texture = p.texture });
            }
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        private Property Find(string name, bool create)
        {
            Property p = m_SavedProperties.Find(x => x.name == name);
            if (p == null && create) { m_SavedProperties.Add(p = new Property { name = name }); }
            return p;
        }

        public bool HasProperty(string propertyName) { return Find(propertyName, false) != null; }

        public void SetColor(string propertyName, Color color) { Find(propertyName, true).vector = color; }
        public Color GetColor(string propertyName) { Property p = Find(propertyName, false); return p != null ? (Color)p.vector : new Color(0f, 0f, 0f, 0f); }
        public void SetVector(string propertyName, Vector4 vector) { Find(propertyName, true).vector = vector; }
        public Vector4 GetVector(string propertyName) { Property p = Find(propertyName, false); return p != null ? p.vector : Vector4.zero; }
        public void SetFloat(string propertyName, float value) { Find(propertyName, true).value = value; }
        public float GetFloat(string propertyName) { Property p = Find(propertyName, false); return p != null ? p.value : 0f; }
        public void SetTexture(string propertyName, Texture texture) { Find(propertyName, true).texture = texture; }
        public Texture GetTexture(string propertyName) { Property p = Find(propertyName, false); return p != null ? p.texture : null; }

        public void EnableKeyword(string keyword) { if (!m_ShaderKeywords.Contains(keyword)) { m_ShaderKeywords.Add(keyword); } }
        public void DisableKeyword(string keyword) { m_ShaderKeywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_ShaderKeywords.Contains(keyword); }

        /// <summary>Nothing is drawn: the pass is "set" if the material has a shader.</summary>
        public bool SetPass(int pass) { return m_Shader != null; }
    }

    public sealed class Mesh : Object
    {
        [SerializeField] private Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] private int[] m_Triangles = new int[0];
        [SerializeField] private Vector2[] m_UV = new Vector2[0];
        [SerializeField] private Vector3[] m_Normals = new Vector3[0];
        [SerializeField] private Vector4[] m_Tangents = new Vector4[0];
        [SerializeField] private Color[] m_Colors = new Color[0];
        [SerializeField] private Bounds m_LocalAABB;

        public Mesh() { }

        private static T[] Copy<T>(T[] a) { return a != null ? (T[])a.Clone() : new T[0]; }

        public Vector3[] vertices { get { return Copy(m_Vertices); } set { m_Vertices = Copy(value); } }
        public Vector2[] uv { get { return Copy(m_UV); } set { m_UV = Copy(value); } }
        public Vector3[] normals { get { return Copy(m_Normals); } set { m_Normals = Copy(value); } }
        public Vector4[] tangents { get { return Copy(m_Tangents); } set { m_Tangents = Copy(value); } }
        public Color[] colors { get { return Copy(m_Colors); } set { m_Colors = Copy(value); } }
        public Bounds bounds { get { return m_LocalAABB; } set { m_LocalAABB = value; } }

        /// <summary>As Unity: assigning triangles recalculates the bounds.</summary>
        public int[] triangles
        {
            get { return Copy(m_Triangles); }
            set
            {
                int[] t = Copy(value);
                foreach (int i in t)
                {
                    if (i < 0 || i >= m_Vertices.Length)
                    {
                        Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                        return;
                    }
                }
                m_Triangles = t;
                RecalculateBounds();
            }
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_LocalAABB = new Bounds(); return; }
            Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 v in m_Vertices) { b.Encapsulate(v); }
            m_LocalAABB = b;
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        [NonSerialized] private bool m_instanced;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_instanced = false; } }

        /// <summary>As Unity: the first read makes this filter its own copy of the shared mesh.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && !m_instanced)
                {
                    Mesh copy = (Mesh)Instantiate(m_Mesh);
                    copy.name = m_Mesh.name + " Instance";
                    m_Mesh = copy;
                    m_instanced = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_instanced = value != null; }
        }
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        [NonSerialized] private bool[] m_instanced = new bool[0];

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { SetMaterial(0, value, false); }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; m_instanced = new bool[m_Materials.Length]; }
        }

        /// <summary>As Unity: reading makes this renderer its own copy of its first shared material.</summary>
        public Material material
        {
            get { return Instance(0); }
            set { SetMaterial(0, value, true); }
        }

        public Material[] materials
        {
            get
            {
                Material[] result = new Material[m_Materials.Length];
                for (int i = 0; i < result.Length; ++i) { result[i] = Instance(i); }
                return result;
            }
            set
            {
                sharedMaterials = value;
                for (int i = 0; i < m_instanced.Length; ++i) { m_instanced[i] = true; }
            }
        }

        private void SetMaterial(int index, Material value, bool instanced)
        {
            if (m_Materials.Length <= index)
            {
                Array.Resize(ref m_Materials, index + 1);
            }
            if (m_instanced.Length != m_Materials.Length) { Array.Resize(ref m_instanced, m_Materials.Length); }
            m_Materials[index] = value;
            m_instanced[index] = instanced;
        }

        private Material Instance(int index)
        {
            if (index >= m_Materials.Length || m_Materials[index] == null) { return null; }
            if (m_instanced.Length != m_Materials.Length) { Array.Resize(ref m_instanced, m_Materials.Length); }
            if (!m_instanced[index])
            {
                Material copy = new Material(m_Materials[index]);
                copy.name = m_Materials[index].name + " (Instance)";
                m_Materials[index] = copy;
                m_instanced[index] = true;
            }
            return m_Materials[index];
        }

        /// <summary>The world-space box of the mesh on the same object (a point at the transform without one).</summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                Mesh mesh = filter != null ? filter.sharedMesh : null;
                if (mesh == null) { return new Bounds(transform.position, Vector3.zero); }
                Bounds local = mesh.bounds;
                Matrix4x4 m = transform.localToWorldMatrix;
                Bounds b = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
                for (int i = 0; i < 8; ++i)
                {
                    Vector3 e = local.extents;
                    b.Encapsulate(m.MultiplyPoint3x4(local.center + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
                }
                return b;
            }
        }

        /// <summary>Enabled, active, and with its bounds' centre inside the view of some enabled camera.</summary>
        public bool isVisible
        {
            get
            {
                if (!m_Enabled || m_gameObject == null || !m_gameObject.activeInHierarchy) { return false; }
                Vector3 c = bounds.center;
                foreach (Camera cam in Camera.allCameras)
                {
                    Vector3 v = cam.WorldToViewportPoint(c);
                    if (v.z >= cam.nearClipPlane && v.z <= cam.farClipPlane && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f) { return true; }
                }
                return false;
            }
        }
    }

    public static class Graphics
    {
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }

    public sealed class QualitySettings : Object
    {
        private static int s_level = 2;

        private static readonly string[] s_names = { "MobileLo", "MobileMed", "MobileHi" };

        /// <summary>The levels the game's code asks for by name (its project settings are not here).</summary>
        public static string[] names { get { return (string[])s_names.Clone(); } }

        public static int GetQualityLevel() { return s_level; }
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            if (index < 0 || index >= s_names.Length) { return; }
            s_level = index;
        }
    }

    public sealed class RenderSettings : Object
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
    }

    public class GUIElement : Behaviour { }

    public sealed class GUITexture : GUIElement { }
}
