/*
 * Describes one segment of a template: its track pieces, end positions and rotations, tunnel
 * flags, obstacle and object lists and its segment type. IsFork tells whether that type is one of
 * the four fork types.
 */
namespace SonicDash.Templates
{
    using System.Collections.Generic;
    using SonicDash.Track;
    using UnityEngine;

    public class TemplateSegment : MonoBehaviour
    {
        #region Constants

        public const string TemplateSegmentPrefabURL = "Assets/Dash Assets/Prefabs/Track/Templates/TemplateSegment.prefab";

        #endregion // Constants

        #region Fields
        /// <summary>
        /// Pieces, end positions, end rotations and tunnel flags each start with three entries.
        /// Their properties hand out these arrays themselves, so callers can change elements, but
        /// only this class can replace an array.
        /// </summary>
        [SerializeField]
        private TrackPiece[] m_pieces               = new TrackPiece[3];

        [SerializeField]
        private Vector3[] m_endPositions            = new Vector3[3];

        [SerializeField]
        private Quaternion[] m_endRotations         = new Quaternion[3];

        [SerializeField]
        public List<GameObject> m_obstacles   = new List<GameObject>();

        [SerializeField]
        public List<GameObject> m_objects     = new List<GameObject>();

        [SerializeField]
        private bool[] m_goingToTunnels             = new bool[3];

        public TrackSegment.Type m_type;
        public bool m_suppressScoring           = false;
        #endregion // Field
        #region Properties
        public TrackPiece[] Pieces
        {
            get { return m_pieces; }
            private set { m_pieces = value; }
        }

        public Vector3[] EndPositions
        {
            get { return m_endPositions; }
            private set { m_endPositions = value; }
        }

        public Quaternion[] EndRotations
        {
            get { return m_endRotations; }
            private set { m_endRotations = value; }
        }

        public bool[] GoingToTunnels
        {
            get { return m_goingToTunnels; }
            private set { m_goingToTunnels = value; }
        }
        #endregion // Properties
        #region Methods
        /// <summary>
        /// Only ForkLeft, ForkRight, ForkSplit and Fork3 count as forks.
        /// </summary>
        public bool IsFork()
        {
            if (m_type == TrackSegment.Type.ForkLeft
                    || m_type == TrackSegment.Type.ForkRight
                    || m_type == TrackSegment.Type.ForkSplit
                    || m_type == TrackSegment.Type.Fork3)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the array properties, these setters are public and replace the whole list.
        /// </summary>
        public List<GameObject> Obstacles
        {
            get { return m_obstacles; }
            set { m_obstacles = value; }
        }

        public List<GameObject> Objects
        {
            get { return m_objects; }
            set { m_objects = value; }
        }
        #endregion
    }
}
