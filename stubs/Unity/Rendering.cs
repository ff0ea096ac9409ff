// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering): meshes, materials, shaders, textures, sprites,
// renderers, colliders, camera and light as plain data holders. Nothing is drawn: Camera.Render only clears its
// target to the background colour. Not the real engine; just enough for the plug-in to run.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType
    {
        OpenGL2 = 0, Direct3D9 = 1, Direct3D11 = 2, PlayStation3 = 3, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11,
        PlayStation4 = 13, XboxOne = 14, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21,
    }
}

namespace UnityEngine
{
    /// <summary>
    /// Only four formats are defined here; Unity's TextureFormat has many more members, and these
    /// four carry the same values there.
    /// </summary>
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7 }
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum LightType { Spot, Directional, Point }

    [Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4 }

    public class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
        private List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        private Bounds m_Bounds;

        public Mesh() { }

        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set
            {
                m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone();
                // Bounds are refit on every vertex assignment here; Unity does not refit bounds
                // when vertices are set, only when triangles are assigned.
                RecalculateBounds();
            }
        }

        /// <summary>
        /// Any length is accepted here; Unity rejects a normals array whose length differs from the
        /// vertex count.
        /// </summary>
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])(value ?? new Vector3[0]).Clone(); }

        public int[] triangles
        {
            get => m_SubMeshes.SelectMany(t => t).ToArray();
            // Assigning triangles here neither refits bounds nor checks indices against the vertex
            // count; Unity does both.
            set => m_SubMeshes = new List<int[]> { (int[])(value ?? new int[0]).Clone() };
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default; return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            m_Bounds = b;
        }

        // Area-weighted face normals summed per vertex.
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            foreach (var tris in m_SubMeshes)
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    var face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    n[a] += face; n[b] += face; n[c] += face;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();

        private Shader() { }

        public static int PropertyToID(string name)
        {
            if (!s_Ids.TryGetValue(name, out var id)) s_Ids[name] = id = s_Ids.Count + 1;
            return id;
        }

        // Any name gives a shader of that name (the same object while it lives).
        public static Shader Find(string name)
        {
            // Unity returns null when no shader has the name; this stub always makes one.
            if (!s_Found.TryGetValue(name, out var shader) || shader == null) s_Found[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    // Properties live in a dictionary: a material "has" a property once it was set on it or on the material it was
    // copied from.
    public class Material : Object
    {
        private readonly Dictionary<int, object> m_Props = new Dictionary<int, object>();
        private readonly HashSet<string> m_Keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            globalIlluminationFlags = source.globalIlluminationFlags;
            foreach (var p in source.m_Props) m_Props[p.Key] = p.Value;
            m_Keywords.UnionWith(source.m_Keywords);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        /// <summary>
        /// Unity's HasProperty asks whether the shader declares the property, so a declared
        /// property that was never set still counts; here only a stored value counts.
        /// </summary>
        public bool HasProperty(int nameID) => m_Props.ContainsKey(nameID);
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));

        public void SetFloat(int nameID, float value) => m_Props[nameID] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => m_Props[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => m_Props[nameID] = value;
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public Texture GetTexture(int nameID) => m_Props.TryGetValue(nameID, out var v) ? v as Texture : null;
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
    }

    public class Texture : Object
    {
        protected int m_Width, m_Height;

        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        private static Texture2D s_White;
        private Color[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = height;
            format = textureFormat;
            m_Pixels = new Color[width * height];
        }

        public TextureFormat format { get; private set; }

        public static Texture2D whiteTexture
        {
            get
            {
                if (s_White == null)
                {
                    s_White = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
                    s_White.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray());
                }
                return s_White;
            }
        }

        public Color32[] GetPixels32() => m_Pixels.Select(c => (Color32)c).ToArray();

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != m_Pixels.Length) throw new ArgumentException("SetPixels: wrong number of pixels.");
            m_Pixels = (Color[])colors.Clone();
        }

        public void SetPixel(int x, int y, Color color)
        {
            // Out-of-range coordinates are dropped here; Unity clamps or repeats them according to
            // wrapMode.
            if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = color;
        }

        /// <summary>
        /// Empty body: SetPixel and SetPixels store pixels at once, so nothing waits for Apply the
        /// way Unity's GPU copy does.
        /// </summary>
        public void Apply() { }

        // Copies from RenderTexture.active (whose pixels are only ever its clear colour); none active reads black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y;
                    var c = from != null ? from.PixelAt(sx, sy) : Color.black;
                    SetPixel(destX + x, destY + y, c);
                }
        }
    }

    public class RenderTexture : Texture
    {
        private Color[] m_Pixels;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
            m_Pixels = new Color[width * height];
        }

        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;

        public void Release() { }

        internal Color PixelAt(int x, int y) =>
            x >= 0 && y >= 0 && x < m_Width && y < m_Height ? m_Pixels[y * m_Width + x] : Color.clear;

        internal void Clear(Color color)
        {
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = color;
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        // pivot is normalized (0..1 of the rect); Sprite.pivot reports it in pixels, as Unity does.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite
        {
            texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit,
            name = texture != null ? texture.name : "",
        };

        public Bounds bounds
        {
            get
            {
                var size = rect.size / pixelsPerUnit;
                var center = (rect.size * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }
    }

    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];
        private bool m_Enabled = true;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = (Material[])(value ?? new Material[0]).Clone(); }

        // The local bounds (mesh or sprite) carried to world space; without any, a point at the position.
        public Bounds bounds
        {
            get
            {
                Bounds? local = LocalBounds();
                if (local == null) return new Bounds(transform.position, Vector3.zero);
                var m = transform.localToWorldMatrix;
                var b = local.Value;
                Bounds result = default;
                for (int i = 0; i < 8; i++)
                {
                    var corner = b.center + Vector3.Scale(b.extents, new Vector3((i & 1) != 0 ? 1 : -1, (i & 2) != 0 ? 1 : -1, (i & 4) != 0 ? 1 : -1));
                    var p = m.MultiplyPoint3x4(corner);
                    if (i == 0) result = new Bounds(p, Vector3.zero);
                    else result.Encapsulate(p);
                }
                return result;
            }
        }

        internal virtual Bounds? LocalBounds()
        {
            var filter = GetComponent<MeshFilter>();
            return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : (Bounds?)null;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        internal override Bounds? LocalBounds() => sharedMesh != null ? sharedMesh.bounds : (Bounds?)null;
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        internal override Bounds? LocalBounds() => sprite != null ? sprite.bounds : (Bounds?)null;
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class Rigidbody : Component { }

    public sealed class Camera : Behaviour
    {
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask { get; set; } = -1;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public RenderTexture targetTexture { get; set; }

        // Nothing is drawn; a solid-colour clear fills the target with the background colour.
        public void Render()
        {
            if (targetTexture != null && clearFlags == CameraClearFlags.SolidColor) targetTexture.Clear(backgroundColor);
        }
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float intensity { get; set; } = 1f;
        public int cullingMask { get; set; } = -1;
    }
}
