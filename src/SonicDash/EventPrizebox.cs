/*
 * Fills one prize box in an event's reward track. The event comes from EventInfo, else the last
 * event run, else the last active event. The box hides itself when no event or reward is found.
 * Setup runs on Start, on OnEnable, on SetPrize, and once more on the first Update after each
 * enable. Box indices count back from the end of the reward list, and each box shows lock state,
 * unlock percentage, progress, the top prize's icon and text, and a multiplier tag.
 */
using UnityEngine;
using UnityEngine.UI;
using Lorsalio.Localisation;
using SonicDash.Inventory; 

namespace SonicDash
{
	namespace UI
	{
		namespace Content
		{
			public class EventPrizebox : MonoBehaviour
			{
				/// <summary>
				/// Position counted back from the final progress reward: 0 is the last reward.
				/// </summary>
				[SerializeField] private int m_prizeIdx = 0;
				[SerializeField] private GameObject m_locked = null;
				[SerializeField] private GameObject m_unlocked = null;
				[SerializeField] private PropertyReference m_prizeImage;
				[SerializeField] private PropertyReference m_prizeText;
				[SerializeField] private GameObject m_boxTag = null;
				[SerializeField] private HLLocalisedString m_percentage;
				[SerializeField] private HLLocalisedString m_progress;
				[SerializeField] private Text m_inProgressNumber;
				[SerializeField] private Text m_completedNumber;

				/// <summary>
				/// Cleared on enable and set after the extra Setup in Update, so that Setup runs
				/// once per enable.
				/// </summary>
				private bool m_refreshed = false;

				public int Prize
				{
					get { return m_prizeIdx; }
					private set { m_prizeIdx = value; }
				}

				private void Start()
				{
					Setup ();
				}

				private void OnEnable()
				{
					Setup ();
					m_refreshed = false;
				}

				private void Update()
				{
					if (m_refreshed == false)
					{
						Setup ();
						m_refreshed = true;
					}
				}

				public void SetPrize(int prizeidx)
				{
					m_prizeIdx = prizeidx;
					Setup ();
				}

				private void Setup()
				{
					SonicDash.Events.Event theEvent = null;

					if(EventInfo.Instance != null)
					{
						theEvent = EventInfo.Instance.Event;
					}

					if (theEvent == null)
					{
						theEvent = SonicDash.Events.EventsController.Instance.GetLastEventRun();

						// if it's still null, just go with the ongoing event?
						if (theEvent == null)
						{
							theEvent = SonicDash.Events.EventsController.Instance.LastActiveEvent;
						}
					}

					if (theEvent != null)
					{
						// step one get the prize
						int actualIndex = theEvent.GetNumProgressRewards() - m_prizeIdx - 1;
						// Reversed index: with 5 rewards, box 0 reads reward 4 and box 4 reads
						// reward 0.
						SonicDash.Events.EventReward prize = theEvent.GetProgressReward(actualIndex);
						if (prize != null)
						{
							// check if it's been awarded
							bool awarded = theEvent.IsProgressRewardAwarded(actualIndex);

							// show that we're locked or unlocked
							if (m_locked != null)
							{
								// Locked art stays visible until this reward is awarded; the
								// unlocked art shows the opposite state.
								m_locked.SetActive(awarded == false);
							}
							if (m_unlocked != null)
							{
								m_unlocked.gameObject.SetActive(awarded);
							}

							// percentage (to unlock)
							if(m_percentage != null)
							{
								SonicDash.Events.EventReward endReward = theEvent.GetProgressReward(theEvent.GetNumProgressRewards() - 1);
								// Integer percentage of the final reward's threshold, truncated. A
								// threshold of 250 against a final threshold of 1000 gives 25.
								int percent = prize.Threshold * 100 / endReward.Threshold;
								m_percentage.FormatString(percent);
							}

							// progress
							if(m_progress != null)
							{
								m_progress.FormatString(theEvent.Progress, prize.Threshold);
							}

							// box contents?
							string prizeid = "GoldRing";	// this is a default
							int prizeboxtimes = 0;
							prize.GetTopPrize(out prizeid, out prizeboxtimes);

							// lookup the icon & text for the prize
							if (m_prizeImage != null)
							{
								m_prizeImage.Set(PrizeManager.Instance.ProductIdToPrizeImage(prizeid));
							}
							if (m_prizeText != null)
							{
								m_prizeText.Set(PrizeManager.Instance.ProductIdToPrizeText(prizeid));
							}

							// number of prizeboxes for that
							if(m_boxTag != null)
							{
								// The tag appears only when the top prize is granted more than
								// once; its text is formatted even while it is hidden.
								m_boxTag.SetActive(prizeboxtimes>1);

								Text boxtext = m_boxTag.GetComponentInChildren<Text>();

								if(boxtext != null)
								{
									boxtext.text = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_PRIZE_MULTIPLIER), prizeboxtimes);
								}
							}

							// Reactivates the object in case an earlier Setup hid it.
							this.gameObject.SetActive(true);

							// Shows the one-based box position, so box 0 shows 1.
							int numberNeeded = m_prizeIdx + 1;

							if(m_inProgressNumber != null)
							{
								m_inProgressNumber.text = numberNeeded.ToString();
							}
							if(m_completedNumber != null)
							{
								m_completedNumber.text = numberNeeded.ToString();
							}
						}
						else
						{
							this.gameObject.SetActive(false);
						}
					}
					else
					{
						this.gameObject.SetActive(false);
					}
				}
			}
		}
	}
}	
