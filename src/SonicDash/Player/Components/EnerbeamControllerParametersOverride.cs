/*
 * Unity component holding only a serialized EnerbeamControllerParameters value that can be set per
 * object.
 */
using SonicDash.Player.Components;

namespace SonicDash.Player.Components
{
	public class EnerbeamControllerParametersOverride : UnityEngine.MonoBehaviour
	{
	    [UnityEngine.SerializeField]
	    public EnerbeamControllerParameters m_enerbeamParameters;
	}

}
