// Stand-in for UnityEngine.UI.Graphic, MaskableGraphic, Text and Image (the engine is not available
// here): nothing is drawn. They keep color, material, text and sprite as Unity does; dirtying a
// graphic's vertices (as Unity's setters do, and enabling it) rebuilds its mesh at once: a quad of 4
// UIVertex over its RectTransform's rect, handed to ModifyVertices of each BaseVertexEffect on the
// same object, as Unity's canvas rebuild does.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultUI;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [NonSerialized] private readonly List<UIVertex> m_vertices = new List<UIVertex>();

        protected Graphic() { }

        public static Material defaultGraphicMaterial
        {
            get
            {
                if (s_DefaultUI == null) { s_DefaultUI = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" }; }
                return s_DefaultUI;
            }
        }

        public virtual Material defaultMaterial { get { return defaultGraphicMaterial; } }

        /// <summary>The material set on the graphic, or the default one (shared) when none is.</summary>
        public virtual Material material
        {
            get { return m_Material != null ? m_Material : defaultMaterial; }
            set
            {
                if (m_Material == value) { return; }
                m_Material = value;
                SetMaterialDirty();
            }
        }

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value) { return; }
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetLayoutDirty() { }
        public virtual void SetMaterialDirty() { }

        public virtual void SetVerticesDirty()
        {
            if (!IsActive()) { return; }
            m_vertices.Clear();
            OnFillVBO(m_vertices);
            foreach (BaseVertexEffect effect in GetComponents<BaseVertexEffect>()) { effect.ModifyVertices(m_vertices); }
        }

        /// <summary>The graphic's vertices before effects: a quad over the rect, in the graphic's colour.</summary>
        protected virtual void OnFillVBO(List<UIVertex> vbo)
        {
            RectTransform rt = rectTransform;
            Rect r = rt != null ? rt.rect : new Rect(0f, 0f, 0f, 0f);
            UIVertex v = UIVertex.simpleVert;
            v.color = color;
            v.position = new Vector3(r.xMin, r.yMin); v.uv0 = new Vector2(0f, 0f); vbo.Add(v);
            v.position = new Vector3(r.xMin, r.yMax); v.uv0 = new Vector2(0f, 1f); vbo.Add(v);
            v.position = new Vector3(r.xMax, r.yMax); v.uv0 = new Vector2(1f, 1f); vbo.Add(v);
            v.position = new Vector3(r.xMax, r.yMin); v.uv0 = new Vector2(1f, 0f); vbo.Add(v);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        private static Material s_FontMaterial;

        [SerializeField] protected string m_Text = string.Empty;

        protected Text() { }

        /// <summary>There are no fonts here: text shares one placeholder font material.</summary>
        public override Material defaultMaterial
        {
            get
            {
                if (s_FontMaterial == null) { s_FontMaterial = new Material(Shader.Find("UI/Default Font")) { name = "Font Material" }; }
                return s_FontMaterial;
            }
        }

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    if (string.IsNullOrEmpty(m_Text)) { return; }
                    m_Text = string.Empty;
                    SetVerticesDirty();
                }
                else if (m_Text != value)
                {
                    m_Text = value;
                    SetVerticesDirty();
                    SetLayoutDirty();
                }
            }
        }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [NonSerialized] private Sprite m_OverrideSprite;
        [SerializeField] private float m_FillAmount = 1f;

        protected Image() { }

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite == value) { return; }
                m_Sprite = value;
                SetAllDirty();
            }
        }

        /// <summary>Shown instead of sprite while set; reads back sprite when not set.</summary>
        public Sprite overrideSprite
        {
            get { return m_OverrideSprite == null ? sprite : m_OverrideSprite; }
            set
            {
                if (m_OverrideSprite == value) { return; }
                m_OverrideSprite = value;
                SetAllDirty();
            }
        }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set
            {
                float v = Mathf.Clamp01(value);
                if (m_FillAmount == v) { return; }
                m_FillAmount = v;
                SetVerticesDirty();
            }
        }
    }
}
