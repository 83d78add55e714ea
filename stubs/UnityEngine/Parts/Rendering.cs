// Stand-in for Unity's renderers, materials, textures, meshes, lights and render settings (UnityEngine): they hold values and draw nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7 }

    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int lightmapIndex = -1;
        public Vector4 lightmapScaleOffset = new Vector4(1, 1, 0, 0);
        [SerializeField] Material[] m_Materials = new Material[0];
        bool instanced;
        MaterialPropertyBlock block;

        public Material sharedMaterial { get => m_Materials.Length > 0 ? m_Materials[0] : null; set => sharedMaterials = new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set { m_Materials = (Material[])(value ?? new Material[0]).Clone(); instanced = false; } }
        // Like Unity, reading material(s) gives this renderer its own copies of the shared materials.
        public Material material { get => Instanced().Length > 0 ? m_Materials[0] : null; set => materials = new[] { value }; }
        public Material[] materials { get => (Material[])Instanced().Clone(); set { sharedMaterials = value; instanced = true; } }
        Material[] Instanced()
        {
            if (!instanced)
            {
                for (int i = 0; i < m_Materials.Length; i++)
                    if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
                instanced = true;
            }
            return m_Materials;
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties == null ? null : new MaterialPropertyBlock(properties);
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] List<float> blendShapeWeights = new List<float>();
        public void SetBlendShapeWeight(int index, float value) { while (blendShapeWeights.Count <= index) blendShapeWeights.Add(0f); blendShapeWeights[index] = value; }
    }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }
    public class LineRenderer : Renderer
    {
        [SerializeField] internal Vector3[] positions = new Vector3[0];
        public float startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        public void SetVertexCount(int count) => Array.Resize(ref positions, Math.Max(0, count));
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
    }

    // One named shader property: colours, floats and vectors as a Vector4, or a texture, or a matrix.
    [Serializable]
    internal struct ShaderProp
    {
        public string name;
        public Vector4 value;
        public Texture texture;
        public Matrix4x4 matrix;
    }

    public class Material : Object
    {
        public Shader shader;
        public int renderQueue = -1;
        [SerializeField] internal List<ShaderProp> props = new List<ShaderProp>();
        Material() : this(Shader.Find("Standard")) { }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader; renderQueue = source.renderQueue; name = source.name;
            props = new List<ShaderProp>(source.props);
        }
        internal static int Find(List<ShaderProp> list, string name) => list.FindIndex(p => p.name == name);
        internal static ShaderProp Get(List<ShaderProp> list, string name) { int i = Find(list, name); return i < 0 ? new ShaderProp { name = name } : list[i]; }
        internal static void Put(List<ShaderProp> list, ShaderProp p) { int i = Find(list, p.name); if (i < 0) list.Add(p); else list[i] = p; }
        static Vector4 V(Color c) => new Vector4(c.r, c.g, c.b, c.a);

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        /// <summary>
        /// This is true only for properties already set on this material, whereas Unity answers
        /// from the shader's declared properties, so a fresh Standard material there already has
        /// _Color.
        /// </summary>
        public bool HasProperty(string name) => Find(props, name) >= 0;
        public void SetColor(string name, Color value) { var p = Get(props, name); p.value = V(value); Put(props, p); }
        public Color GetColor(string name) { var v = Get(props, name).value; return new Color(v.x, v.y, v.z, v.w); }
        public void SetFloat(string name, float value) { var p = Get(props, name); p.value = new Vector4(value, 0, 0, 0); Put(props, p); }
        public float GetFloat(string name) => Get(props, name).value.x;
        public void SetInt(string name, int value) => SetFloat(name, value);
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetVector(string name, Vector4 value) { var p = Get(props, name); p.value = value; Put(props, p); }
        public Vector4 GetVector(string name) => Get(props, name).value;
        public void SetMatrix(string name, Matrix4x4 value) { var p = Get(props, name); p.matrix = value; Put(props, p); }
        public void SetTexture(string name, Texture value) { var p = Get(props, name); p.texture = value; Put(props, p); }
        public Texture GetTexture(string name) => Get(props, name).texture;
    }

    public class MaterialPropertyBlock
    {
        internal readonly List<ShaderProp> props = new List<ShaderProp>();
        public MaterialPropertyBlock() { }
        internal MaterialPropertyBlock(MaterialPropertyBlock source) { props.AddRange(source.props); }
        public void SetColor(string name, Color value) { var p = Material.Get(props, name); p.value = new Vector4(value.r, value.g, value.b, value.a); Material.Put(props, p); }
        public void Clear() => props.Clear();
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
        static Shader() { EngineStandIn.Resetting += known.Clear; }
        // Any shader name resolves to one shared Shader object of that name.
        public static Shader Find(string name)
        {
            // Unity gives null for a name that no loaded shader has; here only a null or empty
            // name does.
            if (string.IsNullOrEmpty(name)) return null;
            if (!known.TryGetValue(name, out var s) || !s) known[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Texture : Object
    {
        [SerializeField] protected int m_Width, m_Height;
        public int width => m_Width;
        public int height => m_Height;
    }

    public class Texture2D : Texture
    {
        [SerializeField] Color[] pixels;
        public Texture2D(int width, int height) { Resize(width, height); }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }
        void Resize(int w, int h) { m_Width = Math.Max(0, w); m_Height = Math.Max(0, h); pixels = new Color[m_Width * m_Height]; }
        Color[] Pixels() => pixels ?? (pixels = new Color[m_Width * m_Height]);
        // Out-of-range coordinates clamp, as with Unity's default clamp/repeat lookups on small textures.
        int Index(int x, int y) => Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1);
        public void SetPixel(int x, int y, Color color) { if (m_Width > 0 && m_Height > 0) Pixels()[Index(x, y)] = color; }
        public void Apply() { }
        public byte[] EncodeToPNG() => Png.Encode(m_Width, m_Height, Pixels());
        // Copies from the active RenderTexture (blank when none) into this texture at (destX, destY).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (dx < 0 || dy < 0 || dx >= m_Width || dy >= m_Height) continue;
                    Pixels()[dy * m_Width + dx] = rt != null && sx >= 0 && sy >= 0 && sx < rt.width && sy < rt.height ? rt.pixels[sy * rt.width + sx] : Color.clear;
                }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        internal Color[] pixels;
        /// <summary>
        /// Depth and format are ignored, and nothing draws into the pixels, so reading them gives
        /// what Clear last filled or the default colour that Create leaves.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { m_Width = width; m_Height = height; }
        public bool Create() { pixels = new Color[m_Width * m_Height]; return true; }
        public void Release() => pixels = null;
        internal void Clear(Color c) { if (pixels == null) Create(); Array.Fill(pixels, c); }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// The pivot is dropped here, whereas Unity's Sprite keeps it, in pixels, as its pivot
        /// property.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0], normals = new Vector3[0];
        public Vector4[] tangents = new Vector4[0];
        public Vector2[] uv = new Vector2[0], uv2 = new Vector2[0], uv3 = new Vector2[0];
        public Color[] colors = new Color[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };
        public int subMeshCount { get => subMeshes.Count; set { while (subMeshes.Count < value) subMeshes.Add(new int[0]); if (value >= 1 && subMeshes.Count > value) subMeshes.RemoveRange(value, subMeshes.Count - value); } }
        public int[] triangles { get { var all = new List<int>(); foreach (var s in subMeshes) all.AddRange(s); return all.ToArray(); } }
        public void SetTriangles(int[] triangles, int submesh) { subMeshCount = Math.Max(subMeshCount, submesh + 1); subMeshes[submesh] = (int[])triangles.Clone(); }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Reading mesh returns the shared mesh itself, whereas Unity's getter gives this filter
        /// its own copy on first use, as renderer.material does.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public class TextMesh : Component
    {
        public string text = "";
        public float characterSize = 1f;
    }

    public class Font : Object { public void RequestCharactersInTexture(string characters) { } }

    public static class RenderSettings
    {
        public static bool fog;
        public static Color fogColor, ambientLight;
        public static float fogDensity, fogStartDistance, fogEndDistance;
        public static FogMode fogMode;
        public static Material skybox;
        static RenderSettings() { EngineStandIn.Resetting += Reset; Reset(); }
        static void Reset()
        {
            fog = false; fogColor = new Color(0.5f, 0.5f, 0.5f, 1f); ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
            fogDensity = 0.01f; fogStartDistance = 0f; fogEndDistance = 300f; fogMode = FogMode.ExponentialSquared; skybox = null;
        }
    }

    public static class GL
    {
        static bool revertBackfacing;
        public static void SetRevertBackfacing(bool revertBackFaces) => revertBackfacing = revertBackFaces;
    }

    // Minimal PNG encoder (8-bit RGBA) for Texture2D.EncodeToPNG.
    internal static class Png
    {
        static readonly uint[] crcTable = BuildCrc();
        static uint[] BuildCrc()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[n] = c; }
            return t;
        }
        static uint Crc(byte[] data, int start, int len) { uint c = 0xFFFFFFFFu; for (int i = start; i < start + len; i++) c = crcTable[(c ^ data[i]) & 0xFF] ^ (c >> 8); return c ^ 0xFFFFFFFFu; }
        static void BE(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
        static void Chunk(Stream s, string type, byte[] data)
        {
            BE(s, (uint)data.Length);
            var buf = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) buf[i] = (byte)type[i];
            data.CopyTo(buf, 4);
            s.Write(buf, 0, buf.Length);
            BE(s, Crc(buf, 0, buf.Length));
        }
        static byte B(float f) => (byte)Mathf.Clamp(Mathf.RoundToInt(f * 255f), 0, 255);

        // Unity's rows run bottom-up; PNG rows run top-down.
        internal static byte[] Encode(int w, int h, Color[] px)
        {
            var raw = new MemoryStream();
            for (int y = h - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < w; x++) { var c = px[y * w + x]; raw.WriteByte(B(c.r)); raw.WriteByte(B(c.g)); raw.WriteByte(B(c.b)); raw.WriteByte(B(c.a)); }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            var ms = new MemoryStream();
            ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var hdr = new MemoryStream();
            BE(hdr, (uint)w); BE(hdr, (uint)h); hdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(ms, "IHDR", hdr.ToArray());
            Chunk(ms, "IDAT", z.ToArray());
            Chunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }
    }
}

namespace UnityEngine.Rendering
{
    // src imports UnityEngine.Rendering but uses nothing from it.
    public static class NamespaceMarker { }
}
