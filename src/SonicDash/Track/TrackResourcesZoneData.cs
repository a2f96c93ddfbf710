/*
 * Editor-set asset holding one zone's track pieces, obstacles, scenic segments, skybox controller,
 * lighting and two music clips, each exposed through a read-only property.
 */
using UnityEngine;
using SonicDash.Skybox;

namespace SonicDash.Track
{
	public class TrackResourcesZoneData : ScriptableObject
    {
        [SerializeField]
        private TrackPiece[] m_zonePieces;
        
        [SerializeField]
        private TrackObstacle[] m_zoneObstacles;
        
        [SerializeField]
        private ScenicSegment[] m_zoneScenics;
        
        [SerializeField]
        private SkyboxController m_skyboxController;      
    
        [SerializeField]
        private ZoneLighting m_zoneLighting;

		[SerializeField]
		private AudioClip m_normalClip;

		[SerializeField]
		private AudioClip m_slowClip;

        public TrackPiece[]         TrackPieces { get { return m_zonePieces; } }
        
        public TrackObstacle[]      Obstacles { get { return m_zoneObstacles; } }
        
        public ScenicSegment[]      Scenics { get { return m_zoneScenics; } }

        public SkyboxController     SkyBox { get { return m_skyboxController; } }
        
        public ZoneLighting         Lighting { get { return m_zoneLighting; } }

		/// <summary>
		/// The array properties return the serialized arrays themselves, so changing their elements
		/// changes the asset's data.
		/// </summary>
		public AudioClip 			NormalMusic { get { return m_normalClip; } }

		public AudioClip 			SlowMusic { get { return m_slowClip; } }
	}
}
