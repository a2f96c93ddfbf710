using UnityEngine;
using UnityEngine.Events;

namespace SonicDash.UI.Content
{
    /// <summary>
    /// A character's button in the select page carousel; tells its content when the character
    /// joins or leaves the team.
    /// </summary>
    public class CharacterSelectionButton : CharacterSpecificContent
    {
        [SerializeField]
        private UnityEvent m_onTeamAdded = new UnityEvent();

        [SerializeField]
        private UnityEvent m_onTeamRemoved = new UnityEvent();

        public void OnTeamAdded()
        {
            m_onTeamAdded.Invoke();
        }

        public void OnTeamRemoved()
        {
            m_onTeamRemoved.Invoke();
        }
    }
}
