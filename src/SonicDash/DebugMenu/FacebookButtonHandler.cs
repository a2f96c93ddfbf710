/*
 * Debug button that logs the social account out when it is logged in, and logs it in otherwise.
 * Two label objects show the matching action. Awake sets the labels from the current login state
 * and registers for the login and logout success events, whose Event_ handlers below flip the
 * labels.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.DebugMenu
{
	[RequireComponent(typeof(Button))]
	public class FacebookButtonHandler : MonoBehaviour
	{
		[SerializeField]
		private GameObject m_logInText;

		[SerializeField]
		private GameObject m_logOutText;

		public void Click()
		{
			if (SLPluginSocial.IsSocialLoggedIn())
			{
				SLPluginSocial.Logout();
			}
			else
			{
				SLPluginSocial.Login();
			}
		}

		protected void Awake()
		{
			GetComponent<Button>().onClick.AddListener(Click);

			HLEventDispatch.RegisterInterest("OnSocialLogoutSuccess", this);
			HLEventDispatch.RegisterInterest("OnSocialLoginSuccess", this);

			// Read once here so the labels are correct before any login or logout event arrives.
			bool loggedIn = SLPluginSocial.IsSocialLoggedIn();

			if (m_logInText != null)
			{
				m_logInText.SetActive(!loggedIn);
			}

			if (m_logOutText != null)
			{
				m_logOutText.SetActive(loggedIn);
			}
		}

		void Event_OnSocialLoginSuccess(SLSocialUser user)
		{
			if (m_logInText != null)
			{
				m_logInText.SetActive(false);
			}

			if (m_logOutText != null)
			{
				m_logOutText.SetActive(true);
			}
		}

		void Event_OnSocialLogoutSuccess(SLSocialUser user)
		{
			if (m_logInText != null)
			{
				m_logInText.SetActive(true);
			}

			if (m_logOutText != null)
			{
				m_logOutText.SetActive(false);
			}
		}
	}
}
