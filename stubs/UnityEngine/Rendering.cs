// Stand-in for the Unity engine: meshes keep their data and bounds, renderers and colliders give
// world bounds, textures really decode (StbImageSharp) and encode (StbImageWriteSharp). Nothing is
// drawn: shaders, materials and cameras only store what is set on them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Imitates Unity's mesh, renderer, collider, shader, material, texture and layer-mask types so
    /// that code can run without the engine. Renderers and colliders get world bounds by passing
    /// the eight corners of a local box through the transform and enclosing the results. Materials
    /// keep their properties in a dictionary keyed by the ids from Shader.PropertyToID. Textures
    /// hold RGBA bytes with the bottom row first, and rows are flipped when decoding or encoding.
    /// </summary>
    public enum CullMode { Off = 0, Front = 1, Back = 2 }

    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
}

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12 }

    public sealed class Mesh : Object
    {
        [SerializeField] private Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] private int[] m_Triangles = new int[0];
        [SerializeField] private Vector2[] m_Uv = new Vector2[0];
        [SerializeField] private Vector3[] m_Normals = new Vector3[0];
        [SerializeField] private Bounds m_Bounds;

        public Mesh() { name = ""; }

        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])value.Clone(); }
        public int[] triangles { get => (int[])m_Triangles.Clone(); set => m_Triangles = (int[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = (Vector2[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])value.Clone(); }
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }
        public int vertexCount => m_Vertices.Length;

        internal Vector3[] VerticesNoCopy => m_Vertices;
        internal int[] TrianglesNoCopy => m_Triangles;

        /// <summary>
        /// keepVertexLayout is ignored in this stub, whereas Unity uses it to decide whether the
        /// vertex attribute layout survives the clear.
        /// </summary>
        public void Clear(bool keepVertexLayout = true)
        {
            m_Vertices = new Vector3[0];
            m_Triangles = new int[0];
            m_Uv = new Vector2[0];
            m_Normals = new Vector3[0];
            m_Bounds = default;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = default;
                return;
            }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            m_Bounds = b;
        }

        public void RecalculateNormals()
        {
            var normals = new Vector3[m_Vertices.Length];
            for (var i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                var n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                normals[a] += n;
                normals[b] += n;
                normals[c] += n;
            }
            m_Normals = normals.Select(n => n.normalized).ToArray();
        }

        internal static Mesh CreatePrimitiveMesh(PrimitiveType type)
        {
            // Every primitive is given the unit cube's geometry; only its size matters here.
            var mesh = new Mesh { name = type.ToString() };
            var corners = new[]
            {
                new Vector3(-0.5f, -0.5f, -0.5f), new Vector3(0.5f, -0.5f, -0.5f), new Vector3(0.5f, 0.5f, -0.5f), new Vector3(-0.5f, 0.5f, -0.5f),
                new Vector3(-0.5f, -0.5f, 0.5f), new Vector3(0.5f, -0.5f, 0.5f), new Vector3(0.5f, 0.5f, 0.5f), new Vector3(-0.5f, 0.5f, 0.5f),
            };
            mesh.vertices = corners;
            mesh.triangles = new[]
            {
                0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7, 0, 1, 5, 0, 5, 4,
                3, 6, 2, 3, 7, 6, 0, 4, 7, 0, 7, 3, 1, 2, 6, 1, 6, 5,
            };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        internal static Bounds ToWorld(Bounds local, Transform t)
        {
            var min = local.min;
            var max = local.max;
            var first = true;
            var result = new Bounds();
            for (var i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                var world = t.TransformPoint(corner);
                if (first)
                {
                    result = new Bounds(world, Vector3.zero);
                    first = false;
                }
                else
                {
                    result.Encapsulate(world);
                }
            }
            return result;
        }
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        /// <summary>
        /// Reading mesh here returns the shared mesh itself, unlike Unity, which gives the filter
        /// its own copy on first read. Edits made through it here therefore reach every user of
        /// that mesh.
        /// </summary>
        public Mesh mesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public class Renderer : Component
    {
        [SerializeField] private Material[] m_Materials = new Material[0];
        [SerializeField] private bool m_Enabled = true;
        private bool instanced;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
                instanced = false;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set
            {
                m_Materials = (Material[])value.Clone();
                instanced = false;
            }
        }

        /// <summary>
        /// The first read makes the renderer's own copies of its materials.
        /// </summary>
        public Material material
        {
            get
            {
                Instance();
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                Instance();
                return sharedMaterials;
            }
            set => sharedMaterials = value;
        }

        private void Instance()
        {
            if (instanced) return;
            m_Materials = m_Materials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
            instanced = true;
        }

        public void GetSharedMaterials(List<Material> list)
        {
            list.Clear();
            list.AddRange(m_Materials);
        }

        public virtual Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                return mesh == null ? new Bounds(transform.position, Vector3.zero) : Mesh.ToWorld(mesh.bounds, transform);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class MeshCollider : Collider
    {
        [SerializeField] private Mesh m_Mesh;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }

        internal override void OnAdded()
        {
            if (m_Mesh == null) m_Mesh = GetComponent<MeshFilter>()?.sharedMesh;
        }

        public override Bounds bounds =>
            m_Mesh == null ? base.bounds : Mesh.ToWorld(m_Mesh.bounds, transform);
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }

        public override Bounds bounds => Mesh.ToWorld(new Bounds(m_Center, m_Size), transform);
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> PropertyIds = new Dictionary<string, int>();

        private Shader(string name) { this.name = name; }

        /// <summary>
        /// Any name gives a shader here, made on first request and reused afterwards, unlike Unity,
        /// which returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!Shaders.TryGetValue(name, out var shader))
            {
                shader = new Shader(name);
                Shaders[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            lock (PropertyIds)
            {
                if (!PropertyIds.TryGetValue(name, out var id))
                {
                    id = PropertyIds.Count + 1;
                    PropertyIds[name] = id;
                }
                return id;
            }
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> properties = new Dictionary<int, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader == null ? "" : shader.name;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            foreach (var p in source.properties) properties[p.Key] = p.Value;
        }

        private Material() { }

        internal override Object CloneAsset() => new Material(this) { name = name + "(Clone)" };

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        private T Get<T>(int id) => properties.TryGetValue(id, out var v) && v is T t ? t : default;

        public bool HasProperty(string name) => properties.ContainsKey(Shader.PropertyToID(name));
        public bool HasProperty(int id) => properties.ContainsKey(id);

        public void SetFloat(int id, float value) => properties[id] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public float GetFloat(int id) => Get<float>(id);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));

        public void SetInt(int id, int value) => properties[id] = (float)value;
        public void SetInt(string name, int value) => SetInt(Shader.PropertyToID(name), value);
        public int GetInt(int id) => (int)Get<float>(id);
        public int GetInt(string name) => GetInt(Shader.PropertyToID(name));

        public void SetTexture(int id, Texture value) => properties[id] = value;
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public Texture GetTexture(int id) => Get<Texture>(id);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));

        public void SetMatrix(int id, Matrix4x4 value) => properties[id] = value;
        public void SetMatrix(string name, Matrix4x4 value) => SetMatrix(Shader.PropertyToID(name), value);
        public Matrix4x4 GetMatrix(int id) => Get<Matrix4x4>(id);
        public Matrix4x4 GetMatrix(string name) => GetMatrix(Shader.PropertyToID(name));

        public void SetVector(int id, Vector4 value) => properties[id] = value;
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public Vector4 GetVector(int id) => Get<Vector4>(id);
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));

        public void SetColor(int id, Color value) => properties[id] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public Color GetColor(int id) => properties.TryGetValue(id, out var v) && v is Color c ? c : Color.white;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));

    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
    }

    public sealed class Texture2D : Texture
    {
        /// <summary>
        /// RGBA, four bytes a pixel, rows from the bottom up as the engine stores them.
        /// </summary>
        private byte[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// In this stub the format only labels the texture and mipChain is ignored: every pixel
        /// takes four bytes and no mip levels are kept.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            this.format = format;
            pixels = new byte[width * height * 4];
        }

        public TextureFormat format { get; private set; }

        /// <summary>
        /// Each read builds a new 4x4 white texture here, whereas Unity hands back one shared
        /// built-in texture.
        /// </summary>
        public static Texture2D whiteTexture
        {
            get
            {
                var t = new Texture2D(4, 4);
                for (var i = 0; i < t.pixels.Length; i++) t.pixels[i] = 255;
                return t;
            }
        }

        /// <summary>
        /// Decodes a PNG or JPEG into this texture. Data that does not decode leaves the engine's
        /// 8x8 red placeholder and returns false.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            try
            {
                var image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                width = image.Width;
                height = image.Height;
                pixels = FlipRows(image.Data, width, height);
                format = TextureFormat.RGBA32;
                return true;
            }
            catch (Exception)
            {
                width = 8;
                height = 8;
                pixels = new byte[8 * 8 * 4];
                for (var i = 0; i < pixels.Length; i += 4)
                {
                    pixels[i] = 255;
                    pixels[i + 3] = 255;
                }
                return false;
            }
        }

        public byte[] EncodeToPNG()
        {
            using var stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(FlipRows(pixels, width, height), width, height,
                StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            var i = (y * width + x) * 4;
            return new Color(pixels[i] / 255f, pixels[i + 1] / 255f, pixels[i + 2] / 255f, pixels[i + 3] / 255f);
        }

        /// <summary>
        /// Empty in this stub, where both arguments are ignored and nothing is uploaded, whereas
        /// Unity sends the pixels to the GPU here.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        private static byte[] FlipRows(byte[] data, int width, int height)
        {
            var flipped = new byte[data.Length];
            var row = width * 4;
            for (var y = 0; y < height; y++) Buffer.BlockCopy(data, y * row, flipped, (height - 1 - y) * row, row);
            return flipped;
        }
    }

    public struct LayerMask
    {
        /// <summary>
        /// The project's layer table (its TagManager settings) is not here: the built-in layers are
        /// known, and any other name gets the next free user layer when first asked for.
        /// </summary>
        private static readonly string[] Layers = new string[32];

        static LayerMask()
        {
            Layers[0] = "Default";
            Layers[1] = "TransparentFX";
            Layers[2] = "Ignore Raycast";
            Layers[4] = "Water";
            Layers[5] = "UI";
        }

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        /// <summary>
        /// Unity returns -1 for a name the project does not define. Here such a name takes the
        /// first free layer from 8 up, and -1 comes only once layers 8 to 31 are all taken.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (Layers)
            {
                var index = Array.IndexOf(Layers, layerName);
                if (index >= 0) return index;
                for (var i = 8; i < 32; i++)
                {
                    if (Layers[i] != null) continue;
                    Layers[i] = layerName;
                    return i;
                }
                return -1;
            }
        }

        public static int GetMask(params string[] layerNames)
        {
            var mask = 0;
            foreach (var n in layerNames)
            {
                var layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
