/*
 * Bends a UI graphic's vertices along a circular arc. A first pass finds the horizontal extent,
 * and the mode then fixes the arc's angle and radius. A second pass maps each vertex's x to an
 * angle and its y to a distance from the circle's centre.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Lorsalio.UI
{
    [AddComponentMenu("UI/Effects/Arc",19)]
    public class Arc : BaseVertexEffect
    {
        public enum Mode
        {
            ForceAngle,
            ForceRadius,
            ForceBoth
        }

        [SerializeField]
        private Mode m_mode         = Mode.ForceAngle;

        [SerializeField]
        private float m_angle       = 0.0f;

        [SerializeField]
        private float m_radius      = 10.0f;

        public override void ModifyVertices( List<UIVertex> verts ) 
        {
            // In every mode, an m_angle under one degree either way leaves the mesh unchanged,
            // even in ForceRadius, where the angle is otherwise derived from the width.
            if ( graphic == null || Mathf.Abs(m_angle) < 1.0f ) 
            {
                return;
            }

            float xMin = float.MaxValue;
            float xMax = float.MinValue;

            for ( int i = 0; i < verts.Count; i++ )
            {
                UIVertex vert   = verts[i];
                float x         = vert.position.x;
                xMin            = x < xMin ? x : xMin;
                xMax            = x > xMax ? x : xMax;
            }

            float lengthX           = xMax - xMin;
            Vector2 rectPivot       = graphic.rectTransform.pivot;

            float angleRad          = 0.0f;
            float radius            = 0.0f;

            if ( m_mode == Mode.ForceAngle )
            {
                //Do angle first because it affects radius
                angleRad            = Mathf.Deg2Rad * m_angle;
                // Arc length equals radius times angle, so a mesh 100 units wide bent to 90
                // degrees (about 1.571 rad) gets a radius of about 63.7.
                radius              = lengthX / angleRad;
            }
            else if ( m_mode == Mode.ForceRadius )
            {
                //Do radius first because it affects angle
                radius              = m_radius;
                angleRad            = lengthX / radius;
            }
            else
            {
                //Forced both so just set both
                angleRad            = Mathf.Deg2Rad * m_angle;
                radius              = m_radius;
            }

            for ( int i = 0; i < verts.Count; i++ )
            {
                UIVertex vert   = verts[i];
                
                float xDist     = vert.position.x - rectPivot.x;
                // Each vertex's share of the width gives its share of the angle, so a vertex half
                // of lengthX from the pivot value gets half of angleRad.
                float currAngle = angleRad * ( xDist / lengthX );
                float currRad   = radius + vert.position.y;
                
                vert.position.x = currRad * Mathf.Sin( currAngle );
                // Subtracting the radius keeps the baseline in place: a vertex at angle 0 with y 0
                // gives radius times 1 minus radius, which is 0.
                vert.position.y = currRad * Mathf.Cos( currAngle ) - radius;
                
                verts[i] = vert;
            }
        }
    }
}
