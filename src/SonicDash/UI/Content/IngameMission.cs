/*
 * Shows the current mission panels at the start of play: either a single panel, or a left and
 * right pair staggered in random order. Each panel gets its start animation, stays on screen,
 * plays its leave animation and is deactivated. ShowMissions and HideMissions set the shared
 * m_showMissions flag, which the coroutines check to decide whether to show panels and wait.
 */
using System.Collections;
using UnityEngine;

namespace SonicDash.UI.Content
{
    public class IngameMission : MonoBehaviour
    {
        [System.Serializable]
        public class MissionDetails
        {
            [SerializeField]
            public GameObject m_mission;
            [SerializeField]
            public AnimationClip m_startAnim = null;
            [SerializeField]
            public AnimationClip m_leaveAnim = null;
        }

		[SerializeField] public MissionDetails m_singleMission          = null;
		[SerializeField] public MissionDetails m_leftMission            = null;
		[SerializeField] public MissionDetails m_rightMission           = null;
        [SerializeField] private float m_timeBetweenPanels              = 1.0f;
        [SerializeField] private float m_timePanelsOnScreen             = 3.0f;

        private bool m_showMissions                                     = false;

        public void ShowMissions()
        {
            m_showMissions                                              = true;

			MissionDetails activeSingleMission = m_singleMission;
			MissionDetails activeLeftMission = m_leftMission;
			MissionDetails activeRightMission = m_rightMission;

			// GetCurrentMission(true) decides whether the left panel is used and
			// GetCurrentMission(false) the right; a side with no mission loses its panel.
			if(MonoSingleton<Missions.MissionManager>.Instance.GetCurrentMission(true) == null)
			{
				activeLeftMission = null;
			}

			if(MonoSingleton<Missions.MissionManager>.Instance.GetCurrentMission(false)== null)
			{
				activeRightMission = null;
			}

			// When only one side has a mission, the single panel is shown instead of that side's
			// own panel.
			if(activeLeftMission != null && activeRightMission != null)
			{
				activeSingleMission = null;
			}

            if(activeLeftMission!= null || activeRightMission!= null || activeSingleMission != null)
            {
				if(activeSingleMission != null)
                {
					StartCoroutine(ShowMission(activeSingleMission, null));
					StartCoroutine(HideMission(activeSingleMission,null));
                }
                else
                {
                    // If the right side is missing, the left always goes first; when both are
                    // present, each side leads half the time.
                    if(Random.value < 0.5f || activeRightMission == null)
                    {
						// Show and hide start together, and HideMission starts the partner's timer
						// at once. With the defaults, the first panel stays about 3 seconds and
						// the second, appearing after 1 second, about 2 seconds before both leave.
						StartCoroutine(ShowMission(activeLeftMission,activeRightMission));
						StartCoroutine(HideMission(activeLeftMission,activeRightMission)); 
                    }
                    else
                    {
						StartCoroutine(ShowMission(activeRightMission,activeLeftMission));
						StartCoroutine(HideMission(activeRightMission,activeLeftMission)); 
                    }
                }
            }
 		}

        public void HideMissions()
        {
            m_showMissions                                              = false;

			// A ShowMission still waiting to show its second panel checks the cleared flag
			// afterwards and will not show that panel.
			if(m_singleMission != null)
            {
				m_singleMission.m_mission.SetActive(false);
            }

			if(m_leftMission != null)
            {
				m_leftMission.m_mission.SetActive(false);
            }
            
			if(m_rightMission != null)
            {
				m_rightMission.m_mission.SetActive(false);
            }
        }

        public IEnumerator ShowMission(MissionDetails mission,MissionDetails nextMission)
        {
            if(m_showMissions == true)
            {
                if(mission != null)
                {
                    // The panel is activated in any case, but the MissionBox refresh and the
                    // animation happen only when a start clip is set.
                    mission.m_mission.SetActive(true);
                    if(mission.m_startAnim != null)
                    {
                        MissionBox box = mission.m_mission.GetComponent<MissionBox>();
                        if(box != null)
                        {
                            box.Refresh(true);
                        }

                        Animator missionAnimation =  mission.m_mission.GetComponent<Animator>();
                        // Playing on layer 0 from normalized time 0 restarts the start animation
                        // even if the panel was already playing it.
                        missionAnimation.Play(mission.m_startAnim.name,0,0);
                    }
                }

                if(nextMission!=null)
                {
                    yield return new WaitForSeconds(m_timeBetweenPanels);
                    StartCoroutine(ShowMission(nextMission,null));
                }
            }
        }

        public IEnumerator HideMission(MissionDetails mission,MissionDetails nextMission)
        {
            if(nextMission != null)
            {
                StartCoroutine(HideMission(nextMission,null));
            }

            if(mission != null)
            {
                if(m_showMissions == true)
                {
                    // When missions are already hidden, both the on-screen wait and the leave clip
                    // are skipped, so the panel is deactivated at once.
                    yield return new WaitForSeconds(m_timePanelsOnScreen);
                    if(mission.m_leaveAnim != null)
                    {
                        Animator missionAnimator =  mission.m_mission.GetComponent<Animator>();
                        missionAnimator.Play(mission.m_leaveAnim.name,0,0);
                        var length = mission.m_leaveAnim.length;
                        yield return new WaitForSeconds(length);
                    }
                }
                mission.m_mission.SetActive(false);
            }
        }
    }
}
