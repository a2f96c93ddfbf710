/*
 * Starts and finishes the MenuBloomTransition singleton's transition on behalf of the GuiPage on
 * this object, and passes m_stopAtWhite through when starting.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


namespace SonicDash.UI
{
	/// <summary>
	/// Asks the Menu Bloom Transition to change to this GUI Page.
	/// </summary>
	[RequireComponent(typeof(GuiPage))]
	public class RequestBloomTransition : MonoBehaviour 
	{
		private GuiPage m_page;

		[SerializeField] float m_transitionTime;
		[SerializeField] bool m_stopAtWhite;
		
		private GuiPage Page
		{
			get
			{
				// The page is looked up on first use and then cached.
				if (m_page == null)
				{
					m_page = GetComponent<GuiPage>();
				}

				return m_page;
			}
		}
		
		public void RequestTransition()
		{
			// Outside play mode, both requests do nothing.
			if(Application.isPlaying)
			{
				// If m_transitionTime <= 0, use Page.PageTransitionDelay
				float time = m_transitionTime > 0 
					? m_transitionTime 
					: Page.PageTransitionDelay;

				MonoSingleton<SonicDash.UI.MenuBloomTransition>.Instance.StartTransition(time, m_stopAtWhite);
			}
		}

		public void FinishTransition()
		{
			if(Application.isPlaying)
			{
				MonoSingleton<SonicDash.UI.MenuBloomTransition>.Instance.FinishTransition();
			}
		}

	}
}
