// Stand-in for UnityEngine.Texture, Texture2D and Sprite (the engine is not available here): art is
// a blank placeholder; a texture keeps its size, a sprite its rectangle on its texture, pivot and
// pixels per unit, from which its bounds follow as in Unity.
namespace UnityEngine
{
    public class Texture : Object
    {
        [SerializeField] internal int m_Width;
        [SerializeField] internal int m_Height;

        public int width { get { return m_Width; } }
        public int height { get { return m_Height; } }
    }

    public sealed class Texture2D : Texture
    {
        private Texture2D() { }

        public Texture2D(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }
    }

    public sealed class Sprite : Object
    {
        [SerializeField] private Texture2D m_Texture;
        [SerializeField] private Rect m_Rect;
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        [SerializeField] private float m_PixelsToUnits = 100f;

        public Texture2D texture { get { return m_Texture; } }
        public Rect rect { get { return m_Rect; } }
        public float pixelsPerUnit { get { return m_PixelsToUnits; } }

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
