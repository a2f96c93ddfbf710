// Stand-in for UnityEngine.UI.LayoutGroup, GridLayoutGroup, CanvasScaler and GraphicRaycaster (the
// engine is not available here): settings holders. No layout pass runs (children keep the positions
// they are given) and no raycast is made.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        protected LayoutGroup() { }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;

        protected GridLayoutGroup() { }

        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; } }
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        protected CanvasScaler() { }
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        protected GraphicRaycaster() { }
    }
}
