/*
 * Unity component holding only a serialized CharacterSwapControllerParameters value that can be
 * set per object.
 */
namespace SonicDash.Player.Components
{
    public class CharacterSwapControllerParametersOverride : UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField]
        public CharacterSwapControllerParameters m_characterSwapParameters;
    }
}
