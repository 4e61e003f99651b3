// Stand-in for the Unity engine: rendering and audio, written from the game's calls. Inert but
// value-keeping: cameras (Camera.main, ScreenPointToRay by plain pinhole maths), renderers and
// materials (with the per-renderer copy made on the first read of `material`), textures (PNG
// headers read, blank PNGs written), render textures, sprites, meshes (CombineMeshes merges for
// real), particle systems, audio clips and sources, terrain, render settings, gizmos and text assets.
// Nothing is drawn and nothing is heard.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    // Cameras -------------------------------------------------------------------------------------

    public class Camera : Behaviour
    {
        const float k_FieldOfView = 60f;

        internal float m_farClipPlane = 1000f;
        internal RenderTexture m_targetTexture;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in Engine.Active<Camera>())
                {
                    if (camera.m_enabled && camera.gameObject.CompareTag("MainCamera")) return camera;
                }
                return null;
            }
        }

        public float farClipPlane
        {
            get { return m_farClipPlane; }
            set { m_farClipPlane = value; }
        }

        public RenderTexture targetTexture
        {
            get { return m_targetTexture; }
            set { m_targetTexture = value; }
        }

        /// <summary>A ray from the camera's position through the screen point (pixels, origin bottom left),
        /// with a vertical field of view of 60 degrees over the screen (or the target texture).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float w = m_targetTexture != null ? m_targetTexture.width : Screen.width;
            float h = m_targetTexture != null ? m_targetTexture.height : Screen.height;
            if (w <= 0f) w = 1f;
            if (h <= 0f) h = 1f;
            float tanHalf = (float)Math.Tan(k_FieldOfView * 0.5f * Mathf.Deg2Rad);
            float x = (position.x / w * 2f - 1f) * tanHalf * (w / h);
            float y = (position.y / h * 2f - 1f) * tanHalf;
            Transform t = transform;
            return new Ray(t.position, t.rotation * new Vector3(x, y, 1f));
        }
    }

    // Renderers and materials ---------------------------------------------------------------------

    public class Renderer : Component
    {
        internal bool m_enabled = true;
        internal Material[] m_materials = new Material[0];

        // The copies this renderer made for itself through `material` / `materials`; a clone makes its own.
        [NonSerialized] List<Material> m_instances;

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public Material sharedMaterial
        {
            get { return m_materials.Length > 0 ? m_materials[0] : null; }
            set { SetFirst(value); }
        }

        /// <summary>A copy of the array; writing to it changes nothing until it is assigned back.</summary>
        public Material[] sharedMaterials
        {
            get { return (Material[])m_materials.Clone(); }
            set { m_materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        /// <summary>The renderer's own copy of its first material, made on the first read (a renderer with no
        /// material gets a default one), so changing it does not touch the shared material.</summary>
        public Material material
        {
            get
            {
                if (m_materials.Length == 0) m_materials = new Material[1];
                m_materials[0] = Own(m_materials[0]);
                return m_materials[0];
            }
            set { SetFirst(value); }
        }

        /// <summary>The renderer's own copies of all its materials, made on the first read.</summary>
        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_materials.Length; i++) m_materials[i] = Own(m_materials[i]);
                return (Material[])m_materials.Clone();
            }
            set { sharedMaterials = value; }
        }

        void SetFirst(Material value)
        {
            if (m_materials.Length == 0) m_materials = new Material[1];
            m_materials[0] = value;
        }

        Material Own(Material shared)
        {
            if (m_instances == null) m_instances = new List<Material>();
            if (!ReferenceEquals(shared, null) && m_instances.Contains(shared)) return shared;
            Material copy = shared != null ? new Material(shared) : new Material("Default-Material");
            copy.name = (shared != null ? shared.name : "Default-Material") + " (Instance)";
            m_instances.Add(copy);
            return copy;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        internal Transform m_rootBone;

        public Transform rootBone
        {
            get { return m_rootBone; }
            set { m_rootBone = value; }
        }
    }

    /// <summary>One named property of a material, kept as written.</summary>
    [Serializable]
    internal class MaterialProperty
    {
        public string name;
        public Vector4 vector;
    }

    public class Material : Object
    {
        internal Color m_color = Color.white;
        internal List<MaterialProperty> m_properties = new List<MaterialProperty>();

        Material() { }

        internal Material(string name)
        {
            this.name = name;
        }

        internal Material(Material source)
        {
            name = source.name;
            m_color = source.m_color;
            foreach (MaterialProperty p in source.m_properties)
            {
                m_properties.Add(new MaterialProperty { name = p.name, vector = p.vector });
            }
        }

        public Color color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        public void SetVector(string name, Vector4 value)
        {
            MaterialProperty p = Find(name);
            if (p == null)
            {
                p = new MaterialProperty { name = name };
                m_properties.Add(p);
            }
            p.vector = value;
        }

        /// <summary>The vector last set under that name, or zero.</summary>
        public Vector4 GetVector(string name)
        {
            MaterialProperty p = Find(name);
            return p == null ? new Vector4(0f, 0f, 0f, 0f) : p.vector;
        }

        MaterialProperty Find(string name)
        {
            foreach (MaterialProperty p in m_properties)
            {
                if (p.name == name) return p;
            }
            return null;
        }
    }

    // Textures ------------------------------------------------------------------------------------

    public class Texture : Object
    {
        internal int m_width;
        internal int m_height;

        internal Texture() { }

        public virtual int width { get { return m_width; } }
        public virtual int height { get { return m_height; } }
    }

    /// <summary>A texture of the given size. No pixels are kept: reads are blank, and an image loaded from a
    /// file keeps its bytes (and gives them back from EncodeToPNG while unchanged).</summary>
    public class Texture2D : Texture
    {
        static readonly byte[] s_pngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        internal byte[] m_encoded;
        internal bool m_encodedIsPng;

        Texture2D() { }

        public Texture2D(int width, int height)
        {
            m_width = width;
            m_height = height;
            name = "";
        }

        /// <summary>Reads from the active render texture; the stand-in reads blank pixels.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            m_encoded = null;
        }

        public void Apply() { }

        public bool Resize(int width, int height)
        {
            m_width = width;
            m_height = height;
            m_encoded = null;
            return true;
        }

        /// <summary>Takes the size from a PNG (or JPEG) header and keeps the bytes; false when they are not an image.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null) return false;
            int w, h;
            bool png = ReadPngSize(data, out w, out h);
            if (!png && !ReadJpegSize(data, out w, out h)) return false;
            m_width = w;
            m_height = h;
            m_encoded = (byte[])data.Clone();
            m_encodedIsPng = png;
            return true;
        }

        /// <summary>A PNG file of the texture's size: the loaded image while unchanged, otherwise blank
        /// (transparent) pixels.</summary>
        public byte[] EncodeToPNG()
        {
            if (m_encoded != null && m_encodedIsPng) return (byte[])m_encoded.Clone();
            if (m_width <= 0 || m_height <= 0)
            {
                Debug.LogError("EncodeToPNG: the texture has no pixels (" + m_width + "x" + m_height + ")");
                return null;
            }
            return BlankPng(m_width, m_height);
        }

        static bool ReadPngSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (data.Length < 24) return false;
            for (int i = 0; i < s_pngSignature.Length; i++)
            {
                if (data[i] != s_pngSignature[i]) return false;
            }
            if (ReadInt(data, 8) != 13 || Encoding.ASCII.GetString(data, 12, 4) != "IHDR") return false;
            width = ReadInt(data, 16);
            height = ReadInt(data, 20);
            return width > 0 && height > 0;
        }

        static bool ReadJpegSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8) return false;
            int i = 2;
            while (i + 4 <= data.Length)
            {
                if (data[i] != 0xFF) return false;
                byte marker = data[i + 1];
                if (marker == 0xFF) { i++; continue; }
                if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                int length = (data[i + 2] << 8) | data[i + 3];
                bool frame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                if (frame)
                {
                    if (i + 9 > data.Length) return false;
                    height = (data[i + 5] << 8) | data[i + 6];
                    width = (data[i + 7] << 8) | data[i + 8];
                    return width > 0 && height > 0;
                }
                if (marker == 0xD9 || marker == 0xDA) return false;
                i += 2 + length;
            }
            return false;
        }

        static int ReadInt(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }

        static byte[] BlankPng(int width, int height)
        {
            var file = new MemoryStream();
            file.Write(s_pngSignature, 0, s_pngSignature.Length);

            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;      // bits per channel
            header[9] = 6;      // RGBA
            WriteChunk(file, "IHDR", header);

            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                var row = new byte[1 + width * 4];     // filter byte 0, then blank pixels
                for (int y = 0; y < height; y++) zlib.Write(row, 0, row.Length);
            }
            WriteChunk(file, "IDAT", pixels.ToArray());
            WriteChunk(file, "IEND", new byte[0]);
            return file.ToArray();
        }

        static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var head = new byte[8];
            WriteInt(head, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            stream.Write(head, 0, 8);
            stream.Write(data, 0, data.Length);
            uint crc = Crc32.Update(0xFFFFFFFFu, head, 4, 4);
            crc = Crc32.Update(crc, data, 0, data.Length) ^ 0xFFFFFFFFu;
            var tail = new byte[4];
            WriteInt(tail, 0, (int)crc);
            stream.Write(tail, 0, 4);
        }

        static void WriteInt(byte[] data, int offset, int value)
        {
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }

        static class Crc32
        {
            static readonly uint[] s_table = MakeTable();

            static uint[] MakeTable()
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                return table;
            }

            public static uint Update(uint crc, byte[] data, int offset, int count)
            {
                for (int i = offset; i < offset + count; i++) crc = s_table[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
                return crc;
            }
        }
    }

    public enum RenderTextureFormat { ARGB32 = 0 }

    public class RenderTexture : Texture
    {
        /// <summary>The render texture that ReadPixels reads from; null means the screen.</summary>
        public static RenderTexture active { get; set; }

        RenderTexture() { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_width = width;
            m_height = height;
            name = "";
        }

        /// <summary>Makes the texture on the graphics card; the stand-in has nothing to make.</summary>
        public bool Create() { return true; }

        public void Release() { }
    }

    public class Sprite : Object
    {
        Sprite() { }

        /// <summary>A sprite showing the rectangle (in pixels) of the texture, around the pivot (0..1 of the rectangle).</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { name = "" };
        }
    }

    // Meshes --------------------------------------------------------------------------------------

    public struct CombineInstance
    {
        private Mesh m_mesh;
        private int m_subMeshIndex;
        private Matrix4x4 m_transform;

        public Mesh mesh { get { return m_mesh; } set { m_mesh = value; } }
        public int subMeshIndex { get { return m_subMeshIndex; } set { m_subMeshIndex = value; } }
        public Matrix4x4 transform { get { return m_transform; } set { m_transform = value; } }
    }

    /// <summary>Vertices and triangles in submeshes; no normals, UVs or pixels.</summary>
    public class Mesh : Object
    {
        internal Vector3[] m_vertices = new Vector3[0];
        internal List<int[]> m_subMeshes = new List<int[]>();

        public Mesh()
        {
            name = "";
        }

        /// <summary>A copy of the vertices; assign the array back to change them.</summary>
        public Vector3[] vertices
        {
            get { return (Vector3[])m_vertices.Clone(); }
            set
            {
                m_vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
            }
        }

        /// <summary>The triangles of every submesh one after another; assigning makes them the only submesh.</summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (int[] sub in m_subMeshes) all.AddRange(sub);
                return all.ToArray();
            }
            set
            {
                m_subMeshes.Clear();
                m_subMeshes.Add(value == null ? new int[0] : (int[])value.Clone());
            }
        }

        public int subMeshCount { get { return m_subMeshes.Count; } }

        public int[] GetTriangles(int submesh)
        {
            if (submesh < 0 || submesh >= m_subMeshes.Count)
            {
                Debug.LogError("Failed getting triangles. Submesh index " + submesh + " is out of bounds.");
                return new int[0];
            }
            return (int[])m_subMeshes[submesh].Clone();
        }

        public void Clear()
        {
            m_vertices = new Vector3[0];
            m_subMeshes.Clear();
        }

        public void RecalculateBounds() { }

        /// <summary>Replaces this mesh with the instances put together: each one's vertices (moved by its
        /// transform when useMatrices) and the triangles of its submesh, renumbered; one submesh for all when
        /// mergeSubMeshes, else one per instance.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            var vertices = new List<Vector3>();
            var subMeshes = new List<int[]>();
            var merged = new List<int>();
            foreach (CombineInstance instance in combine)
            {
                Mesh source = instance.mesh;
                if (source == null)
                {
                    Debug.LogError("Combine mesh instance is null.");
                    continue;
                }
                int offset = vertices.Count;
                foreach (Vector3 v in source.m_vertices)
                {
                    vertices.Add(useMatrices ? instance.transform.MultiplyPoint(v) : v);
                }
                int[] tris = instance.subMeshIndex >= 0 && instance.subMeshIndex < source.m_subMeshes.Count
                    ? source.m_subMeshes[instance.subMeshIndex] : new int[0];
                var shifted = new int[tris.Length];
                for (int i = 0; i < tris.Length; i++) shifted[i] = tris[i] + offset;
                if (mergeSubMeshes) merged.AddRange(shifted);
                else subMeshes.Add(shifted);
            }
            if (mergeSubMeshes) subMeshes.Add(merged.ToArray());
            m_vertices = vertices.ToArray();
            m_subMeshes = subMeshes;
        }
    }

    public class MeshFilter : Component
    {
        internal Mesh m_mesh;

        public Mesh sharedMesh
        {
            get { return m_mesh; }
            set { m_mesh = value; }
        }
    }

    // Particles -----------------------------------------------------------------------------------

    /// <summary>Plays and stops, with its child systems; nothing is emitted.</summary>
    public class ParticleSystem : Component
    {
        [NonSerialized] bool m_playing;

        public bool isPlaying { get { return m_playing; } }

        public void Play()
        {
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.m_playing = true;
        }

        public void Stop()
        {
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) p.m_playing = false;
        }
    }

    // Audio ---------------------------------------------------------------------------------------

    public class AudioClip : Object
    {
        internal float m_length;

        AudioClip() { }

        internal AudioClip(string name, float length)
        {
            this.name = name;
            m_length = length;
        }

        /// <summary>The clip's length in seconds.</summary>
        public float length { get { return m_length; } }
    }

    /// <summary>Plays a clip silently: isPlaying holds from Play until Stop, or until the clip's length has passed
    /// (scaled by pitch) unless it loops.</summary>
    public class AudioSource : Behaviour
    {
        internal AudioClip m_clip;
        internal float m_volume = 1f;
        internal float m_pitch = 1f;
        internal bool m_loop;
        [NonSerialized] bool m_playing;
        [NonSerialized] float m_startTime;

        public AudioClip clip
        {
            get { return m_clip; }
            set { m_clip = value; }
        }

        public float volume
        {
            get { return m_volume; }
            set { m_volume = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return m_pitch; }
            set { m_pitch = value; }
        }

        public bool isPlaying
        {
            get
            {
                if (!m_playing) return false;
                if (m_clip == null || !isActiveAndEnabled)
                {
                    m_playing = false;
                    return false;
                }
                if (m_loop || m_pitch == 0f) return true;
                if (Time.unscaledTime - m_startTime >= m_clip.length / Math.Abs(m_pitch)) m_playing = false;
                return m_playing;
            }
        }

        public void Play()
        {
            if (m_clip == null || !isActiveAndEnabled) return;
            m_playing = true;
            m_startTime = Time.unscaledTime;
        }

        public void Stop() { m_playing = false; }
    }

    // Terrain -------------------------------------------------------------------------------------

    /// <summary>A flat terrain at the object's height, unless the host gives it a height function.</summary>
    public class Terrain : Behaviour
    {
        public enum MaterialType { BuiltinStandard = 0, Custom = 3 }

        internal Material m_materialTemplate;
        internal MaterialType m_materialType = MaterialType.BuiltinStandard;

        // World height of the ground at (x, z), set by the host; null for a flat terrain.
        [NonSerialized] internal Func<float, float, float> m_height;

        /// <summary>The first enabled terrain on an active object.</summary>
        public static Terrain activeTerrain
        {
            get
            {
                foreach (Terrain terrain in Engine.Active<Terrain>())
                {
                    if (terrain.m_enabled) return terrain;
                }
                return null;
            }
        }

        public Material materialTemplate
        {
            get { return m_materialTemplate; }
            set { m_materialTemplate = value; }
        }

        public MaterialType materialType
        {
            get { return m_materialType; }
            set { m_materialType = value; }
        }

        /// <summary>The ground's height at the world position, relative to the terrain's own position.</summary>
        public float SampleHeight(Vector3 worldPosition)
        {
            if (m_height == null) return 0f;
            return m_height(worldPosition.x, worldPosition.z) - transform.position.y;
        }
    }

    // Settings, gizmos, text ----------------------------------------------------------------------

    public static class RenderSettings
    {
        public static bool fog { get; set; }
    }

    /// <summary>Editor drawing: the calls draw nothing; color and matrix keep what is set.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }

    public class TextAsset : Object
    {
        internal byte[] m_bytes = new byte[0];

        TextAsset() { }

        internal TextAsset(string name, byte[] bytes)
        {
            this.name = name;
            m_bytes = bytes == null ? new byte[0] : (byte[])bytes.Clone();
        }

        /// <summary>The bytes read as UTF-8 text.</summary>
        public string text
        {
            get
            {
                int start = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_bytes, start, m_bytes.Length - start);
            }
        }
    }
}
