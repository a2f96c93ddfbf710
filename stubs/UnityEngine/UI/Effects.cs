// Stand-in for UnityEngine.UI.BaseVertexEffect and Shadow (the engine is not available here): the
// Unity 4.6 vertex effects. A graphic's rebuild hands its vertices to ModifyVertices of each effect on
// its object; Shadow.ApplyShadow is Unity's algorithm (each vertex in the range becomes its shadow,
// offset and recoloured, and a copy of the original is appended after it).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [ExecuteInEditMode]
    public abstract class BaseVertexEffect : UIBehaviour
    {
        [System.NonSerialized] private Graphic m_Graphic;

        protected BaseVertexEffect() { }

        protected Graphic graphic
        {
            get
            {
                if (m_Graphic == null) { m_Graphic = GetComponent<Graphic>(); }
                return m_Graphic;
            }
        }

        protected override void OnEnable()
        {
            if (graphic != null) { graphic.SetVerticesDirty(); }
        }

        protected override void OnDisable()
        {
            if (graphic != null) { graphic.SetVerticesDirty(); }
        }

        public abstract void ModifyVertices(List<UIVertex> verts);
    }

    public class Shadow : BaseVertexEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] private bool m_UseGraphicAlpha = true;

        protected Shadow() { }

        public Color effectColor
        {
            get { return m_EffectColor; }
            set { m_EffectColor = value; if (graphic != null) { graphic.SetVerticesDirty(); } }
        }

        public Vector2 effectDistance
        {
            get { return m_EffectDistance; }
            set
            {
                const float max = 600f;
                value.x = Mathf.Clamp(value.x, -max, max);
                value.y = Mathf.Clamp(value.y, -max, max);
                if (m_EffectDistance == value) { return; }
                m_EffectDistance = value;
                if (graphic != null) { graphic.SetVerticesDirty(); }
            }
        }

        protected void ApplyShadow(List<UIVertex> verts, Color32 color, int start, int end, float x, float y)
        {
            int needed = verts.Count * 2;
            if (verts.Capacity < needed) { verts.Capacity = needed; }
            for (int i = start; i < end; ++i)
            {
                UIVertex vt = verts[i];
                verts.Add(vt);
                Vector3 v = vt.position;
                v.x += x;
                v.y += y;
                vt.position = v;
                Color32 newColor = color;
                if (m_UseGraphicAlpha) { newColor.a = (byte)((newColor.a * verts[i].color.a) / 255); }
                vt.color = newColor;
                verts[i] = vt;
            }
        }

        public override void ModifyVertices(List<UIVertex> verts)
        {
            if (!IsActive()) { return; }
            ApplyShadow(verts, effectColor, 0, verts.Count, effectDistance.x, effectDistance.y);
        }
    }
}
