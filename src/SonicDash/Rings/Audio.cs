/*
 * Plays ring and orb pickup sounds on AudioSources taken from a prefab pool. The static methods
 * work through the instance stored in Start, so they need that Start to have run. Each call spawns
 * a source, sets its clip and the current SFX volume, plays it, and records it. Update then
 * returns every source that has stopped playing to the pool.
 */
using UnityEngine;
using System.Collections.Generic;



namespace SonicDash.Rings
{
    public class Audio: MonoBehaviour
    {
        //==============================================================
        // Private Members

        nwPrefabPool m_sourcePool;
        /// <summary>
        /// Handle for the pool named "AudioSource" on this object's nwPrefabPool.
        /// </summary>
        nwPrefabPool.PoolIdentifier m_sourcePoolId;
        /// <summary>
        /// Sources spawned and not yet despawned.
        /// </summary>
        List<AudioSource> m_activeSources;

        [SerializeField]
        AudioClip m_ringClip;
        [SerializeField]
        AudioClip m_orbClip;

        //==============================================================
        // Implementation


        static Audio s_audio = null;

        /// <summary>
        /// Volume is read from GlobalSettings on every call, so a changed SFX volume applies to the
        /// next sound.
        /// </summary>
        public static void RingCollected()
        {
            AudioSource source = s_audio.m_sourcePool.Spawn(s_audio.m_sourcePoolId).GetComponent<AudioSource>();
            {
                s_audio.m_activeSources.Add(source);

                source.clip = s_audio.m_ringClip;
                source.volume = GlobalSettings.Instance.SfxVolume;
                source.Play();
                
            }

        }

        /// <summary>
        /// Same path as RingCollected, but with the orb clip.
        /// </summary>
        public static void OrbCollected()
        {
            AudioSource source = s_audio.m_sourcePool.Spawn(s_audio.m_sourcePoolId).GetComponent<AudioSource>();
            {
                s_audio.m_activeSources.Add(source);

                source.clip = s_audio.m_orbClip;
                source.volume = GlobalSettings.Instance.SfxVolume;
                source.Play();
                
            }

        }

        void Start()
        {
            s_audio = this;
            m_sourcePool = GetComponent<nwPrefabPool>();
            m_sourcePoolId = m_sourcePool.GetPool("AudioSource");

            // An initial capacity of 10 avoids early reallocations. The list still grows beyond
            // it.
            m_activeSources = new List<AudioSource>(10);
        }


        void Update()
        {

            // Iterating backwards keeps the remaining indices valid after RemoveAt.
            for (int i = m_activeSources.Count - 1; i >= 0; --i)
            {
                AudioSource source = m_activeSources[i];
                // A source stops playing when its clip ends and is then handed back to the pool.
                if (!source.isPlaying)
                {
                    m_activeSources.RemoveAt(i);
                    m_sourcePool.Despawn(source.gameObject);
                }
            }

        }
        

    }

}
