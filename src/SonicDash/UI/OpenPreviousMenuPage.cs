/*
 * Handles a back action for the menu. It returns to the previous page when MenuSystem allows
 * moving back and leaving the current page. Otherwise it opens m_defaultPage, or the settings page
 * when no default is set.
 */
using UnityEngine;
using SonicDash.Player;

namespace SonicDash.UI 
{
    public class OpenPreviousMenuPage : MonoBehaviour
    {
        [SerializeField]
        protected MenuPageIdentifier m_defaultPage;

        MenuPageIdentifier m_prevDefaultPage;

        public void OpenPage () 
        {
            if(MenuSystem.Instance.CanMoveBack)
            {
                if(MenuSystem.Instance.CanLeaveCurrentPage())
                {
                    MenuSystem.Instance.MoveToPreviousPage();
                }
            }
            else if(m_defaultPage != MenuPageIdentifier.None)
            {
                MenuSystem.Instance.MoveToPage(m_defaultPage, true);
            }
            else
            {
                MenuSystem.Instance.MoveToPage(MenuPageIdentifier.settings, false);
            }
        }

        /// <summary>
        /// Saves only one previous default. Two pushes lose the first value, and PopDefaultPage
        /// then leaves None as the saved value.
        /// </summary>
        public void PushDefaultPage(MenuPageIdentifier defaultPage)
        {
            m_prevDefaultPage = m_defaultPage;

            m_defaultPage = defaultPage;
        }

        public void PopDefaultPage()
        {
            m_defaultPage = m_prevDefaultPage;
            
            m_prevDefaultPage = MenuPageIdentifier.None;
        }

        public MenuPageIdentifier GetDefaultPage()
        {
            return m_defaultPage;
        }
	}
}
