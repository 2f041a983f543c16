// Stand-in for UnityEngine (engine components): renderers, materials, shaders, text mesh, light, projector; state only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the state of shaders, materials, renderers and mesh filters without drawing anything.
    /// Reading Renderer.material or MeshFilter.mesh swaps in a copy owned by that component. A
    /// once-a-frame pass sets each renderer's isVisible from its world bounds against the main
    /// camera alone, unlike Unity, where any camera, including the editor's scene view, counts.
    /// </summary>
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        // Any name is found: the stand-in has no shader library to miss from.
        public static Shader Find(string name)
        {
            Shader s;
            if (!s_Shaders.TryGetValue(name ?? "", out s))
            {
                s = new Shader();
                s.name = name;
                s_Shaders[name ?? ""] = s;
            }
            return s;
        }
    }

    // Properties are kept by name; "_Color" is color and "_MainTex" is mainTexture.
    public class Material : Object
    {
        private Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        private Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
        private Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        private Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
        private Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();
        internal Renderer m_Owner;
        private int m_RenderQueue = -1;
        private int m_OwnerId;

        // A copy made by Object.Instantiate keeps the values but no longer shares them.
        private void Own()
        {
            if (m_OwnerId == GetInstanceID()) return;
            m_OwnerId = GetInstanceID();
            m_Colors = new Dictionary<string, Color>(m_Colors);
            m_Floats = new Dictionary<string, float>(m_Floats);
            m_Vectors = new Dictionary<string, Vector4>(m_Vectors);
            m_Textures = new Dictionary<string, Texture>(m_Textures);
            m_Offsets = new Dictionary<string, Vector2>(m_Offsets);
            m_Scales = new Dictionary<string, Vector2>(m_Scales);
        }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_RenderQueue = source.m_RenderQueue;
            foreach (var kv in source.m_Colors) m_Colors[kv.Key] = kv.Value;
            foreach (var kv in source.m_Floats) m_Floats[kv.Key] = kv.Value;
            foreach (var kv in source.m_Vectors) m_Vectors[kv.Key] = kv.Value;
            foreach (var kv in source.m_Textures) m_Textures[kv.Key] = kv.Value;
            foreach (var kv in source.m_Offsets) m_Offsets[kv.Key] = kv.Value;
            foreach (var kv in source.m_Scales) m_Scales[kv.Key] = kv.Value;
        }

        public Shader shader { get; set; }

        public int renderQueue { get { return m_RenderQueue; } set { m_RenderQueue = value; } }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        /// <summary>
        /// Only names that were set or copied from another material count here, and an offset or
        /// scale set on its own does not. In Unity the answer comes from the shader, so "_Color" on
        /// a Standard material is found even before anything sets it.
        /// </summary>
        public bool HasProperty(string name)
        {
            return m_Colors.ContainsKey(name) || m_Floats.ContainsKey(name) || m_Vectors.ContainsKey(name) || m_Textures.ContainsKey(name);
        }

        public void SetColor(string name, Color value) { Own(); m_Colors[name] = value; }

        // An unset "_Color" reads white, like a fresh material's tint; other unset colours read clear.
        public Color GetColor(string name)
        {
            Color c;
            if (m_Colors.TryGetValue(name, out c)) return c;
            return name == "_Color" ? Color.white : new Color(0f, 0f, 0f, 0f);
        }

        public void SetFloat(string name, float value) { Own(); m_Floats[name] = value; }

        public float GetFloat(string name)
        {
            float f;
            return m_Floats.TryGetValue(name, out f) ? f : 0f;
        }

        public void SetVector(string name, Vector4 value) { Own(); m_Vectors[name] = value; }

        public Vector4 GetVector(string name)
        {
            Vector4 v;
            return m_Vectors.TryGetValue(name, out v) ? v : new Vector4(0f, 0f, 0f, 0f);
        }

        public void SetTexture(string name, Texture value) { Own(); m_Textures[name] = value; }

        public Texture GetTexture(string name)
        {
            Texture t;
            return m_Textures.TryGetValue(name, out t) ? t : null;
        }

        public void SetTextureOffset(string name, Vector2 value) { Own(); m_Offsets[name] = value; }

        public Vector2 GetTextureOffset(string name)
        {
            Vector2 v;
            return m_Offsets.TryGetValue(name, out v) ? v : Vector2.zero;
        }

        public void SetTextureScale(string name, Vector2 value) { Own(); m_Scales[name] = value; }

        public Vector2 GetTextureScale(string name)
        {
            Vector2 v;
            return m_Scales.TryGetValue(name, out v) ? v : Vector2.one;
        }
    }

    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];

        public bool enabled { get; set; } = true;

        // Seen by the main camera (see UpdateVisibility); a new renderer counts as seen until the frame's end.
        public bool isVisible { get; internal set; } = true;

        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { SetFirst(value); }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        // Like Unity, the first read gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                Material m = Own(sharedMaterial);
                if (!ReferenceEquals(m, sharedMaterial)) SetFirst(m);
                return m;
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                m_Materials = Array.ConvertAll(m_Materials, Own);
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; }
        }

        // The array is replaced, never changed in place: a copy made by Instantiate may share it.
        private void SetFirst(Material m)
        {
            Material[] a = new Material[Math.Max(1, m_Materials.Length)];
            Array.Copy(m_Materials, a, m_Materials.Length);
            a[0] = m;
            m_Materials = a;
        }

        private Material Own(Material m)
        {
            if (m != null && ReferenceEquals(m.m_Owner, this)) return m;
            Material copy = m == null ? new Material(Shader.Find("Standard")) : new Material(m);
            copy.name = (m == null ? "Default-Material" : m.name) + " (Instance)";
            copy.m_Owner = this;
            return copy;
        }

        // World-space box of the local bounds through the object's transform.
        public Bounds bounds
        {
            get
            {
                Bounds local = localBounds;
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 c = local.center, e = local.extents;
                Bounds b = new Bounds(m.MultiplyPoint3x4(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    b.Encapsulate(m.MultiplyPoint3x4(c + corner));
                }
                return b;
            }
        }

        internal virtual Bounds localBounds { get { return new Bounds(Vector3.zero, Vector3.zero); } }

        // Once a frame after LateUpdate: a renderer on an active object is visible while it is enabled and its bounds
        // reach into the main camera's view; on a change its object's components get OnBecameVisible/OnBecameInvisible.
        internal static void UpdateVisibility()
        {
            Camera camera = Camera.main;
            if (camera == null) return;
            foreach (Component c in EngineLoop.components.ToArray())
            {
                Renderer r = c as Renderer;
                if (r == null || r.m_Destroyed || !r.gameObject.activeInHierarchy) continue;
                bool visible = r.enabled && camera.Sees(r.bounds);
                if (visible == r.isVisible) continue;
                r.isVisible = visible;
                foreach (Component other in r.gameObject.m_Components.ToArray())
                {
                    if (!other.m_Destroyed && other.m_Awoken) EngineLoop.Send(other, visible ? "OnBecameVisible" : "OnBecameInvisible");
                }
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds localBounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                return f != null && f.sharedMesh != null ? f.sharedMesh.bounds : base.localBounds;
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
        public Mesh sharedMesh { get; set; }

        internal override Bounds localBounds { get { return sharedMesh != null ? sharedMesh.bounds : base.localBounds; } }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        internal override Bounds localBounds { get { return sprite != null ? sprite.bounds : base.localBounds; } }
    }

    /// <summary>
    /// Nothing is added, so its bounds are the zero-size box at the object's position from
    /// Renderer.localBounds, while Unity's cover the live particles; visibility is judged from that
    /// box alone.
    /// </summary>
    public class ParticleSystemRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        private Mesh m_Mesh;

        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

        // Like Unity, reading mesh gives this filter its own copy of a shared mesh.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null || !ReferenceEquals(m_Mesh.m_Owner, this))
                {
                    Mesh copy = m_Mesh == null ? new Mesh() : m_Mesh.Copy();
                    copy.name = (m_Mesh == null ? "" : m_Mesh.name) + " Instance";
                    copy.m_Owner = this;
                    m_Mesh = copy;
                }
                return m_Mesh;
            }
            set { sharedMesh = value; }
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
    }

    public class Projector : Behaviour
    {
        public Material material { get; set; }
        public float orthographicSize { get; set; } = 10f;
    }
}
