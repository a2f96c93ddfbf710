/*
 * Fills the debug status bar's text fields. Start writes the fixed version line and the bundle
 * line once and looks up the gameplay HUD. Update then refreshes the server status, the current
 * HUD section, and the rewarded and interstitial ad status logs every frame. Any text field left
 * unassigned is skipped.
 */
using UnityEngine;
using UnityEngine.UI;

using SonicDash;
using SonicDash.Gameplay;
using SonicDash.Events;
using SonicDash.Player;
using SonicDash.UI;
using SonicDash.UI.Content;
using SonicDash.Utils;

public class DebugStatusBar : MonoBehaviour
{
	[SerializeField]
	private Text m_versionText;

	[SerializeField]
	private Text m_bundleText;

	[SerializeField]
	private Text m_serverText;
	
	[SerializeField] 
	private Text m_gameplaySectionText;

	[SerializeField]
	private Text m_adRewardedText;

	[SerializeField]
	private Text m_adInterstitialText;

	private GameplayHud m_gameplayHUD;

	private void Start()
	{
		if (m_versionText != null)
		{
			m_versionText.text = string.Format("Version: {0}", "0.1.2");
		}
		
		if (m_bundleText != null)
		{
			m_bundleText.text =  string.Format("{0} - {1} [{2}]", "com.dorbetor.sonicboomandroid", "1507211645", ServerURLs.MainServer);
		}
		// Looked up only once; if no GameplayHud exists when Start runs, the section line stays
		// unfilled for the life of this component.
		m_gameplayHUD = GameObject.FindObjectOfType<GameplayHud>();
	}
	
	private void Update()
	{			
		if (m_serverText != null && m_serverText.isActiveAndEnabled)
		{
			string status = ServerDispatch.GetDebugStatusString();
			if (m_serverText.text != status)
			{
				m_serverText.text	= status;
			}
		}
		
		// Unlike the server line, the section text is reassigned every frame without comparison,
		// and only while its Text is active.
		if (m_gameplaySectionText != null && m_gameplayHUD != null && m_gameplaySectionText.isActiveAndEnabled)
		{
			m_gameplaySectionText.text = m_gameplayHUD.Section;
		}

		// Ads.
		if (m_adRewardedText != null)
		{
			m_adRewardedText.text = Lorsalio.Ads.RewardedStatus;
		}

		if (m_adInterstitialText != null)
		{
			m_adInterstitialText.text = Lorsalio.Ads.InterstitialStatus;
		}
	}		
}
