/*
 * A spline knot: a scene object whose transform gives its world position and whose local control
 * handles shape the Bezier segments on either side. Its Length and t lookup table describe the
 * segment that starts at this knot; Tracker reads them to map a distance fraction along that
 * segment to the curve parameter t. The owning Spline is the parent object's component.
 */
using UnityEngine;
using SonicDash;
using SonicDash.Splines;

namespace SonicDash.Splines
{
    [System.Serializable]
    public class Knot : MonoBehaviour
    {
        /// <summary>
        /// Number of equal distance steps per segment in the lookup table; Tracker scales a segment
        /// ratio by it, so ratio 0.5 reads entry 64.
        /// </summary>
        public const int numDiv = 128;

        [SerializeField]
        private Vector3 m_controlPointNext;

        [SerializeField]
        private Vector3 m_controlPointPrev;

        /// <summary>
        /// Curve parameter t at each distance step of the outgoing segment; reads go through
        /// GetLUTValue.
        /// </summary>
        [SerializeField]
        private float[] m_tLUT;

        [SerializeField]
        private float m_length;

        [SerializeField]
        private Vector3 m_lengthCalculationPosition;

        [SerializeField]
        private Quaternion m_lengthCalculationRotation;

        [SerializeField]
        private bool m_mirrorControlPointOrientation = true;

        [SerializeField]
        private bool m_mirrorControlPointLength = true;

        [SerializeField]
        private bool m_lengthCalculationDirty = true;

        private Vector3 m_debugTriangleHitA;
        private Vector3 m_debugTriangleHitB;
        private Vector3 m_debugTriangleHitC;
        private bool m_debugTriangleHit;

        /// <summary>
        /// Serialized fields loaded by Unity replace these defaults, so the reset only shapes a
        /// newly added component.
        /// </summary>
        public Knot()
        {
            ResetControlPoints();
        }

        public void ResetControlPoints()
        {
            m_controlPointNext = Vector3.forward;
            m_controlPointPrev = -Vector3.forward;
        }

        public Spline Spline
        {
            get { return (transform.parent != null) ? transform.parent.GetComponent<Spline>() : null; }
        }

        public Vector3 ControlPointNext
        {
            get { return m_controlPointNext; }
            set { m_controlPointNext = value; }
        }

        /// <summary>
        /// Stored handles are local to this transform; the world versions go through TransformPoint
        /// and InverseTransformPoint, so they follow the knot's position, rotation and scale.
        /// </summary>
        public Vector3 ControlPointNextWorld
        {
            get { return transform.TransformPoint(ControlPointNext); }
            set { ControlPointNext = transform.InverseTransformPoint(value); }
        }

        public Vector3 ControlPointPrev
        {
            get { return m_controlPointPrev; }
            set { m_controlPointPrev = value; }
        }

        public Vector3 ControlPointPrevWorld
        {
            get { return transform.TransformPoint(ControlPointPrev); }
            set { ControlPointPrev = transform.InverseTransformPoint(value); }
        }

        public float Length
        {
            get { return m_length; }
        }

        public int GetLUTLength()
        {
            return m_tLUT.Length;
        }

        /// <summary>
        /// Out-of-range reads are clamped: a null table or negative index gives 0 and an index at
        /// or past the end gives 1, so Tracker's read of entry i+1 at the last step blends toward
        /// the segment end.
        /// </summary>
        public float GetLUTValue(int index)
        {
            if (m_tLUT == null)
            {
                return 0.0f;
            }
            else if (index >= m_tLUT.Length)
            {
                return 1.0f;
            }
            else if (index < 0)
            {
                return 0.0f;
            }
            
            return m_tLUT[index];
        }

        public Vector3 GetTangentNext()
        {
            return ControlPointNextWorld - transform.position;
        }

        public Vector3 GetTangentPrev()
        {
            return ControlPointPrevWorld - transform.position;
        }

        public void Awake()
        {
            // UpVector is captured once here; turning the knot afterwards does not change it, and
            // before Awake it is the zero vector.
            UpVector = transform.up;
        }

        public Vector3 UpVector { get; private set; }

        /// <summary>
        /// Returns the world position of this knot
        /// </summary>
        public Vector3 GetPosition()
        {
            return transform.position;
        }

    }

}
