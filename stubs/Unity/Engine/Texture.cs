// A stand-in for Unity's textures, written for this project (not Unity's code): a Texture2D keeps its pixels and
// samples them as Unity does (GetPixelBilinear with the wrap mode); nothing is uploaded or drawn.
namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGBAHalf = 17, RGBAFloat = 20, R8 = 63 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
        public virtual bool isReadable => false;
    }

    public class Texture2D : Texture
    {
        Color[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            base.width = width; base.height = height; name = "";
            m_Pixels = new Color[width * height];
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Color.white;
        }

        public override int width { get => base.width; set { } }
        public override int height { get => base.height; set { } }
        public override bool isReadable => true;

        int Wrap(int i, int size)
        {
            // Mirror and MirrorOnce tile here as Repeat does, whereas Unity mirrors the texture
            // for those modes.
            if (wrapMode == TextureWrapMode.Clamp) return i < 0 ? 0 : i >= size ? size - 1 : i;
            i %= size;
            return i < 0 ? i + size : i;
        }

        public Color GetPixel(int x, int y) => m_Pixels[Wrap(y, height) * width + Wrap(x, width)];

        // Bilinear between the four nearest texel centres; u, v in 0..1 across the texture.
        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f, y = v * height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            var bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            var top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = colors[i];
        }

        public void Apply() { }
        /// <summary>
        /// The pixels stay as they were, while Unity copies the rectangle from the active render
        /// target into them.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { } // nothing is drawn here, so nothing is read
        public void Apply(bool updateMipmaps) { }
        /// <summary>
        /// makeNoLongerReadable is ignored and isReadable stays true, whereas in Unity passing true
        /// makes the texture unreadable.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; name = ""; }
        public static RenderTexture active { get; set; }
    }
}
