// Stand-in for Unity's textures, not Unity: pixels are kept for real, bottom row first as in
// Unity; image files are read and written upright through the StbImage packages.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color green => new Color(0f, 1f, 0f);
        public static Color white => new Color(1f, 1f, 1f);
    }

    public enum TextureFormat { ARGB32 }

    public class Texture : Object
    {
        public int width, height;
        internal Color[] pixels = new Color[0];

        internal void Allocate(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>Decodes an image file, taking its size.</summary>
        internal void Load(byte[] data)
        {
            ImageResult image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            Allocate(image.Width, image.Height);
            for (int i = 0; i < pixels.Length; i++)
            {
                int from = ((height - 1 - i / width) * width + i % width) * 4;
                pixels[i] = new Color(image.Data[from] / 255f, image.Data[from + 1] / 255f, image.Data[from + 2] / 255f, image.Data[from + 3] / 255f);
            }
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) => Allocate(width, height);
        /// <summary>
        /// format and mipChain are ignored in this stub: pixels stay float Colors with no mip
        /// levels, unlike Unity, where ARGB32 keeps 8 bits a channel.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        public bool Resize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        /// <summary>Copies a block of RenderTexture.active to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    pixels[(destY + y) * width + destX + x] = from.pixels[((int)source.y + y) * from.width + (int)source.x + x];
        }

        /// <summary>
        /// Apply does nothing in this stub, since readers use the pixel array directly; in Unity it
        /// uploads the changed pixels to the graphics card.
        /// </summary>
        public void Apply() { }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;

        Color GetPixel(int x, int y) => pixels[Math.Min(Math.Max(y, 0), height - 1) * width + Math.Min(Math.Max(x, 0), width - 1)];

        /// <summary>Bilinear lookup at normalised coordinates, pixel centres at half steps.</summary>
        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x = (int)Math.Floor(fx), y = (int)Math.Floor(fy);
            float tx = fx - x, ty = fy - y;
            return Mix(Mix(GetPixel(x, y), GetPixel(x + 1, y), tx), Mix(GetPixel(x, y + 1), GetPixel(x + 1, y + 1), tx), ty);
        }

        static Color Mix(Color p, Color q, float t) => new Color(p.r + (q.r - p.r) * t, p.g + (q.g - p.g) * t, p.b + (q.b - p.b) * t, p.a + (q.a - p.a) * t);

        public byte[] EncodeToJPG()
        {
            byte[] data = new byte[pixels.Length * 4];
            for (int i = 0; i < pixels.Length; i++)
            {
                Color c = pixels[(height - 1 - i / width) * width + i % width];
                data[i * 4] = ToByte(c.r);
                data[i * 4 + 1] = ToByte(c.g);
                data[i * 4 + 2] = ToByte(c.b);
                data[i * 4 + 3] = ToByte(c.a);
            }
            MemoryStream stream = new MemoryStream();
            new ImageWriter().WriteJpg(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, 75);
            return stream.ToArray();
        }

        static byte ToByte(float value) => (byte)Math.Round(Math.Min(Math.Max(value, 0f), 1f) * 255);

        public bool LoadImage(byte[] data)
        {
            Load(data);
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>The texture ReadPixels reads from.</summary>
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth) => Allocate(width, height);
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }
}
