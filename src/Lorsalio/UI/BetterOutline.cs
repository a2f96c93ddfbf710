/*
 * Draws an outline by stamping the graphic's vertices several times in a ring around it, each copy
 * offset by effectDistance along one of m_vertexMultiplier evenly spaced directions.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Lorsalio.UI
{
	[AddComponentMenu("UI/Effects/Better Outline",16)]
	/// <summary>
	/// An UGUI Outline replacement that allows for any reasonable amount of vertices to be generated
	/// </summary>
	public class BetterOutline : UnityEngine.UI.Shadow
	{  
        [Tooltip("Higher values incur a performance hit, use sparingly")]
		[SerializeField] private int m_vertexMultiplier = 4;

		protected BetterOutline() {}

		public override void ModifyVertices(List<UIVertex> verts)
		{
			if (!IsActive())
				return;

			int start = 0;
			int end = 0;
			
			float radiusStep = Mathf.PI * 2.0f / m_vertexMultiplier;
			float halfStep = Mathf.PI * 1.0f / m_vertexMultiplier;

			for(int i = 0; i < m_vertexMultiplier; ++i)
			{
				// The half-step turns the ring, so with 4 copies the directions fall at 45, 135,
				// 225 and 315 degrees, the diagonals.
				float radii = (i * radiusStep) + halfStep;
				float x = Mathf.Sin(radii) * effectDistance.x;
				float y = Mathf.Cos(radii) * effectDistance.y;

				start = end;
				end = verts.Count;
				ApplyShadow(verts, effectColor, start, end, x, y);
			}
		}
	}
}
