using System.Collections;
using SonicDash.Player;
using UnityEngine;
using System.Collections.Generic;

namespace SonicDash.UI.Content
{
	public class TeamXpPage : MenuPage
    {
        [SerializeField] float m_closePageDelay = 1.0f;
        /// <summary>
        /// Bit n is set when slot n reaches a level; 0x8000 marks that the close has already been
        /// started.
        /// </summary>
        int m_iReadyToClose;
        
        //--------------------------------------------------------------------
        /// <summary>
        /// User has requested skip of the delay before closing the page
        /// </summary>
        public void SkipDelay()
		{
			// Stops the pending delayed close so the page is not moved to twice.
			StopAllCoroutines();
		    MenuSystem.Instance.MoveToPage(MenuPageIdentifier.mission_prize, true);
		}
        
        /// <summary>
        /// Called when the "Team Experience" page is opened. Resets to not Ready-to-close state
        /// </summary>
        public override void Show()
        {
            base.Show();
            // Cleared on every Show so progress from a previous visit does not count.
            m_iReadyToClose = 0;        
        }

		//--------------------------------------------------------------------
		/// <summary>
		/// One of the characters reached a new Experience Level. Update/Close the bit-field used to track this state
		/// </summary>
		public void ExperienceLevelReached(int iSlot)
		{
		    // Repeated reports for the same slot are harmless because OR sets the same bit.
		    m_iReadyToClose |= (1 << iSlot);

			// Once 0x8000 is set the value is never 7 again, so the close coroutine starts only
			// once per Show even if more level-ups arrive.
			if( m_iReadyToClose == 7 ) // all three slot bits set
			{
                m_iReadyToClose |= 0x8000;
				StartCoroutine(DelayThenClose());
			}
		}

        //--------------------------------------------------------------------
        // PROTECTED
        //--------------------------------------------------------------------        
		protected override void Awake()
		{
			base.Awake();
            m_iReadyToClose = 0;        
		}
        
        //--------------------------------------------------------------------------------
        // Timer to Ensure the experience page waits a bit between scenes (easier to parse visuals)
        IEnumerator DelayThenClose()
        {
            yield return new WaitForSeconds(m_closePageDelay);
            MenuSystem.Instance.MoveToPage(MenuPageIdentifier.mission_prize, true);
        }

	} // class
}
