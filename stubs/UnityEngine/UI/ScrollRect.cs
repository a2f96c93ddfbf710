// Stand-in for UnityEngine.UI.ScrollRect (the engine is not available here): Unity's scrolling
// logic over the content's RectTransform within this object's rect (its view): the vertical
// normalized position, elastic or clamped edges, and inertia with velocity in LateUpdate. No drag
// events are sent (see EventSystems.cs), so the content moves only as the game places it.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IDragHandler, IEndDragHandler
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private float m_Elasticity = 0.1f;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_DecelerationRate = 0.135f;

        private Vector2 m_Velocity, m_PrevPosition;
        /// <summary>
        /// Nothing in this stub ever sets m_Dragging, unlike Unity, where OnBeginDrag sets it and
        /// OnEndDrag clears it, so the drag-velocity branch in LateUpdate never runs and the
        /// content moves here only by elastic pull-back or leftover velocity.
        /// </summary>
        private bool m_Dragging;
        private Bounds m_ContentBounds, m_ViewBounds;

        protected ScrollRect() { }

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }

        private RectTransform viewRect { get { return transform as RectTransform; } }

        /// <summary>
        /// Unity's ScrollRect also offers horizontalNormalizedPosition and normalizedPosition; this
        /// stub offers only the vertical one, although SetContentAnchoredPosition and
        /// CalculateOffset still handle both axes.
        /// </summary>
        public float verticalNormalizedPosition
        {
            get { return GetNormalizedPosition(1); }
            set { SetNormalizedPosition(value, 1); }
        }

        private float GetNormalizedPosition(int axis)
        {
            UpdateBounds();
            if (m_ContentBounds.size[axis] <= m_ViewBounds.size[axis]) { return m_ViewBounds.min[axis] > m_ContentBounds.min[axis] ? 1f : 0f; }
            return (m_ViewBounds.min[axis] - m_ContentBounds.min[axis]) / (m_ContentBounds.size[axis] - m_ViewBounds.size[axis]);
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) { return; }
            UpdateBounds();
            float hiddenLength = m_ContentBounds.size[axis] - m_ViewBounds.size[axis];
            float contentBoundsMinPosition = m_ViewBounds.min[axis] - value * hiddenLength;
            float newLocalPosition = m_Content.localPosition[axis] + contentBoundsMinPosition - m_ContentBounds.min[axis];
            Vector3 localPosition = m_Content.localPosition;
            if (Mathf.Abs(localPosition[axis] - newLocalPosition) > 0.01f)
            {
                localPosition[axis] = newLocalPosition;
                m_Content.localPosition = localPosition;
                m_Velocity[axis] = 0f;
                UpdateBounds();
            }
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!m_Horizontal) { position.x = m_Content.anchoredPosition.x; }
            if (!m_Vertical) { position.y = m_Content.anchoredPosition.y; }
            if (position != m_Content.anchoredPosition)
            {
                m_Content.anchoredPosition = position;
                UpdateBounds();
            }
        }

        protected virtual void LateUpdate()
        {
            if (m_Content == null) { return; }
            UpdateBounds();
            float deltaTime = Time.unscaledDeltaTime;
            if (deltaTime <= 0f) { return; }
            Vector2 offset = CalculateOffset(Vector2.zero);
            if (!m_Dragging && (offset != Vector2.zero || m_Velocity != Vector2.zero))
            {
                Vector2 position = m_Content.anchoredPosition;
                for (int axis = 0; axis < 2; axis++)
                {
                    if (m_MovementType == MovementType.Elastic && offset[axis] != 0f)
                    {
                        float speed = m_Velocity[axis];
                        position[axis] = Mathf.SmoothDamp(m_Content.anchoredPosition[axis], m_Content.anchoredPosition[axis] + offset[axis], ref speed, m_Elasticity, Mathf.Infinity, deltaTime);
                        m_Velocity[axis] = speed;
                    }
                    else if (m_Inertia)
                    {
                        m_Velocity[axis] *= Mathf.Pow(m_DecelerationRate, deltaTime);
                        if (Mathf.Abs(m_Velocity[axis]) < 1f) { m_Velocity[axis] = 0f; }
                        position[axis] += m_Velocity[axis] * deltaTime;
                    }
                    else
                    {
                        m_Velocity[axis] = 0f;
                    }
                }
                if (m_Velocity != Vector2.zero)
                {
                    if (m_MovementType == MovementType.Clamped)
                    {
                        offset = CalculateOffset(position - m_Content.anchoredPosition);
                        position += offset;
                    }
                    SetContentAnchoredPosition(position);
                }
            }
            if (m_Dragging && m_Inertia)
            {
                Vector2 newVelocity = (m_Content.anchoredPosition - m_PrevPosition) / deltaTime;
                m_Velocity = Vector2.Lerp(m_Velocity, newVelocity, deltaTime * 10f);
            }
            // At this point Unity also updates the scrollbars and invokes onValueChanged when the
            // view bounds, the content bounds or the position have changed; this stub has neither,
            // so a move made here notifies no listener.
            m_PrevPosition = m_Content.anchoredPosition;
        }

        /// <summary>The view's rect, and the content's rect seen from the view (at least as large as the view), in the view's space.</summary>
        private void UpdateBounds()
        {
            RectTransform view = viewRect;
            Rect vr = view != null ? view.rect : new Rect(0f, 0f, 0f, 0f);
            m_ViewBounds = new Bounds(vr.center, vr.size);
            if (m_Content == null || view == null) { m_ContentBounds = new Bounds(); return; }
            Matrix4x4 toView = view.worldToLocalMatrix * m_Content.localToWorldMatrix;
            Rect cr = m_Content.rect;
            Bounds b = new Bounds(toView.MultiplyPoint3x4(new Vector3(cr.xMin, cr.yMin, 0f)), Vector3.zero);
            b.Encapsulate(toView.MultiplyPoint3x4(new Vector3(cr.xMin, cr.yMax, 0f)));
            b.Encapsulate(toView.MultiplyPoint3x4(new Vector3(cr.xMax, cr.yMax, 0f)));
            b.Encapsulate(toView.MultiplyPoint3x4(new Vector3(cr.xMax, cr.yMin, 0f)));
            Vector3 contentSize = b.size;
            Vector3 contentPos = b.center;
            Vector3 excess = m_ViewBounds.size - contentSize;
            if (excess.x > 0f) { contentPos.x -= excess.x * (m_Content.pivot.x - 0.5f); contentSize.x = m_ViewBounds.size.x; }
            if (excess.y > 0f) { contentPos.y -= excess.y * (m_Content.pivot.y - 0.5f); contentSize.y = m_ViewBounds.size.y; }
            b.size = contentSize;
            b.center = contentPos;
            m_ContentBounds = b;
        }

        private Vector2 CalculateOffset(Vector2 delta)
        {
            Vector2 offset = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted) { return offset; }
            Vector2 min = m_ContentBounds.min, max = m_ContentBounds.max;
            if (m_Horizontal)
            {
                min.x += delta.x;
                max.x += delta.x;
                if (min.x > m_ViewBounds.min.x) { offset.x = m_ViewBounds.min.x - min.x; }
                else if (max.x < m_ViewBounds.max.x) { offset.x = m_ViewBounds.max.x - max.x; }
            }
            if (m_Vertical)
            {
                min.y += delta.y;
                max.y += delta.y;
                if (max.y < m_ViewBounds.max.y) { offset.y = m_ViewBounds.max.y - max.y; }
                else if (min.y > m_ViewBounds.min.y) { offset.y = m_ViewBounds.min.y - min.y; }
            }
            return offset;
        }
    }
}
