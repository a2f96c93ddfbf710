/*
 * Unity component holding only a serialized AnimationControllerParameters value that can be set
 * per object.
 */
using UnityEngine;



namespace SonicDash.Player.Components
{
	public class AnimationControllerParametersOverride : MonoBehaviour
	{
            [SerializeField]
            public AnimationControllerParameters m_animationParameters;
	}
}
