using UnityEngine;
using SonicDash.Player;

namespace SonicDash.Rings
{
    /// <summary>
    /// Scatters the rings a character loses when hit: the burst plays where the character's
    /// skeleton root is, with one particle per ring lost up to the most it shows.
    /// </summary>
    public class RingExplosion : MonoSingleton<RingExplosion>
    {
        [SerializeField]
        private ParticleSystem m_ringParticles;

        [SerializeField]
        private int m_maxRingsShown = 30;

        public void TriggerRingLoss(int ringCount)
        {
            if (m_ringParticles == null || Team.Instance == null || Team.Instance.CurrentCharacter == null)
            {
                return;
            }

            m_ringParticles.transform.position = Team.Instance.CurrentCharacter.GetRingExplosionPosition().position;
            m_ringParticles.Emit(Mathf.Min(ringCount, m_maxRingsShown));
            m_ringParticles.Play();
        }
    }
}
