/*
 * Runs the mission boxes under this object one after another and signals when all are done.
 * ScreenActive collects and resets the boxes and starts waiting. From then on, Update starts the
 * next unstarted box each frame. Once every counted box has finished, it moves to waiting for a
 * button press and fires the show-next-button event once.
 */
using UnityEngine;
using UnityEngine.UI;
using SonicDash.UI;
using SonicDash.UI.Content;
using SonicDash.Inventory;
using SonicDash.Sprites;
using SonicDash.Missions;
using Lorsalio.Localisation;

public class MissionPrize : MonoBehaviour
{
	[SerializeField]
	private UnityEngine.Events.UnityEvent m_onShowNextButton;

	[SerializeField]
	private PropertyReference m_xpTextLevel;

	private MissionBox[] m_missionBoxes;

	private enum State
	{
		Inactive,
		WaitForBoxes,
		WaitForFlip,
		WaitForFlipMidPoint,
		WaitForButtonPress,
		WaitForPrize,
	}
	
	private State m_state = State.Inactive;

	void Update()
	{
		switch(m_state)
		{
			default:
				break;

			case State.WaitForBoxes:
				{
					//find first not started box
					int numFinished = 0;
					int numNotIgnored = 0;
					// Ignored or inactive boxes are not counted. The box that breaks the loop is
					// counted but not finished, so the totals only match when all counted boxes
					// are done. With no counted boxes at all, 0 equals 0 and the button shows at
					// once.
					for(int i=0;i<m_missionBoxes.Length;++i)
					{
						if (m_missionBoxes[i].Ignore || !m_missionBoxes[i].isActiveAndEnabled)
							continue;
						++numNotIgnored;
						if (!m_missionBoxes[i].Started)
						{
							//start
							m_missionBoxes[i].ScreenActive();
							//wait to start finished... next frame...
							break;
						}
						if (!m_missionBoxes[i].Finished)
						{
							//not finished... stop here
							break;
						}
						else
						{
							//count
							numFinished += (m_missionBoxes[i].Finished?1:0);
						}
					}
					//all finished...
					if(numFinished == numNotIgnored)
					{
						//wait for stuff...
						m_state = State.WaitForButtonPress;
						m_onShowNextButton.Invoke();
					}
				}
				break;
		}

		if(m_xpTextLevel!=null)
		{
			int xp = 0;
			m_xpTextLevel.Set(xp.ToString());
		}
	}

	public void ScreenActive()
	{
		m_missionBoxes = GetComponentsInChildren<MissionBox>(true);
		for(int i=0;i<m_missionBoxes.Length;++i)
		{
			m_missionBoxes[i].Started = false;
			m_missionBoxes[i].Finished = false;
			m_missionBoxes[i].Refresh(true);
		}
		m_state = State.WaitForBoxes;
	}
}
