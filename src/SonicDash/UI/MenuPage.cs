/*
 * A menu page that closes by going back one page in MenuSystem, or closes all menus when there is
 * no page to go back to. It stays non-interactive while any dialog is up.
 */
using UnityEngine;

namespace SonicDash.UI
{
    public class MenuPage : GuiPage
    {
        [Tooltip("Whether this page should trigger a fade-to-white effect on hide")]
        [SerializeField]
        protected bool m_fadeTransition = true;

        public override void Close()
        {
            if (MenuSystem.Instance.CanMoveBack)
            {
                MenuSystem.Instance.MoveToPreviousPage();
            }
            else
            {
                MenuSystem.Instance.CloseAllPages();
            }
        }

        public override void Show()
        {
            base.Show();

            // Pages marked immediately interactable set their interactivity when the show starts;
            // the others wait for ShowComplete.
            if(m_immediatelyInteractable)
            {
                bool interactable = DialogSystem.Instance.Empty;
                SetInteractable( interactable );
            }
        }

        [HideInInspector]
        public override void Hide()
        {
            base.Hide();

            // Removes the dialog listeners added in ShowComplete, so a hidden page no longer
            // reacts to dialogs.
            DialogSystem.Instance.OnSystemOpened -= DialogSystemOpenedHandler;
            DialogSystem.Instance.OnSystemClosed -= DialogSystemClosedHandler;

            if (m_fadeTransition)
            {
                MenuBloomTransition.Instance.StartTransition(m_pageTransitionDelay, false);
            }            
        }

        public virtual bool CanLeavePage()
        {
            // The base page always allows leaving; subclasses can override this to refuse.
            return true;
        }

        [HideInInspector]
        protected override void ShowComplete()
        {
            base.ShowComplete(); 

            if(!m_immediatelyInteractable)
            {
                bool interactable = DialogSystem.Instance.Empty;
                SetInteractable( interactable );
            }
            
	        // Subscribed only once the show completes and removed on Hide, so the page follows
	        // dialogs opening and closing only while it is fully shown.
	        DialogSystem.Instance.OnSystemOpened += DialogSystemOpenedHandler;
            DialogSystem.Instance.OnSystemClosed += DialogSystemClosedHandler;       
        }
        
        protected override string CameraTagForCanvas()
        {
            return "Menu Camera";
        }

        private void DialogSystemOpenedHandler()
        {
            SetInteractable(false);
        }

        private void DialogSystemClosedHandler()
        {
            SetInteractable(true);
        }
    }
}
