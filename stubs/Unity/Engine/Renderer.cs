// A stand-in for Unity's renderers and materials, written for this project (not Unity's code): they keep the values
// set on them and draw nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool m_Instanced;
        Bounds? m_Bounds;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { m_Materials = new[] { value }; m_Instanced = false; }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_Instanced = false; }
        }
        // As in Unity, reading material(s) gives this renderer its own copies of the shared materials.
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get { Instance(); return sharedMaterials; }
            set => sharedMaterials = value;
        }
        void Instance()
        {
            if (m_Instanced) return;
            for (int i = 0; i < m_Materials.Length; i++)
                if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
            m_Instanced = true;
        }

        // The world box around the object's mesh, unless set.
        public Bounds bounds
        {
            get
            {
                if (m_Bounds.HasValue) return m_Bounds.Value;
                var mf = GetComponent<MeshFilter>();
                var local = mf != null && mf.sharedMesh != null ? mf.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
                var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                var e = local.extents;
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return b;
            }
            set => m_Bounds = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly string[] s_Lit = { "_BaseColor", "_BaseMap", "_Color", "_MainTex", "_Metallic", "_Smoothness", "_Glossiness",
            "_BumpMap", "_BumpScale", "_EmissionColor", "_EmissionMap", "_OcclusionMap", "_OcclusionStrength", "_MetallicGlossMap",
            "_Surface", "_Blend", "_Cull", "_SrcBlend", "_DstBlend", "_ZWrite", "_AlphaClip", "_Cutoff", "_SpecularHighlights",
            "_EnvironmentReflections", "_ReceiveShadows", "_SpecColor", "_SpecGlossMap", "_WorkflowMode", "_QueueOffset" };
        static readonly string[] s_Unlit = { "_BaseColor", "_BaseMap", "_Color", "_MainTex", "_Surface", "_Blend", "_Cull",
            "_SrcBlend", "_DstBlend", "_ZWrite", "_AlphaClip", "_Cutoff", "_QueueOffset" };
        static readonly string[] s_Legacy = { "_Color", "_MainTex" };

        internal readonly HashSet<string> m_Properties;

        Shader(string name)
        {
            this.name = name;
            m_Properties = new HashSet<string>(name.EndsWith("/Lit") || name.EndsWith("Simple Lit") || name == "Standard" ? s_Lit
                : name.Contains("Unlit") ? s_Unlit : s_Legacy);
        }

        // Never null: the project's shaders are named by it, and the stand-in knows their usual properties.
        public static Shader Find(string name)
        {
            // An unknown name makes a new shader here, while Unity's Shader.Find returns null when
            // no shader has that name.
            if (!s_Shaders.TryGetValue(name, out var s)) s_Shaders[name] = s = new Shader(name);
            return s;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        readonly HashSet<string> m_Keywords = new HashSet<string>();

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;

        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name; renderQueue = source.renderQueue;
            foreach (var p in source.m_Colors) m_Colors[p.Key] = p.Value;
            foreach (var p in source.m_Floats) m_Floats[p.Key] = p.Value;
            foreach (var p in source.m_Textures) m_Textures[p.Key] = p.Value;
            m_Keywords.UnionWith(source.m_Keywords);
        }

        string MainColor => HasShaderProperty("_BaseColor") ? "_BaseColor" : "_Color";
        bool HasShaderProperty(string n) => shader != null && shader.m_Properties.Contains(n);

        public Color color { get => GetColor(MainColor); set => SetColor(MainColor, value); }

        /// <summary>
        /// Any name already set on this material also counts here, while Unity checks only the
        /// shader's properties.
        /// </summary>
        public bool HasProperty(string name)
            => HasShaderProperty(name) || m_Colors.ContainsKey(name) || m_Floats.ContainsKey(name)
               || m_Textures.ContainsKey(name);

        public void SetColor(string name, Color value) => m_Colors[name] = value;
        public Color GetColor(string name)
            => m_Colors.TryGetValue(name, out var c) ? c : name == "_Color" || name == "_BaseColor" ? Color.white : new Color(0f, 0f, 0f, 0f);
        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out var f) ? f : 0f;
        public void SetTexture(string name, Texture value) => m_Textures[name] = value;
        public Texture GetTexture(string name) => m_Textures.TryGetValue(name, out var t) ? t : null;

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum BlendMode { One = 1, SrcAlpha = 5 }
    public enum RenderQueue { Transparent = 3000 }
}
