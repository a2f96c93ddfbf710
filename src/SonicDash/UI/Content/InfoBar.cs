/*
 * Shows a timed information bar when a mission or event completion is announced through the event
 * dispatcher. Showing activates each entry, plays its on animation, sets the text and starts a
 * countdown, and Update plays the off animations when the countdown runs out. ShowAtStartOfRun
 * sets which objects are active for a new run and hides the bar.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics.CodeAnalysis;
using SonicDash.Missions;


namespace SonicDash.UI.Content
{
	public class InfoBar : MonoSingleton<InfoBar>
	{
		[SerializeField] private float m_infoBarDisplayTime = 5.0f;

		[SerializeField] private Text m_missionNameText = null;

		[SerializeField] private TransitionAnimation[] m_animList = null;

		private float m_timer = 0.0f;

		private void Start()
		{
			HLEventDispatch.RegisterInterest("ShowMissionCompleted", this);
			HLEventDispatch.RegisterInterest("ShowEventCompleted", this);
		}

		private void Update()
		{
			//Hide the information bar after X seconds
			if(m_timer > 0.0f)
			{
				m_timer = m_timer - Time.deltaTime;
				if(m_timer <= 0.0f)
				{
					HideMissionInfoBar();
				}
			}
		}

		public void ShowAtStartOfRun()
		{
			for(int i = 0; i < m_animList.Length; ++i)
			{
				if(m_animList[i].m_object != null)
				{
					m_animList[i].m_object.SetActive(m_animList[i].m_showAtStartOfRun);
				}
			}
			// Hiding here also clears any countdown left over from a previous run.
			HideMissionInfoBar();
		}

		private void ShowMissionInfoBar(string name)
		{
			m_timer = m_infoBarDisplayTime;

			for(int i = 0; i < m_animList.Length; ++i)
			{
				if(m_animList[i].m_object != null)
				{
					m_animList[i].m_object.SetActive(true);
					Animator anim = m_animList[i].m_object.GetComponent<Animator>();
					if(anim != null && m_animList[i].m_infoBarOnAnim != null)
					{
						anim.Play(m_animList[i].m_infoBarOnAnim.name);
					}
				}
			}

			if(m_missionNameText.text != null)
			{
				m_missionNameText.text = name;
			}
		}

		private void HideMissionInfoBar()
		{
			// Clearing the timer stops Update from hiding the bar a second time. The off
			// animations restart from their first frame, and the objects are left active.
			m_timer = 00.0f;
			for(int i = 0; i < m_animList.Length; ++i)
			{                
                if(m_animList[i].m_object != null)
				{
					Animator anim = m_animList[i].m_object.GetComponent<Animator>();
					if(anim != null && m_animList[i].m_infoBarOffAnim != null)
					{
						anim.Play(m_animList[i].m_infoBarOffAnim.name,-1,0.0f);
					}
				}
			}
		}

                
        [System.Serializable]
        public class TransitionAnimation
        {
            public GameObject m_object                          = null;
            public AnimationClip m_infoBarOnAnim                = null;
            public AnimationClip m_infoBarOffAnim               = null;
            public bool m_showAtStartOfRun                      = false;
        }

		private void Event_ShowMissionCompleted (Mission mission)
		{
			ShowMissionInfoBar(mission.Description);
		}
		
		private void Event_ShowEventCompleted (string displayText)
		{
			ShowMissionInfoBar(displayText);
		}
	}
}
