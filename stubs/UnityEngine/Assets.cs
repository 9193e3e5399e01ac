// Part of the stand-in for the Unity engine: textures, sprites, audio clips, shaders and render targets as plain holders.
using System;
using System.IO;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        R8G8B8A8_UNorm = 8
    }
}

namespace UnityEngine
{
    public abstract class Texture : Object
    {
        public abstract int width { get; }
        public abstract int height { get; }
    }

    /// <summary>A picture of width x height pixels (blank white until set; LoadImage reads only the size).</summary>
    public class Texture2D : Texture
    {
        private int w, h;
        private Color32[] pixels;

        public Texture2D(int width, int height)
        {
            w = width;
            h = height;
        }

        public override int width { get { return w; } }
        public override int height { get { return h; } }

        private Color32[] Pixels
        {
            get
            {
                if (pixels == null)
                {
                    pixels = new Color32[w * h];
                    Array.Fill(pixels, new Color32(255, 255, 255, 255));
                }
                return pixels;
            }
        }

        public Color GetPixel(int x, int y)
        {
            if (w == 0 || h == 0) return Color.clear;
            x = Math.Max(0, Math.Min(w - 1, x));
            y = Math.Max(0, Math.Min(h - 1, y));
            Color32 c = Pixels[y * w + x];
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != w * h)
                throw new ArgumentException("SetPixels32: the array must hold width * height colours");
            pixels = (Color32[])colors.Clone();
        }

        /// <summary>Would upload the pixels to the GPU; there is none.</summary>
        public void Apply() { }

        /// <summary>Takes the size of a PNG or JPEG; the pixels become blank. False for other data.</summary>
        public bool LoadImage(byte[] data)
        {
            if (!ImageHeader.TryReadSize(data, out int iw, out int ih)) return false;
            w = iw;
            h = ih;
            pixels = null;
            return true;
        }
    }

    internal static class ImageHeader
    {
        internal static bool TryReadSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (data == null) return false;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                return true;
            }
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length)
                {
                    if (data[i] != 0xFF) { i++; continue; }
                    byte marker = data[i + 1];
                    if (marker == 0xFF) { i++; continue; }
                    if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                    int len = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = (data[i + 5] << 8) | data[i + 6];
                        width = (data[i + 7] << 8) | data[i + 8];
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }
    }

    /// <summary>A whole texture shown as a sprite (100 pixels per unit).</summary>
    public sealed class Sprite : Object
    {
        private readonly Texture2D tex;

        internal Sprite(Texture2D texture)
        {
            tex = texture;
            name = texture.name;
        }

        public Texture2D texture { get { return tex; } }
        public Rect textureRect { get { return new Rect(0f, 0f, tex.width, tex.height); } }
        public Bounds bounds { get { return new Bounds(new Vector3(tex.width / 100f, tex.height / 100f, 0f)); } }
    }

    /// <summary>A sound: only its length matters here.</summary>
    public sealed class AudioClip : Object
    {
        internal readonly float length;

        internal AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        /// <summary>The length from a WAV header (data size / byte rate), else a default of 1 s.</summary>
        internal static AudioClip FromFile(string name, byte[] data)
        {
            float length = 1f;
            if (data != null && data.Length >= 12 && data[0] == 'R' && data[1] == 'I' && data[2] == 'F' && data[3] == 'F' && data[8] == 'W' && data[9] == 'A')
            {
                int byteRate = 0, i = 12;
                while (i + 8 <= data.Length)
                {
                    string id = System.Text.Encoding.ASCII.GetString(data, i, 4);
                    int size = BitConverter.ToInt32(data, i + 4);
                    if (id == "fmt " && i + 20 <= data.Length) byteRate = BitConverter.ToInt32(data, i + 16);
                    if (id == "data" && byteRate > 0) { length = size / (float)byteRate; break; }
                    i += 8 + size + (size & 1);
                }
            }
            return new AudioClip(name, length);
        }
    }

    public sealed class Shader : Object
    {
        private Shader(string name) { this.name = name; }

        public static Shader Find(string name) { return new Shader(name); }
    }

    public class Material : Object
    {
    }

    /// <summary>A render target: holds its size only (there is no renderer).</summary>
    public class RenderTexture : Texture
    {
        private readonly int w, h;

        private RenderTexture(int width, int height) { w = width; h = height; }

        public override int width { get { return w; } }
        public override int height { get { return h; } }

        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, GraphicsFormat format)
        {
            return new RenderTexture(width, height);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (!(temp is null)) temp.destroyed = true;
        }
    }

    public static class Graphics
    {
        /// <summary>Would draw source into dest with the material; nothing is drawn here.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
    }

    public static class GL
    {
        /// <summary>Would clear the current render target; nothing is drawn here.</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }
}
