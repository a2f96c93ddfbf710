// Stand-in for UnityEngine.Texture, Texture2D and Sprite (the engine is not available here): art is
// a blank placeholder; a texture keeps its size, a sprite its rectangle on its texture, pivot and
// pixels per unit, from which its bounds follow as in Unity.
namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        [SerializeField] internal int m_Width;
        [SerializeField] internal int m_Height;

        public virtual int width { get { return m_Width; } set { throw new UnityException("not implemented"); } }
        public virtual int height { get { return m_Height; } set { throw new UnityException("not implemented"); } }
    }

    public sealed class Texture2D : Texture
    {
        [SerializeField] private TextureFormat m_TextureFormat = TextureFormat.RGBA32;

        private Texture2D() { }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            m_Width = width;
            m_Height = height;
            m_TextureFormat = format;
        }

        public TextureFormat format { get { return m_TextureFormat; } }
    }

    public sealed class Sprite : Object
    {
        [SerializeField] private Texture2D m_Texture;
        [SerializeField] private Rect m_Rect;
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        [SerializeField] private float m_PixelsToUnits = 100f;

        public Texture2D texture { get { return m_Texture; } }
        public Rect rect { get { return m_Rect; } }
        public Rect textureRect { get { return m_Rect; } }
        public float pixelsPerUnit { get { return m_PixelsToUnits; } }
        /// <summary>The pivot in pixels from the rectangle's bottom-left corner, as Unity gives it.</summary>
        public Vector2 pivot { get { return new Vector2(m_Pivot.x * m_Rect.width, m_Pivot.y * m_Rect.height); } }

        public Bounds bounds
        {
            get
            {
                float ppu = m_PixelsToUnits > 0f ? m_PixelsToUnits : 100f;
                Vector3 size = new Vector3(m_Rect.width / ppu, m_Rect.height / ppu, 0.2f);
                Vector3 center = new Vector3((0.5f - m_Pivot.x) * size.x, (0.5f - m_Pivot.y) * size.y, 0f);
                return new Bounds(center, size);
            }
        }
    }
}
