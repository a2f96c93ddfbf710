using UnityEngine;
using SonicDash.Splines;

namespace SonicDash.Track
{
    /// <summary>
    /// One lane's piece of a track segment: its lane, its kind and the spline that runners follow
    /// along it.
    /// </summary>
    public class TrackPiece : MonoBehaviour
    {
        /// <summary>
        /// The three real lanes come first, so a lane's value indexes the per-lane arrays; Any
        /// matches every lane.
        /// </summary>
        public enum Lane
        {
            Left,
            Middle,
            Right,
            Any
        }

        public enum Type
        {
            Normal,
            Gap,
            Tunnel,
            TurnLeft,
            TurnRight
        }

        [SerializeField]
        private Lane m_lane = Lane.Middle;
        [SerializeField]
        private Type m_type = Type.Normal;
        [SerializeField]
        private bool m_isRail = false;
        [SerializeField]
        private Spline m_spline;

        public Lane PieceLane
        {
            get { return m_lane; }
            set { m_lane = value; }
        }

        public Type PieceType
        {
            get { return m_type; }
        }

        public bool IsRail
        {
            get { return m_isRail; }
        }

        /// <summary>
        /// The spline assigned in the prefab, else the first one found under the piece.
        /// </summary>
        public Spline Spline
        {
            get
            {
                if (m_spline == null)
                {
                    m_spline = GetComponentInChildren<Spline>();
                }
                return m_spline;
            }
        }
    }
}
