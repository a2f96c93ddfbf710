/*
 * Holds one preset volume change and runs it on MusicManager, recording itself as the last preset
 * applied.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using SonicDash;

using SonicDash.UI;

namespace SonicDash.Audio
{
    public class MusicVolumeController : MonoBehaviour
    {
        [SerializeField]
        private float targetVolume;

        [SerializeField]
        private float fadeTime;

        [SerializeField]
        private float changeDuration;

        [SerializeField]
        private float fadeTimeAfterDuration;

        /// <summary>
        /// GlobalSettings replays this preset instantly whenever it reapplies the music volume.
        /// </summary>
        public static MusicVolumeController LastActivatedMusicVolumeController = null;

        public void ChangeVolumeOfMusic()
        {
            LastActivatedMusicVolumeController = this;

            MusicManager.Instance.StartCoroutine(MusicManager.Instance.ChangeVolumeOfCurrentMusic(targetVolume, fadeTime, changeDuration, fadeTimeAfterDuration));
        }

        /// <summary>
        /// Returns the coroutine without starting it; the caller runs it, and with zero fade it
        /// sets the volume at once.
        /// </summary>
        public IEnumerator ChangeVolumeOfMusicInstantly()
        {
            LastActivatedMusicVolumeController = this;

            return MusicManager.Instance.ChangeVolumeOfCurrentMusic(targetVolume, 0f, 0f, 0f);
        }
    }
}
