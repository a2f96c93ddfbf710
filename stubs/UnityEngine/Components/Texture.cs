// Stand-in for UnityEngine.Texture, Texture2D and Sprite (the engine is not available here): art is
// a blank placeholder; a texture's size and a sprite's texture, rectangle, pivot and pixels per unit
// are serialized fields only (the game reads none of them).
namespace UnityEngine
{
    public class Texture : Object
    {
        [SerializeField] internal int m_Width;
        [SerializeField] internal int m_Height;
    }

    public sealed class Texture2D : Texture
    {
        private Texture2D() { }
    }

    public sealed class Sprite : Object
    {
        [SerializeField] private Texture2D m_Texture;
        [SerializeField] private Rect m_Rect;
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        [SerializeField] private float m_PixelsToUnits = 100f;
    }
}
