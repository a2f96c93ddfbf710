using UnityEngine;
using SonicDash;
using System;

namespace SonicDash.Splines
{
    /// <summary>
    /// To handle track types for procedural track generation.
    /// </summary>
    public class KnotTrackType : MonoBehaviour
    {
        /// <summary>
        /// Track is 0 and also the field's initial value, so new components count as Track.
        /// </summary>
        public enum Type
        {
            Track = 0,
            Gap
        }

        [SerializeField]
        public Type m_type = Type.Track;
    }
}
