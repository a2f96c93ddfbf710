/*
 * On Awake, removes a particle effect when the configured feature is not supported, destroying
 * both this component and the required sibling ParticleSystem.
 */
using SonicDash.Particles;
using UnityEngine;

namespace SonicDash.Particles
{
	[RequireComponent(typeof(ParticleSystem))]
	public class ParticleInhibitor : MonoBehaviour
	{
		[SerializeField]
		private SupportedFeatures.FeatureType m_feature = SupportedFeatures.FeatureType.HighEndParticles;

		private void Awake()
		{
			if (!SupportedFeatures.IsFeatureSupported(m_feature))
			{
				ParticleSystem component = base.gameObject.GetComponent<ParticleSystem>();
				Object.Destroy(this);
				Object.Destroy(component);
			}
		}
	}
}
