/*
 * Plays one-shot clips on pooled AudioSources. PlayClip spawns a source from the "AudioSource"
 * pool, plays the clip for the given AudioType at the SFX volume and tracks it, and Update
 * despawns each tracked source once it stops playing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace SonicDash.Audio
{
    public class CommonAudio : MonoSingleton<CommonAudio>
    {
        [SerializeField]
        private AudioClip[] m_audio;
        private nwPrefabPool m_sourcePool;
        private nwPrefabPool.PoolIdentifier m_sourcePoolId;
        private List<AudioSource> m_activeSources;

        public AudioClip GetClip(AudioType audioType)
        {
            // AudioType is a direct index into m_audio, so the array order must follow the enum.
            return m_audio[(int)audioType];
        }
        
        public void PlayClip(AudioType audioType)
        {
            // Only works after Start has fetched the pool and created the list.
            AudioSource aSource = m_sourcePool.Spawn(m_sourcePoolId).GetComponent<AudioSource>();
            m_activeSources.Add(aSource);
            aSource.clip = GetClip(audioType);
            aSource.volume = GlobalSettings.Instance.SfxVolume;
            aSource.Play();
        }

        protected void Start()
        {
            m_sourcePool = GetComponent<nwPrefabPool>();
            m_sourcePoolId = m_sourcePool.GetPool("AudioSource");
            m_activeSources = new List<AudioSource>(10);
        }

        protected void Update()
        {
            // Iterates backwards so RemoveAt leaves the entries still to visit in place.
            for (int index = m_activeSources.Count - 1; index >= 0; index--)
            {
                AudioSource activeSource = m_activeSources[index];

                if (!activeSource.isPlaying)
                {
                    m_activeSources.RemoveAt(index);
                    m_sourcePool.Despawn(activeSource.gameObject);
                }
            }
        }

        public enum AudioType
        {
            ButtonPositive,
            ButtonNegative
        }
    }
}
