/*
 * Unity component holding only a serialized MainTrackMovementControllerParameters value that can
 * be set per object.
 */
using UnityEngine;



namespace SonicDash.Player.Components
{
	public class MainTrackMovementControllerParametersOverride : MonoBehaviour
	{
        [SerializeField]
        public MainTrackMovementControllerParameters m_mainTrackMovementParameters;
	}
}
