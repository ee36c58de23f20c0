// Stand-in for the Unity engine: Texture, Texture2D, RenderTexture, Sprite and their format enums; plain: sizes and pixel data are kept (PNG in and out), nothing is drawn on the GPU.
using System;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2,
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGBAHalf = 17,
        RGBAFloat = 20,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Default = 7,
    }

    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1,
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public sealed class Texture2D : Texture
    {
        // Pixel bytes in the texture's format, rows from the bottom up as the engine keeps them.
        private byte[] data;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Resize(width, height, textureFormat);
        }

        /// <summary>The default LDR format of a desktop machine is RGBA32.</summary>
        public Texture2D(int width, int height, DefaultFormat format, TextureCreationFlags flags)
            : this(width, height, format == DefaultFormat.HDR ? TextureFormat.RGBAHalf : TextureFormat.RGBA32, (flags & TextureCreationFlags.MipChain) != 0)
        {
        }

        public TextureFormat format { get; private set; }

        /// <summary>There is no GPU copy to upload to.</summary>
        public void Apply()
        {
        }

        /// <summary>Takes the bytes as they are; they must fill the texture exactly, as the engine demands.</summary>
        public void LoadRawTextureData(byte[] rawData)
        {
            if (rawData == null || rawData.Length < data.Length)
            {
                throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            }
            data = rawData.AsSpan(0, data.Length).ToArray();
        }

        /// <summary>Copies from the active render texture (or the screen), where nothing is ever drawn: the area reads black.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            int bytesPerPixel = BytesPerPixel(format);
            // Written into a new array, so an Instantiate copy never shares the change.
            data = (byte[])data.Clone();
            int w = Math.Min((int)source.width, width - destX);
            int h = Math.Min((int)source.height, height - destY);
            for (int y = 0; y < h; y++)
            {
                Array.Clear(data, ((destY + y) * width + destX) * bytesPerPixel, Math.Max(0, w) * bytesPerPixel);
            }
        }

        /// <summary>PNG of the pixels; RGB24 is written without alpha. Formats other than 8-bit RGB(A) give null, as the engine reports them unsupported.</summary>
        public byte[] EncodeToPNG()
        {
            int channels;
            switch (format)
            {
                case TextureFormat.RGB24:
                    channels = 3;
                    break;
                case TextureFormat.RGBA32:
                case TextureFormat.ARGB32:
                    channels = 4;
                    break;
                default:
                    Debug.LogError("EncodeToPNG: unsupported texture format " + format);
                    return null;
            }
            int stride = width * channels;
            byte[] topDown = new byte[stride * height];
            for (int y = 0; y < height; y++)
            {
                Buffer.BlockCopy(data, (height - 1 - y) * stride, topDown, y * stride, stride);
            }
            if (format == TextureFormat.ARGB32)
            {
                for (int i = 0; i < topDown.Length; i += 4)
                {
                    byte a = topDown[i];
                    topDown[i] = topDown[i + 1];
                    topDown[i + 1] = topDown[i + 2];
                    topDown[i + 2] = topDown[i + 3];
                    topDown[i + 3] = a;
                }
            }
            return Png.Encode(width, height, channels, topDown);
        }

        /// <summary>Replaces size and pixels with the decoded PNG (format RGBA32); false, texture unchanged, when the data is no readable image.</summary>
        public bool LoadImage(byte[] imageData)
        {
            if (!Png.TryDecode(imageData, out int w, out int h, out byte[] topDown))
            {
                return false;
            }
            Resize(w, h, TextureFormat.RGBA32);
            int stride = w * 4;
            for (int y = 0; y < h; y++)
            {
                Buffer.BlockCopy(topDown, y * stride, data, (h - 1 - y) * stride, stride);
            }
            return true;
        }

        private void Resize(int newWidth, int newHeight, TextureFormat newFormat)
        {
            width = newWidth;
            height = newHeight;
            format = newFormat;
            data = new byte[newWidth * newHeight * BytesPerPixel(newFormat)];
        }

        private static int BytesPerPixel(TextureFormat textureFormat)
        {
            switch (textureFormat)
            {
                case TextureFormat.Alpha8:
                    return 1;
                case TextureFormat.RGB24:
                    return 3;
                case TextureFormat.RGBAHalf:
                    return 8;
                case TextureFormat.RGBAFloat:
                    return 16;
                default:
                    return 4;
            }
        }
    }

    public class RenderTexture : Texture
    {
        private bool created;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public RenderTexture(int width, int height, GraphicsFormat colorFormat, GraphicsFormat depthStencilFormat)
        {
            this.width = width;
            this.height = height;
            graphicsFormat = colorFormat;
            this.depthStencilFormat = depthStencilFormat;
        }

        /// <summary>The texture reads and draws go to; null means the screen.</summary>
        public static RenderTexture active { get; set; }

        public int depth { get; }
        public RenderTextureFormat format { get; }
        public GraphicsFormat graphicsFormat { get; }
        public GraphicsFormat depthStencilFormat { get; }
        public bool enableRandomWrite { get; set; }

        public bool Create()
        {
            created = true;
            return true;
        }

        public bool IsCreated()
        {
            return created;
        }

        public void Release()
        {
            created = false;
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>In pixels from the rect's corner, as the engine gives it.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default, bool generateFallbackPhysicsShape = false)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                border = border,
            };
        }
    }
}
