/*
 * A scene singleton that holds one instance of each tuning block. The fields are public and
 * serialized, so they are set in the inspector and read directly by other code, with no accessors
 * in between. Each block is built with its own field defaults, so a freshly added component
 * already holds usable values.
 */
using UnityEngine;
using SonicDash.Player.Components;

namespace SonicDash.Player
{
    /// <summary>
    /// The shared tuning blocks that every character's controllers use unless the character carries
    /// its own override component.
    /// </summary>
    public class CharacterDefaultParameters : MonoSingleton<CharacterDefaultParameters>
    {
        [SerializeField] public CharacterParameters m_characterParameters = new CharacterParameters();
        [SerializeField] public MainTrackMovementControllerParameters m_mainTrackMovementControllerParameters = new MainTrackMovementControllerParameters();
        [SerializeField] public AnimationControllerParameters m_animationControllerParameters = new AnimationControllerParameters();
        [SerializeField] public CharacterSwapControllerParameters m_characterSwapControllerParameters = new CharacterSwapControllerParameters();
        [SerializeField] public EnerbeamControllerParameters m_enerbeamControllerParameters = new EnerbeamControllerParameters();
        [SerializeField] public InvincibilityParameters m_invincibilityParameters = new InvincibilityParameters();
        /// <summary>
        /// No initializer, so this stays null until a GameObject is assigned in the inspector.
        /// </summary>
        [SerializeField] public GameObject m_characterCollidables;
    }
}
