/*
 * Lazily created single instance holding the track grid spacing of 1.5, readable only through the
 * static GridSize.
 */
namespace SonicDash.Track
{
    public class TrackSettings
    {
        private static TrackSettings s_instance = null;

        //distance each track is generated away from eachother
        private float m_gridSize = 1.5f;

        public static float GridSize
        {
            get { return Instance.m_gridSize; }
        }

        /// <summary>
        /// Built on first access and reused for every later read.
        /// </summary>
        private static TrackSettings Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new TrackSettings();
                }
                return s_instance;
            }
        }
    }
}
