// Stands in for Unity 4's rendering data: Renderer (bounds for visibility), Material property store, Shader, Texture(2D), Mesh, MeshFilter. Nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> _found = new Dictionary<string, Shader>();
        public static Shader Find(string name)
        {
            Shader s;
            // Any name gives a shader here, made on first use and cached by name; Unity's
            // Shader.Find gives null for a name it does not know.
            if (!_found.TryGetValue(name, out s)) _found[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        private Dictionary<string, object> _props = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            _props = new Dictionary<string, object>(source._props);
        }
        private T Get<T>(string property, T otherwise) { object v; return _props.TryGetValue(property, out v) && v is T ? (T)v : otherwise; }
        public void SetTexture(string property, Texture texture) { _props[property] = texture; }
        public Texture GetTexture(string property) { return Get<Texture>(property, null); }
        public void SetFloat(string property, float value) { _props[property] = value; }
        public float GetFloat(string property) { return Get(property, 0f); }
        public void SetColor(string property, Color color) { _props[property] = color; }
        public Color GetColor(string property) { return Get(property, new Color(0f, 0f, 0f, 0f)); }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width; this.height = height;
        }
        /// <summary>
        /// SetPixel stores nothing and Apply uploads nothing here, unlike Unity, so a texture built
        /// this way keeps no pixel data for any later reader.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
        private Vector2[] _uv = new Vector2[0];
        private Color[] _colors = new Color[0];
        private int[] _triangles = new int[0];
        public Bounds bounds;

        private static T[] Copy<T>(T[] a) { return a == null ? new T[0] : (T[])a.Clone(); }
        public Vector3[] vertices { get { return Copy(_vertices); } set { _vertices = Copy(value); RecalculateBounds(); } }
        public Vector3[] normals { get { return Copy(_normals); } set { _normals = Copy(value); } }
        public Vector2[] uv { get { return Copy(_uv); } set { _uv = Copy(value); } }
        public Color[] colors { get { return Copy(_colors); } set { _colors = Copy(value); } }
        public Color32[] colors32
        {
            get { var r = new Color32[_colors.Length]; for (int i = 0; i < r.Length; i++) r[i] = _colors[i]; return r; }
            set { _colors = new Color[value == null ? 0 : value.Length]; for (int i = 0; i < _colors.Length; i++) _colors[i] = value[i]; }
        }
        public int[] triangles { get { return Copy(_triangles); } set { _triangles = Copy(value); } }

        public void Clear() { _vertices = new Vector3[0]; _normals = new Vector3[0]; _uv = new Vector2[0]; _colors = new Color[0]; _triangles = new int[0]; }
        public void MarkDynamic() { }
        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 lo = _vertices[0], hi = _vertices[0];
            foreach (var v in _vertices) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
            bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            for (int i = 0; i + 2 < _triangles.Length; i += 3)
            {
                int a = _triangles[i], b = _triangles[i + 1], c = _triangles[i + 2];
                if (a >= n.Length || b >= n.Length || c >= n.Length) continue;
                Vector3 f = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = n;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        private int _meshOwner; // the instance id of the filter whose own copy sharedMesh is
        /// <summary>This filter's own copy of the shared mesh, made on first use (clones make theirs).</summary>
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null) { sharedMesh = new Mesh(); _meshOwner = GetInstanceID(); }
                else if (_meshOwner != GetInstanceID()) { sharedMesh = (Mesh)Instantiate(sharedMesh); sharedMesh.name = sharedMesh.name.Replace("(Clone)", " Instance"); _meshOwner = GetInstanceID(); }
                return sharedMesh;
            }
            set { sharedMesh = value; _meshOwner = GetInstanceID(); }
        }
    }

    public class Renderer : Component
    {
        private bool _enabled = true;
        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        public bool castShadows = true, receiveShadows = true;
        private Material[] _materials = new Material[0];
        private int _materialOwner;

        public Material sharedMaterial
        {
            get { return _materials.Length > 0 ? _materials[0] : null; }
            set { if (_materials.Length == 0) _materials = new Material[1]; else _materials = (Material[])_materials.Clone(); _materials[0] = value; _materialOwner = 0; }
        }
        public Material[] sharedMaterials { get { return (Material[])_materials.Clone(); } set { _materials = value == null ? new Material[0] : (Material[])value.Clone(); _materialOwner = 0; } }
        /// <summary>This renderer's own copies of its materials, made on first use, as in Unity.</summary>
        public Material[] materials
        {
            get
            {
                if (_materialOwner != GetInstanceID())
                {
                    _materials = (Material[])_materials.Clone();
                    for (int i = 0; i < _materials.Length; i++)
                        if (_materials[i] != null) _materials[i] = new Material(_materials[i]) { name = _materials[i].name + " (Instance)" };
                    _materialOwner = GetInstanceID();
                }
                return (Material[])_materials.Clone();
            }
            set { sharedMaterials = value; _materialOwner = GetInstanceID(); }
        }
        public Material material
        {
            get { var m = materials; return m.Length > 0 ? m[0] : null; }
            set { sharedMaterial = value; _materialOwner = GetInstanceID(); }
        }

        protected virtual Mesh BoundsMesh { get { var f = GetComponent<MeshFilter>(); return f != null ? f.sharedMesh : null; } }

        /// <summary>World box of the mesh bounds (a unit cube without a mesh) through the transform.</summary>
        public Bounds bounds
        {
            get
            {
                Mesh m = BoundsMesh;
                Bounds local = m != null && m.bounds.size != Vector3.zero ? m.bounds : new Bounds(Vector3.zero, Vector3.one);
                Vector3 lo = Vector3.zero, hi = Vector3.zero;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 e = local.extents;
                    Vector3 p = transform.TransformPoint(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
                    if (i == 0) lo = hi = p; else { lo = Vector3.Min(lo, p); hi = Vector3.Max(hi, p); }
                }
                return new Bounds((lo + hi) * 0.5f, hi - lo);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        protected override Mesh BoundsMesh { get { return sharedMesh; } }
    }
}
