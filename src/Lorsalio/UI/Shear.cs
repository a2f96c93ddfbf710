/*
 * Skews a UI graphic around the average of its vertex positions: each vertex moves sideways by its
 * height from that centre times m_horizontal, and up or down by its horizontal distance times
 * m_vertical.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Lorsalio.UI
{
	[AddComponentMenu("UI/Effects/Shear",18)]
	public class Shear : UnityEngine.UI.BaseVertexEffect
	{
		[SerializeField] private float m_vertical = 0;
		[SerializeField] private float m_horizontal = 0;

		public override void ModifyVertices (List<UIVertex> verts)
		{
			Vector3 midPoint = new Vector3(Vector2.zero.x, Vector2.zero.y);
				  
			for(int i=0; i<verts.Count; ++i)
			{
				midPoint += verts[i].position / verts.Count;
			}

			for(int i=0; i<verts.Count; ++i)
			{
				UIVertex vert = verts[i];
				float x = vert.position.x - midPoint.x;
				float y = vert.position.y - midPoint.y;


				vert.position.x += y * m_horizontal;
				vert.position.y += x * m_vertical;

				verts[i] = vert;
			}
		}
	}
}
