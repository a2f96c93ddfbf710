/*
 * Wires the landing menu's three character buttons to set the select mode on the character select
 * page, and toggles an events badge from the events controller's count of new events. The buttons
 * are hooked up once in Awake, while RefreshEventsNotification runs only when something calls it.
 */
using UnityEngine;
using UnityEngine.UI;
using SonicDash.UI;
using SonicDash.UI.Content;
using SonicDash.Events;

/// <summary>
/// 	Handles the input of the Landing Menu before user switches screens to select mode
/// </summary>
public class LandingScreen : MonoBehaviour
{
	[SerializeField]
	private Button m_characterSelectLeft;
	[SerializeField]
	private Button m_characterSelectCentre;
	[SerializeField]
	private Button m_characterSelectRight;

	[SerializeField]
	private PropertyReference m_eventNotification;

	[SerializeField]
	private PropertyReference m_eventCount;

	void Awake()
	{
		// Each button is optional: an unassigned one is skipped, so clicking it does nothing.
		if (m_characterSelectLeft != null)
		{
			m_characterSelectLeft.onClick.AddListener(OnCharacterLeftClicked);
		}
		if (m_characterSelectCentre != null)
		{
			m_characterSelectCentre.onClick.AddListener(OnCharacterCentreClicked);
		}
		if (m_characterSelectRight != null)
		{
			m_characterSelectRight.onClick.AddListener(OnCharacterRightClicked);
		}
	}

	public void RefreshEventsNotification()
	{
		// With no new events only the badge is hidden, and the count text keeps its last value. A
		// count of 3 turns the badge on and sets the text to "3".
		if (MonoSingleton<EventsController>.Instance.GetNewEventCount() > 0)
		{
			if (m_eventNotification != null)
			{
				m_eventNotification.Set(true);
			}

			if (m_eventCount != null)
			{
				m_eventCount.Set(MonoSingleton<EventsController>.Instance.GetNewEventCount().ToString());
			}
		}
		else
		{
			if (m_eventNotification != null)
			{
				m_eventNotification.Set(false);
			}
		}
	}

	public void OnCharacterLeftClicked()
	{
		CharacterSelectPage.Instance.ScreenSelectMode = CharacterSelectPage.SelectMode.CharacterLeft;
	}
	public void OnCharacterCentreClicked()
	{
		CharacterSelectPage.Instance.ScreenSelectMode = CharacterSelectPage.SelectMode.CharacterCentre;
	}
	public void OnCharacterRightClicked()
	{
		CharacterSelectPage.Instance.ScreenSelectMode = CharacterSelectPage.SelectMode.CharacterRight;
	}
}
