/*
 * Tints a UI graphic's vertices with a linear colour gradient from m_start to m_end along
 * m_direction. ModifyVertices passes the vertex list to ApplyGradient only while the component is
 * active. Each property setter marks the graphic's vertices dirty so the gradient is rebuilt with
 * the new value. Awake normalises the direction and clamps the scale before they are used.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

namespace Lorsalio.UI
{
	[AddComponentMenu("UI/Effects/Gradient", 17)]
	public class Gradient : BaseVertexEffect
	{
		[SerializeField]
		private float m_offset;
		[SerializeField]
		private Color m_start = Color.white;
		[SerializeField]
		private Color m_end = Color.white;
		[SerializeField]
		private Vector2 m_direction = Vector2.up;
		[SerializeField]
		private float m_scale = 1.0f;
		
		public override void ModifyVertices(List<UIVertex> verts)
		{
			if (!IsActive())
			{
				return;
			}
			
			ApplyGradient(verts);
		}
		
		public Color StartColour
		{
			get
			{
				return m_start;
			}
			set
			{
				m_start = value;
				if (graphic != null)
					graphic.SetVerticesDirty();
			}
		}
		
		public Color EndColour
		{
			get
			{
				return m_end;
			}
			set
			{
				m_end = value;
				if (graphic != null)
					graphic.SetVerticesDirty();
			}
		}
		
		public float Offset
		{
			get
			{
				return m_offset;
			}
			set
			{
				m_offset = value;
				if (graphic != null)
					graphic.SetVerticesDirty();
			}
		}
		
		public float Scale
		{
			get
			{
				return m_scale;
			}
			set
			{
				m_scale = value;
				if (graphic != null)
					graphic.SetVerticesDirty();
			}
		}
		
		public Vector2 Direction
		{
			get
			{
				return m_direction;
			}
			set
			{
				m_direction = value;
				if (graphic != null)
					graphic.SetVerticesDirty();
			}
		}
		
		protected new void Awake()
		{
			base.Awake();
			
			// A zero vector cannot be normalised, so it falls back to up; a normalised direction
			// keeps the projections below in position units.
			if (m_direction == Vector2.zero)
				m_direction = Vector2.up;
			else
				m_direction.Normalize();
			m_scale = Mathf.Max(m_scale, 0.0f);
		}
		
		void ApplyGradient(List<UIVertex> verts)
		{
			
			if (verts.Count == 0)
			{
				return;
			}
			
			float min = float.MaxValue;
			float max = float.MinValue;
			
			float[] scalars = new float[verts.Count];
			
			for (int i = 0; i < verts.Count; i++)
			{
				Vector2 vec = new Vector2(verts[i].position.x, verts[i].position.y);
				
				// Projects each vertex onto the direction; min and max record how far the graphic
				// extends along it.
				scalars[i] = Vector2.Dot(vec, m_direction);
				
				min = (scalars[i] < min) ? scalars[i] : min;
				max = (scalars[i] > max) ? scalars[i] : max;
			}
			
			
			for (int i = 0; i < verts.Count; i++)
			{
				// Maps the projection to 0..1, shifts it by m_offset, then stretches it about 0.5
				// by m_scale, e.g. t 0.8, offset 0, scale 2 gives (0.8 - 0.5) / 2 + 0.5 = 0.65;
				// Color32.Lerp clamps t to 0..1.
				float curr = (scalars[i] - min) / (max - min);
				curr += m_offset;
				// I could do this to the scalars[] but its closer to the slider control this way.
				curr -= 0.5f;
				curr /= m_scale;
				curr += 0.5f;
				
				UIVertex pVert = verts[i];
				pVert.color = Color32.Lerp(m_start, m_end, curr);
				verts[i] = pVert;
			}
		}
		
	}
}
