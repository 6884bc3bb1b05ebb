// Stand-in for Unity's textures, sprites and meshes (Texture, Texture2D, Cubemap, RenderTexture, Sprite, Mesh, ImageConversion):
// Texture2D keeps its pixels for real and writes/reads real PNG files; render textures hold their settings only (nothing is drawn).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Texture2D passes every pixel it stores through Stored, which rounds it to the format.
    /// ImageConversion reads and replaces those same pixel arrays to write and load PNG data, whose
    /// chunks are checked with the shared Crc32. The other classes keep only the settings and
    /// geometry they are given.
    /// </summary>
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAHalf = 17, RG16 = 62, R8 = 63 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7, R8 = 16, RG16 = 25 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum CubemapFace { PositiveX = 0, NegativeX = 1, PositiveY = 2, NegativeY = 3, PositiveZ = 4, NegativeZ = 5 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public class Texture : Object
    {
        internal int w, h;
        public int width { get { return w; } }
        public int height { get { return h; } }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
        public int anisoLevel = 1;
        public TextureDimension dimension = TextureDimension.Tex2D;
    }

    public class Texture2D : Texture
    {
        internal TextureFormat format;
        internal Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// mipChain and linear are ignored, so this stub has no mip levels and no colour-space
        /// setting, while Unity's Texture2D keeps both.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            w = width;
            h = height;
            format = textureFormat;
            name = string.Empty;
            pixels = new Color[width * height];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Stored(new Color(0f, 0f, 0f, 0f));
        }

        // A pixel as the texture's format keeps it: 8-bit channels are rounded, missing channels read 0 (alpha 1).
        private Color Stored(Color c)
        {
            switch (format)
            {
                case TextureFormat.RGB24: c.a = 1f; break;
                case TextureFormat.R8: c.g = 0f; c.b = 0f; c.a = 1f; break;
                case TextureFormat.RG16: c.b = 0f; c.a = 1f; break;
            }
            if (format != TextureFormat.RGBAHalf)
            {
                c.r = Mathf.Round(Mathf.Clamp01(c.r) * 255f) / 255f;
                c.g = Mathf.Round(Mathf.Clamp01(c.g) * 255f) / 255f;
                c.b = Mathf.Round(Mathf.Clamp01(c.b) * 255f) / 255f;
                c.a = Mathf.Round(Mathf.Clamp01(c.a) * 255f) / 255f;
            }
            return c;
        }

        public Color GetPixel(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Mathf.Clamp(x, 0, w - 1);
                y = Mathf.Clamp(y, 0, h - 1);
            }
            else
            {
                x = ((x % w) + w) % w;
                y = ((y % h) + h) % h;
            }
            return pixels[y * w + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            pixels[y * w + x] = Stored(color);
        }

        public Color[] GetPixels() { return (Color[])pixels.Clone(); }

        // Uploads to the GPU in the engine; the pixels here are already live.
        public void Apply() { }

        // Copies from the active render target. Nothing is ever drawn into one, so the area read is blank.
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            int rw = (int)source.width, rh = (int)source.height;
            for (int y = 0; y < rh; y++)
                for (int x = 0; x < rw; x++)
                    SetPixel(destX + x, destY + y, new Color(0f, 0f, 0f, 0f));
        }

        internal void Replace(int width, int height, Color[] data)
        {
            w = width;
            h = height;
            pixels = new Color[data.Length];
            for (int i = 0; i < data.Length; i++) pixels[i] = Stored(data[i]);
        }
    }

    public class Texture2DArray : Texture
    {
        public int depth { get; private set; }

        /// <summary>
        /// textureFormat and mipChain are dropped and no slice pixels are stored, whereas Unity's
        /// Texture2DArray keeps its format and per-slice pixel data.
        /// </summary>
        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
        {
            w = width;
            h = height;
            this.depth = depth;
            dimension = TextureDimension.Tex2DArray;
        }
    }

    public class Cubemap : Texture
    {
        private readonly Color[][] faces = new Color[6][];

        public Cubemap(int width, TextureFormat textureFormat, bool mipChain)
        {
            w = width;
            h = width;
            dimension = TextureDimension.Cube;
            for (int i = 0; i < 6; i++) faces[i] = new Color[width * width];
        }

        public void SetPixels(Color[] colors, CubemapFace face)
        {
            if (colors.Length != w * h) throw new ArgumentException("SetPixels: array size does not match the face");
            Array.Copy(colors, faces[(int)face], colors.Length);
        }

        public void Apply() { }
        /// <summary>
        /// Empty in this stub, while Unity's SmoothEdges blends the pixels near the edges of
        /// neighbouring faces.
        /// </summary>
        public void SmoothEdges() { }
    }

    public class RenderTexture : Texture
    {
        // The render target that ReadPixels reads from.
        public static RenderTexture active;

        public int depth;
        public RenderTextureFormat format;
        internal GraphicsFormat graphicsFormat;
        public bool useMipMap;
        public bool autoGenerateMips = true;
        public int antiAliasing = 1;
        private bool created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default) { }
        /// <summary>
        /// readWrite is ignored here, while Unity uses it to choose linear or sRGB conversion for
        /// the target.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            w = width;
            h = height;
            this.depth = depth;
            this.format = format;
            name = string.Empty;
        }

        public RenderTexture(int width, int height, int depth, GraphicsFormat format, int mipCount)
        {
            w = width;
            h = height;
            this.depth = depth;
            graphicsFormat = format;
            useMipMap = mipCount > 1;
            name = string.Empty;
        }

        public RenderTexture(RenderTexture textureToCopy)
        {
            w = textureToCopy.w;
            h = textureToCopy.h;
            depth = textureToCopy.depth;
            format = textureToCopy.format;
            graphicsFormat = textureToCopy.graphicsFormat;
            useMipMap = textureToCopy.useMipMap;
            autoGenerateMips = textureToCopy.autoGenerateMips;
            antiAliasing = textureToCopy.antiAliasing;
            dimension = textureToCopy.dimension;
            filterMode = textureToCopy.filterMode;
            wrapMode = textureToCopy.wrapMode;
            name = string.Empty;
        }

        /// <summary>
        /// Create only sets a flag here, while Unity allocates the GPU resource.
        /// </summary>
        public bool Create() { created = true; return true; }
        public void Release() { created = false; }
        public bool IsCreated() { return created; }
        public void DiscardContents() { }
        public void DiscardContents(bool discardColor, bool discardDepth) { }

        /// <summary>
        /// A new texture is returned on every call, while Unity hands out textures from a pool and
        /// reuses those returned by ReleaseTemporary.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return new RenderTexture(width, height, depthBuffer);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null) temp.Release();
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public Bounds bounds
        {
            get
            {
                Vector2 size = new Vector2(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit);
                Vector2 center = new Vector2(size.x * 0.5f - pivot.x / pixelsPerUnit, size.y * 0.5f - pivot.y / pixelsPerUnit);
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }

        // pivot is given relative to the rect (0..1) and stored in pixels, as the engine does.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight)
        {
            // extrude and meshType are ignored and no sprite mesh is built, so bounds always cover
            // the full rect. Unity builds a mesh for the sprite, trimmed to the non-transparent
            // pixels when meshType is Tight.
            var s = new Sprite();
            s.texture = texture;
            s.rect = rect;
            s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.pixelsPerUnit = pixelsPerUnit;
            s.name = string.Empty;
            return s;
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public sealed class Mesh : Object
    {
        private Vector3[] verts = new Vector3[0];
        private readonly List<int[]> subMeshes = new List<int[]> { new int[0] };
        private Bounds box;

        public Mesh() { name = string.Empty; }

        public Vector3[] vertices
        {
            get { return (Vector3[])verts.Clone(); }
            set { verts = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
        }

        // All submeshes' triangles in order; setting them makes one submesh.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (int[] t in subMeshes) all.AddRange(t);
                return all.ToArray();
            }
            // No index range check is made here, while Unity rejects triangle arrays that
            // reference vertices outside the vertex array.
            set
            {
                subMeshes.Clear();
                subMeshes.Add(value != null ? (int[])value.Clone() : new int[0]);
                RecalculateBounds();
            }
        }

        public int[] GetTriangles(int submesh) { return (int[])subMeshes[submesh].Clone(); }

        public int vertexCount { get { return verts.Length; } }
        public int subMeshCount { get { return subMeshes.Count; } }
        // Blend shapes come from imported models; meshes made here have none.
        public int blendShapeCount { get { return 0; } }
        public Bounds bounds { get { return box; } set { box = value; } }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { box = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (Vector3 v in verts)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            box = new Bounds((min + max) * 0.5f, max - min);
        }

        // Appends every instance's vertices (moved by its matrix when useMatrices) and triangles;
        // mergeSubMeshes puts all triangles in one submesh, otherwise each instance gets its own.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices, bool hasLightmapData)
        {
            // hasLightmapData is ignored, while Unity uses it to apply each renderer's lightmap
            // scale and offset to the combined lightmap UVs.
            var allVerts = new List<Vector3>();
            var groups = new List<List<int>>();
            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh == null) continue;
                int offset = allVerts.Count;
                foreach (Vector3 v in ci.mesh.verts)
                    allVerts.Add(useMatrices ? ci.transform.MultiplyPoint3x4(v) : v);
                int sub = Mathf.Clamp(ci.subMeshIndex, 0, ci.mesh.subMeshes.Count - 1);
                if (!mergeSubMeshes || groups.Count == 0) groups.Add(new List<int>());
                foreach (int i in ci.mesh.subMeshes[sub]) groups[groups.Count - 1].Add(i + offset);
            }
            verts = allVerts.ToArray();
            subMeshes.Clear();
            foreach (var g in groups) subMeshes.Add(g.ToArray());
            if (subMeshes.Count == 0) subMeshes.Add(new int[0]);
            RecalculateBounds();
        }
    }

    // PNG encode/decode for Texture2D: 8-bit RGBA/RGB, non-interlaced.
    public static class ImageConversion
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            var raw = new MemoryStream();
            // PNG rows run top to bottom; texture row 0 is the bottom.
            for (int y = h - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < w; x++)
                {
                    Color c = tex.pixels[y * w + x];
                    raw.WriteByte(ToByte(c.r));
                    raw.WriteByte(ToByte(c.g));
                    raw.WriteByte(ToByte(c.b));
                    raw.WriteByte(ToByte(c.a));
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true))
                raw.WriteTo(zs);

            var png = new MemoryStream();
            png.Write(Signature, 0, Signature.Length);
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, (uint)w);
            WriteBE(ihdr, 4, (uint)h);
            ihdr[8] = 8;  // bit depth
            ihdr[9] = 6;  // colour type RGBA
            WriteChunk(png, "IHDR", ihdr);
            WriteChunk(png, "IDAT", z.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // Replaces the texture's size and pixels with the PNG's. Returns false for data it cannot read.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            // Only PNG decodes here, and only in 8-bit RGB or RGBA without interlacing. Unity's
            // LoadImage also reads JPG files and the other PNG variants.
            Color[] pixels;
            int w, h;
            try
            {
                if (!DecodePng(data, out w, out h, out pixels)) return false;
            }
            catch (Exception)
            {
                return false;
            }
            tex.Replace(w, h, pixels);
            return true;
        }

        private static bool DecodePng(byte[] data, out int w, out int h, out Color[] pixels)
        {
            w = h = 0;
            pixels = null;
            if (data == null || data.Length < 8) return false;
            for (int i = 0; i < 8; i++) if (data[i] != Signature[i]) return false;

            int pos = 8, colorType = -1;
            var idat = new MemoryStream();
            while (pos + 8 <= data.Length)
            {
                int len = (int)ReadBE(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                int body = pos + 8;
                if (len < 0 || body + len + 4 > data.Length) return false;
                if (Crc32.Compute(data, pos + 4, len + 4) != ReadBE(data, body + len)) return false;
                if (type == "IHDR")
                {
                    w = (int)ReadBE(data, body);
                    h = (int)ReadBE(data, body + 4);
                    int bitDepth = data[body + 8];
                    colorType = data[body + 9];
                    int interlace = data[body + 12];
                    if (bitDepth != 8 || interlace != 0 || (colorType != 6 && colorType != 2)) return false;
                }
                else if (type == "IDAT") idat.Write(data, body, len);
                else if (type == "IEND") break;
                pos = body + len + 4;
            }
            if (colorType < 0 || w <= 0 || h <= 0) return false;

            int bpp = colorType == 6 ? 4 : 3;
            int stride = w * bpp;
            var raw = new MemoryStream();
            idat.Position = 0;
            using (var zs = new ZLibStream(idat, CompressionMode.Decompress))
                zs.CopyTo(raw);
            byte[] f = raw.ToArray();
            if (f.Length < (stride + 1) * h) return false;

            var prev = new byte[stride];
            var cur = new byte[stride];
            pixels = new Color[w * h];
            for (int row = 0; row < h; row++)
            {
                int filter = f[row * (stride + 1)];
                Array.Copy(f, row * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? cur[i - bpp] : 0;
                    int b = prev[i];
                    int c = i >= bpp ? prev[i - bpp] : 0;
                    int add;
                    switch (filter)
                    {
                        case 0: add = 0; break;
                        case 1: add = a; break;
                        case 2: add = b; break;
                        case 3: add = (a + b) / 2; break;
                        case 4: add = Paeth(a, b, c); break;
                        default: return false;
                    }
                    cur[i] = (byte)(cur[i] + add);
                }
                int y = h - 1 - row;
                for (int x = 0; x < w; x++)
                {
                    int o = x * bpp;
                    pixels[y * w + x] = new Color(cur[o] / 255f, cur[o + 1] / 255f, cur[o + 2] / 255f, bpp == 4 ? cur[o + 3] / 255f : 1f);
                }
                var t = prev; prev = cur; cur = t;
            }
            return true;
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            if (pa <= pb && pa <= pc) return a;
            return pb <= pc ? b : c;
        }

        private static byte ToByte(float v) { return (byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255f); }

        private static void WriteChunk(Stream s, string type, byte[] body)
        {
            var head = new byte[8];
            WriteBE(head, 0, (uint)body.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(body, 0, body.Length);
            var crcInput = new byte[4 + body.Length];
            Array.Copy(head, 4, crcInput, 0, 4);
            Array.Copy(body, 0, crcInput, 4, body.Length);
            var crc = new byte[4];
            WriteBE(crc, 0, Crc32.Compute(crcInput, 0, crcInput.Length));
            s.Write(crc, 0, 4);
        }

        private static void WriteBE(byte[] b, int o, uint v)
        {
            b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v;
        }

        private static uint ReadBE(byte[] b, int o)
        {
            return ((uint)b[o] << 24) | ((uint)b[o + 1] << 16) | ((uint)b[o + 2] << 8) | b[o + 3];
        }
    }

    // CRC-32 (polynomial 0xEDB88320), used by PNG chunks and Animator.StringToHash.
    internal static class Crc32
    {
        private static readonly uint[] Table = MakeTable();

        private static uint[] MakeTable()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                t[n] = c;
            }
            return t;
        }

        internal static uint Compute(byte[] data, int offset, int count)
        {
            uint c = 0xFFFFFFFFu;
            for (int i = offset; i < offset + count; i++) c = Table[(c ^ data[i]) & 0xFF] ^ (c >> 8);
            return c ^ 0xFFFFFFFFu;
        }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R8G8B8A8_UNorm = 4 }
}
