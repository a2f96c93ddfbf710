/*
 * Describes a track template section: its track type, flags, theme bits, difficulty range and
 * ordered template segments, and reports whether any segment is a fork.
 */
namespace SonicDash.Templates
{
    using System;

    using SonicDash.Track;
    using UnityEngine;

    public class TemplateSection : MonoBehaviour
    {
        /// <summary>
        /// Flags, so a section may carry several themes at once; 0 means none.
        /// </summary>
        [Flags]
        public enum Themes
        {
            Rings   = 1 << 0,
            Enemies = 1 << 1,
            Orbs    = 1 << 2,
        }

        public Track.Type m_type;
        public bool m_isTutorial = false;
        public bool m_isGroundRails = false;
        public bool m_isTunnelExit = false;
        public TemplateSegment[] m_templateSegments;

        [SerializeField, HideInInspector]
        private Themes m_themes = 0;
    	[HideInInspector]
    	public float m_difficultyMin = 1.0f;
    	[HideInInspector]
    	public float m_difficultyMax = 1.0f;

        public Themes SectionThemes { get { return m_themes; } set { m_themes = value; } }

        /// <summary>
        /// Returns the type of the first fork segment in array order, or null when no segment is a
        /// fork.
        /// </summary>
        public TrackSegment.Type? ContainsJuntion()
        {
            for (int i = 0; i < m_templateSegments.Length; ++i)
            {
                if (m_templateSegments[i].IsFork() == true)
                {
                    return m_templateSegments[i].m_type;
                }
            }
            return null;
        }
    }
}
