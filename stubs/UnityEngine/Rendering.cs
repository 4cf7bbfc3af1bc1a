// Stand-in for UnityEngine's rendering types (the engine can't be had here): textures with sizes read
// from PNG headers, sprites, materials with a property table, shaders, meshes, renderers and colliders.
// Nothing is drawn; Graphics and GL calls do nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0,
        R8G8B8A8_UNorm = 4,
        R8G8B8A8_SRGB = 8,
        B8G8R8A8_UNorm = 84,
        B8G8R8A8_SRGB = 88
    }

    public enum TextureCreationFlags
    {
        None = 0,
        MipChain = 1
    }

    public static class GraphicsFormatUtility
    {
        public static bool IsSRGBFormat(GraphicsFormat format) => format.ToString().EndsWith("_SRGB", StringComparison.Ordinal);
    }
}

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        DXT1 = 10,
        DXT5 = 12
    }

    public class Texture : Object
    {
        private int m_Width;
        private int m_Height;

        public virtual int width
        {
            get => m_Width;
            set => m_Width = value;
        }

        public virtual int height
        {
            get => m_Height;
            set => m_Height = value;
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; }

        public int anisoLevel { get; set; } = 1;

        public virtual GraphicsFormat graphicsFormat { get; protected set; } = GraphicsFormat.R8G8B8A8_SRGB;

        public int mipmapCount { get; protected set; } = 1;

        public virtual bool isReadable { get; protected set; } = true;

        protected static int MipCount(int width, int height) => 1 + (int)Math.Floor(Math.Log2(Math.Max(1, Math.Max(width, height))));
    }

    public class Texture2D : Texture
    {
        private readonly bool m_MipChain;

        internal Texture2D() : this(1, 1) { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            m_MipChain = mipChain;
            graphicsFormat = linear ? GraphicsFormat.R8G8B8A8_UNorm : GraphicsFormat.R8G8B8A8_SRGB;
            Resize(width, height);
        }

        /// <summary>
        /// Unity derives format from the graphics format (B8G8R8A8 gives BGRA32). This stub leaves
        /// it at RGBA32 whatever format is passed.
        /// </summary>
        public Texture2D(int width, int height, GraphicsFormat format, TextureCreationFlags flags)
            : this(width, height, TextureFormat.RGBA32, (flags & TextureCreationFlags.MipChain) != 0)
        {
            graphicsFormat = format;
        }

        public TextureFormat format { get; private set; }

        internal void Resize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            mipmapCount = m_MipChain ? MipCount(newWidth, newHeight) : 1;
        }

        /// <summary>Uploads the texture; with <paramref name="makeNoLongerReadable"/> it is no longer readable.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
            if (!isReadable)
            {
                Debug.LogError($"Texture '{name}' is not readable.");
                return;
            }
            if (makeNoLongerReadable) isReadable = false;
        }
    }

    public struct RenderTextureDescriptor
    {
        public RenderTextureDescriptor(int width, int height, GraphicsFormat colorFormat, int depthBufferBits)
        {
            this.width = width;
            this.height = height;
            graphicsFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
            sRGB = GraphicsFormatUtility.IsSRGBFormat(colorFormat);
            useMipMap = false;
        }

        public int width { get; set; }
        public int height { get; set; }
        public GraphicsFormat graphicsFormat { get; set; }
        public int depthBufferBits { get; set; }
        public bool sRGB { get; set; }
        public bool useMipMap { get; set; }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is dropped here, whereas Unity creates a depth buffer with that many
        /// bits.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public RenderTexture(RenderTextureDescriptor desc)
        {
            width = desc.width;
            height = desc.height;
            graphicsFormat = desc.graphicsFormat;
            mipmapCount = desc.useMipMap ? MipCount(desc.width, desc.height) : 1;
        }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// Each call builds a fresh texture. Unity hands out pooled textures, which
        /// ReleaseTemporary returns to the pool rather than destroying.
        /// </summary>
        public static RenderTexture GetTemporary(RenderTextureDescriptor desc) => new RenderTexture(desc);

        public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height, 0);

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (ReferenceEquals(active, temp)) active = null;
            Destroy(temp);
        }

        /// <summary>
        /// This is empty here, whereas Unity frees the texture's GPU memory.
        /// </summary>
        public void Release() { }
    }

    /// <summary>Reads images into textures: the size comes from the PNG header.</summary>
    public static class ImageConversion
    {
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        /// <summary>Takes the width and height of a PNG; false (texture unchanged) for anything else.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            // Only the IHDR size is read and no pixels are decoded. JPEG data, which Unity also
            // decodes, gives false here.
            if (tex is null || data is null || data.Length < 24 || !data.Take(8).SequenceEqual(PngSignature)
                || data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R')
                return false;
            int width = ReadBigEndian(data, 16), height = ReadBigEndian(data, 20);
            if (width <= 0 || height <= 0) return false;
            tex.Resize(width, height);
            if (markNonReadable) tex.Apply(false, true);
            return true;
        }

        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

        private static int ReadBigEndian(byte[] data, int offset) => data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3];
    }

    public class Sprite : Object
    {
        private Sprite() { }

        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        public Rect textureRect => rect;

        public Vector2 pivot { get; private set; }

        public float pixelsPerUnit { get; private set; } = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture is null) throw new ArgumentNullException(nameof(texture));
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        /// <summary>A sprite as an asset bundle holds it: over a whole texture of its own.</summary>
        internal static Sprite CreateAsset(string name)
        {
            var texture = new Texture2D(64, 64) { name = name };
            var sprite = Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly List<string> s_Names = new List<string>();

        private static readonly string[] StandardProperties =
            { "_Color", "_MainTex", "_Cutoff", "_Glossiness", "_GlossMapScale", "_Metallic", "_MetallicGlossMap", "_BumpScale", "_BumpMap", "_EmissionColor", "_EmissionMap" };

        private static readonly string[] LitProperties =
            { "_BaseColor", "_BaseMap", "_Cutoff", "_Smoothness", "_Metallic", "_MetallicGlossMap", "_BumpScale", "_BumpMap", "_EmissionColor", "_EmissionMap" };

        internal readonly HashSet<string> m_Properties = new HashSet<string>();

        private Shader() { }

        /// <summary>Returns a shader of that name; "Standard..." and ".../Lit" shaders come with their usual properties.</summary>
        public static Shader Find(string name)
        {
            // Unity returns null for a shader it cannot find and the same object on repeated
            // calls. This stub never returns null and makes a new shader on every call.
            var shader = new Shader { name = name ?? "" };
            if (shader.name.StartsWith("Standard", StringComparison.Ordinal)) shader.m_Properties.UnionWith(StandardProperties);
            else if (shader.name.EndsWith("/Lit", StringComparison.Ordinal)) shader.m_Properties.UnionWith(LitProperties);
            return shader;
        }

        /// <summary>A stable id for a property name.</summary>
        public static int PropertyToID(string name)
        {
            if (!s_Ids.TryGetValue(name, out var id))
            {
                id = s_Names.Count + 1;
                s_Ids[name] = id;
                s_Names.Add(name);
            }
            return id;
        }

        internal static string IdToName(int id) => id > 0 && id <= s_Names.Count ? s_Names[id - 1] : null;
    }

    /// <summary>A material: a shader plus a table of named properties.</summary>
    public class Material : Object
    {
        private Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public Material(Shader shader) => this.shader = shader;

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            m_Values = new Dictionary<string, object>(source.m_Values);
        }

        internal Material() : this(Shader.Find("Standard")) { }

        public Shader shader { get; set; }

        public bool HasProperty(string name) => m_Values.ContainsKey(name) || (shader?.m_Properties.Contains(name) ?? false);

        public bool HasProperty(int nameID) => HasProperty(Shader.IdToName(nameID) ?? "");

        private T Get<T>(string name, T fallback) => m_Values.TryGetValue(name, out var v) && v is T t ? t : fallback;

        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public Texture GetTexture(int nameID) => GetTexture(Shader.IdToName(nameID) ?? "");
        public void SetTexture(string name, Texture value) => m_Values[name] = value;
        public void SetTexture(int nameID, Texture value) => SetTexture(Shader.IdToName(nameID) ?? "", value);

        public float GetFloat(string name) => Get(name, 0f);
        public float GetFloat(int nameID) => GetFloat(Shader.IdToName(nameID) ?? "");
        public void SetFloat(string name, float value) => m_Values[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Shader.IdToName(nameID) ?? "", value);

        public Color GetColor(string name) => Get(name, name == "_Color" ? Color.white : Color.clear);
        public Color GetColor(int nameID) => GetColor(Shader.IdToName(nameID) ?? "");
        public void SetColor(string name, Color value) => m_Values[name] = value;
        public void SetColor(int nameID, Color value) => SetColor(Shader.IdToName(nameID) ?? "", value);

        /// <summary>Names of the texture properties: those of the shader's texture slots and those set.</summary>
        public string[] GetTexturePropertyNames() =>
            (shader?.m_Properties ?? Enumerable.Empty<string>()).Where(p => p.EndsWith("Tex", StringComparison.Ordinal) || p.EndsWith("Map", StringComparison.Ordinal))
                .Concat(m_Values.Where(kv => kv.Value is Texture).Select(kv => kv.Key)).Distinct().ToArray();

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat is null) throw new ArgumentNullException(nameof(mat));
            m_Values = new Dictionary<string, object>(mat.m_Values);
        }

        internal override Object CloneAsset() => new Material(this);
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = Array.Empty<Vector3>();

        public int[] triangles { get; set; } = Array.Empty<int>();

        public int subMeshCount { get; set; } = 1;
    }

    public class Renderer : Component
    {
        private Material[] m_Materials = Array.Empty<Material>();

        public bool enabled { get; set; } = true;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set => m_Materials = m_Materials.Length > 1 ? m_Materials.Select((m, i) => i == 0 ? value : m).ToArray() : new[] { value };
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = (Material[])(value ?? Array.Empty<Material>()).Clone();
        }

        /// <summary>The renderer's own copy of its first material, made on first use as the engine does.</summary>
        public Material material
        {
            get
            {
                var shared = sharedMaterial;
                if (shared is null || m_OwnsFirst) return shared;
                var copy = new Material(shared) { name = shared.name + " (Instance)" };
                sharedMaterial = copy;
                m_OwnsFirst = true;
                return copy;
            }
            set
            {
                sharedMaterial = value;
                m_OwnsFirst = false;
            }
        }

        [NonSerialized] private bool m_OwnsFirst;

        public Material[] materials
        {
            // Unity's materials getter turns each material into an instance owned by the renderer.
            // This stub returns a copy of the array of shared materials and leaves m_OwnsFirst
            // unchanged.
            get => sharedMaterials;
            set => sharedMaterials = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            // Unity copies the shared mesh on first access to mesh, but here both properties give
            // the same mesh.
            get => sharedMesh;
            set => sharedMesh = value;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public bool isTrigger { get; set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = Vector3.one;
    }

    public class Camera : Behaviour { }

    public class Animation : Behaviour, System.Collections.IEnumerable
    {
        public bool isPlaying { get; private set; }

        public bool Play()
        {
            isPlaying = true;
            return true;
        }

        public void Rewind() { }

        public void Stop() => isPlaying = false;

        /// <summary>
        /// This enumerates nothing, whereas Unity yields an AnimationState for each clip.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator() => Enumerable.Empty<object>().GetEnumerator();
    }

    public class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }

        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset) { }

        public static void CopyTexture(Texture src, Texture dst) { }

        public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight,
                                       Texture dst, int dstElement, int dstMip, int dstX, int dstY) { }
    }

    public class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }
}
