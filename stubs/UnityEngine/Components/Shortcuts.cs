// Stand-in for the Unity 4 shortcut properties on Component and GameObject that the game's code
// uses (the engine is not available here): each is GetComponent of that type.
namespace UnityEngine
{
    public partial class Component
    {
        public Renderer renderer { get { return m_gameObject != null ? m_gameObject.GetComponent<Renderer>() : null; } }
    }

    public sealed partial class GameObject
    {
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
    }
}
