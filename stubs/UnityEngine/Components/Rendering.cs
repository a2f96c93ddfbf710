// Stand-in for UnityEngine.Shader, Material, Mesh, MeshFilter, Renderer, Graphics, Gizmos,
// QualitySettings, RenderSettings, GUIElement and GUITexture (the engine is not available here):
// nothing is drawn. Shaders are placeholders found by name; materials, meshes, quality level and render
// settings keep what the game sets and give it back, global shader values are kept as set; drawing
// calls do nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_found = new Dictionary<string, Shader>();
        private static readonly HashSet<string> s_keywords = new HashSet<string>();
        private static readonly Dictionary<string, Vector4> s_vectors = new Dictionary<string, Vector4>();

        [SerializeField] private int m_MaximumLOD = -1;

        /// <summary>A placeholder shader with that name (the same object for the same name).</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) { return null; }
            Shader s;
            // Any non-empty name makes and caches a placeholder here, so a missing shader never
            // shows up as null. This differs from Unity, whose Find returns null for a shader it
            // cannot find. A null or empty name still gives null.
            if (!s_found.TryGetValue(name, out s) || s == null) { s_found[name] = s = new Shader { name = name }; }
            return s;
        }

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        public static void EnableKeyword(string keyword) { s_keywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { s_keywords.Remove(keyword); }

        public static void SetGlobalColor(string propertyName, Color color) { s_vectors[propertyName] = color; }
        public static void SetGlobalVector(string propertyName, Vector4 vec) { s_vectors[propertyName] = vec; }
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

        private Property Find(string name, bool create)
        {
            Property p = m_SavedProperties.Find(x => x.name == name);
            if (p == null && create) { m_SavedProperties.Add(p = new Property { name = name }); }
            return p;
        }

        public void SetColor(string propertyName, Color color) { Find(propertyName, true).vector = color; }
        public Color GetColor(string propertyName) { Property p = Find(propertyName, false); return p != null ? (Color)p.vector : new Color(0f, 0f, 0f, 0f); }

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

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
    }

    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material[] m_Materials = new Material[0];
        [NonSerialized] private bool[] m_instanced = new bool[0];

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        /// <summary>As Unity: reading makes this renderer its own copy of its first shared material.</summary>
        public Material material
        {
            get { return Instance(0); }
            set { SetMaterial(0, value, true); }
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
    }

    public static class Graphics
    {
        /// <summary>
        /// These bodies are empty, so no mesh is ever queued for a camera, unlike Unity, which
        /// draws it in that frame's rendering. The layer and camera arguments go unused.
        /// </summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public sealed class QualitySettings : Object
    {
        private static int s_level = 2;

        private static readonly string[] s_names = { "MobileLo", "MobileMed", "MobileHi" };

        /// <summary>The levels the game's code asks for by name (its project settings are not here).</summary>
        public static string[] names { get { return (string[])s_names.Clone(); } }

        public static int GetQualityLevel() { return s_level; }
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }

        /// <summary>
        /// applyExpensiveChanges is ignored, and only the stored index changes. In Unity, this
        /// argument decides whether costly changes such as anti-aliasing are applied at once.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            if (index < 0 || index >= s_names.Length) { return; }
            s_level = index;
        }
    }

    public sealed class RenderSettings : Object
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
    }

    public class GUIElement : Behaviour { }

    public sealed class GUITexture : GUIElement { }
}
