/*
 * Gives parameterless entry points, one each for menu, zone and junction music, that pass this
 * component's serialized target volume and fade times to MusicManager.Instance. MusicManager sets
 * Instance in its Start, so these must not be called before then.
 */
using UnityEngine;

using SonicDash;

using SonicDash.UI;

namespace SonicDash.Audio
{
    public class MusicChangeController : MonoBehaviour
    {
        [SerializeField]
        private float targetVolume;

        [SerializeField]
        private float fadeOutTime;

        [SerializeField]
        private float fadeInTime;

        public void TransitionCurrentMusicToMenuMusic()
        {
            MusicManager.Instance.TransitionCurrentMusicToMenuMusic(targetVolume, fadeOutTime, fadeInTime);
        }

        public void TransitionCurrentMusicToZoneMusic()
        {
            MusicManager.Instance.TransitionCurrentMusicToZoneMusic(targetVolume, fadeOutTime, fadeInTime);
        }

        public void TransitionCurrentMusicToJunctionMusic()
        {
            MusicManager.Instance.TransitionCurrentMusicToJunctionMusic(targetVolume, fadeOutTime, fadeInTime);
        }
    }
}
