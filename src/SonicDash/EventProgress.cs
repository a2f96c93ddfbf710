/*
 * Renders an event's progress panel: the fill bar, the info label, the percentage or completed
 * state, the icon and target text for the event's classification, and marker arrows at reward
 * thresholds. Refresh runs on every enable and can also be called directly. It reads the event
 * from EventInfo, falls back to the last event run, and does nothing when neither exists. DoArrow
 * looks up each arrow's reward, positions the arrow through anchors in SetArrowPos, and toggles
 * its completed or in-progress fill.
 */
using UnityEngine;
using UnityEngine.UI;
using Lorsalio.Localisation;

namespace SonicDash
{
	namespace UI
	{
		namespace Content
		{
			public class EventProgress : MonoBehaviour
			{
				[SerializeField] private GameObject m_progress = null;
				[SerializeField] private GameObject m_label = null;
				[SerializeField] private GameObject m_percentage = null;
				[SerializeField] private GameObject m_completed = null;
				[SerializeField] private GameObject[] m_arrows = null;
				[SerializeField] private GameObject m_dailyIcon = null;
				[SerializeField] private GameObject m_progressIcon = null;
				[SerializeField] private GameObject m_globalIcon = null;
				[SerializeField] private GameObject m_inProgressCircle = null;
				[SerializeField] private GameObject m_completedCircle = null;
				[SerializeField] private GameObject m_dailyTargetText = null;
				[SerializeField] private GameObject m_progressTargetText = null;
				[SerializeField] private GameObject m_globalTargetText = null;

				private void OnEnable()
				{
					Refresh ();
				}

				public void Refresh()
				{
					// we tried to cache the event we're working off, but it can clear out when not in the menu, so always try getting it from event info first...
					SonicDash.Events.Event theEvent = EventInfo.Instance.Event;
					if (theEvent == null)
					{
						theEvent = SonicDash.Events.EventsController.Instance.GetLastEventRun();
					}

					if (theEvent != null)
					{
						if (m_progress != null)
						{
							Image progress = m_progress.GetComponent<Image>();
							// PercentageComplete is on a 0 to 100 scale, so it is scaled to the 0
							// to 1 Image fill range; 75 becomes 0.75.
							progress.fillAmount = theEvent.PercentageComplete() * 0.01f;
						}

						if (m_label != null)
						{
							SetText(m_label, theEvent.Info);
						}

						float percentComplete = theEvent.PercentageComplete();
						// At 100 or more, the completed label and circle replace the percentage
						// text and the in-progress circle. The two branches set the same four
						// objects to opposite states.
						if (percentComplete >= 100.0f)
						{
							if (m_completed != null)
							{
								m_completed.SetActive(true);
							}
							if (m_percentage != null)
							{
								m_percentage.gameObject.SetActive(false);
							}
							if (m_inProgressCircle != null)
							{
								m_inProgressCircle.SetActive(false);
							}
							if (m_completedCircle != null)
							{
								m_completedCircle.SetActive(true);
							}
						}
						else
						{
							if (m_completed != null)
							{
								m_completed.SetActive(false);
							}
							// percentage label
							if (m_percentage != null)
							{
								string percent = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_PROGRESS_PERCENTAGE);
								// The percentage is truncated before formatting, so 99.9 shows as
								// 99 while the panel still shows in progress.
								SetText(m_percentage, string.Format(percent, (int)percentComplete));
								m_percentage.gameObject.SetActive(true);
							}
							if (m_inProgressCircle != null)
							{
								m_inProgressCircle.SetActive(true);
							}
							if (m_completedCircle != null)
							{
								m_completedCircle.SetActive(false);
							}
						}

						if (m_dailyIcon != null)
						{
							// For Daily, Progress and Global, one icon and one target text match;
							// any other classification hides all six.
							m_dailyIcon.SetActive(theEvent.EventClassification == SonicDash.Events.EventDefinition.Classification.Daily);
						}
						if (m_progressIcon != null)
						{
							m_progressIcon.SetActive(theEvent.EventClassification == SonicDash.Events.EventDefinition.Classification.Progress);
						}
						if (m_globalIcon != null)
						{
							m_globalIcon.SetActive(theEvent.EventClassification == SonicDash.Events.EventDefinition.Classification.Global);
						}

						if (m_dailyTargetText != null)
						{
							m_dailyTargetText.SetActive(theEvent.EventClassification == SonicDash.Events.EventDefinition.Classification.Daily);
						}
						if (m_progressTargetText != null)
						{
							m_progressTargetText.SetActive(theEvent.EventClassification == SonicDash.Events.EventDefinition.Classification.Progress);
						}
						if (m_globalTargetText != null)
						{
							m_globalTargetText.SetActive(theEvent.EventClassification == SonicDash.Events.EventDefinition.Classification.Global);
						}

						for (int i = 0; i < m_arrows.Length; ++i)
						{
							DoArrow(m_arrows[i], theEvent, i);
						}
					}					
				}

				private void DoArrow(GameObject obj, SonicDash.Events.Event theEvent, int index)
				{
					if(obj != null)
					{
						// Counts back from the end and skips the final reward: with 5 rewards,
						// arrow 0 marks reward 3 and arrow 3 marks reward 0.
						int rewardIndex = theEvent.GetNumProgressRewards() - index - 2;

						//check the threshold exists
						SonicDash.Events.EventReward reward = theEvent.GetProgressReward(rewardIndex);

						obj.SetActive (reward != null);

						if(reward != null)
						{
							//position it appropriately
							float threshold = (float)reward.Threshold / theEvent.Target;
							// Threshold as a fraction of the event target; 500 of 1000 gives 0.5,
							// the bar's midpoint.
							SetArrowPos(obj, threshold);

							//see if it is completed or not
							bool complete = theEvent.IsProgressRewardAwarded(rewardIndex);

							//set the arrow appropriately
							Transform fill = obj.transform.FindChild("Complete Fill");

							// Fill children are found by exact name, and a missing child is
							// skipped.
							if(fill != null)
							{
								fill.gameObject.SetActive(complete);
							}

							fill = obj.transform.FindChild("In Progress Fill");

							if(fill != null)
							{
								fill.gameObject.SetActive(!complete);
							}
						}
					}
				}

				private void SetArrowPos(GameObject obj, float threshold)
				{
					RectTransform rect = obj.GetComponent<RectTransform>();

					if(rect != null)
					{
						Rect newRect = rect.rect;

						newRect.Set(0, rect.rect.y, rect.rect.width, rect.rect.height);

						// Setting both x anchors to the same fraction pins the arrow at that point
						// across the parent's width; the y anchors are kept.
						rect.anchorMin = new Vector2(threshold, rect.anchorMin.y);
						rect.anchorMax = new Vector2(threshold, rect.anchorMax.y);
					}
				}

				private void SetText(GameObject obj, string theString)
				{
					// Objects without a Text component are left unchanged.
					Text text = obj.GetComponent<Text>();

					if(text != null)
					{
						text.text = theString;
					}
				}
			}
		}
	}
}
