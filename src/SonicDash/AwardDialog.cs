/*
 * Drives the award overlay that reveals prize, level and distance results element by element. Show
 * hides every element and pauses XP through the OnPauseXP event. Callers then turn pieces on with
 * ShowPrizeTitle, SetPrize, SetLevel and SetDistance, and each of these plays the same Awards_anim
 * state on the revealed element's child Animator. Hide resumes XP, and when hiding finishes, the
 * prize box manager's coroutine starts to award the next prize in the box.
 */
using UnityEngine;
using Lorsalio;
using Lorsalio.Localisation;

namespace SonicDash
{
	namespace UI
	{
		public class AwardDialog : OverlayPage
		{
			/// <summary>
			/// Animator state name shared by every revealed display.
			/// </summary>
			private const string anim_state_name = "Awards_anim";
			[SerializeField] private GameObject	m_prizeTitle 		= null;

			[SerializeField] private PropertyReference m_ringCount 	= null;
			[SerializeField] private PropertyReference m_redRingCount = null;
			[SerializeField] private GameObject m_ringDisplay 		= null;
			[SerializeField] private GameObject m_redRingDisplay 	= null;
			[SerializeField] private GameObject m_SpritePackDisplay = null;
            [SerializeField] private GameObject m_vipDisplay = null;
            [SerializeField] private PropertyReference m_vipDescription = null;
			[SerializeField] private GameObject	m_LevelTitle		= null;
			[SerializeField] private PropertyReference m_LevelNumber= null;
			[SerializeField] private GameObject m_LevelDisplay		= null;
			[SerializeField] private PropertyReference m_MultiplierNumber = null;
			[SerializeField] private GameObject m_MultiplierDisplay	= null;
			[SerializeField] private GameObject	m_distanceTitle		= null;	
			[SerializeField] private GameObject m_DistanceDisplay	= null;
			[SerializeField] private PropertyReference m_DistanceFill = null;
			[SerializeField] private PropertyReference m_distanceTarget = null;

			public override void Show()
			{
				base.Show();
				// Runs after base.Show, so each opening starts blank and only the Set calls made
				// afterwards are visible.
				HideAllElements();
				HLEventDispatch.GenerateEvent("OnPauseXP", true);
			}
	
			public override void Hide()
			{
				base.Hide();
				HLEventDispatch.GenerateEvent("OnPauseXP", false);
			}

			private void HideAllElements()
			{
				m_prizeTitle.SetActive(false);
				m_ringDisplay.SetActive(false);
				m_redRingDisplay.SetActive(false);
				m_SpritePackDisplay.SetActive(false);
                m_vipDisplay.SetActive(false);
				m_LevelTitle.SetActive(false);
				m_LevelDisplay.SetActive(false);
				m_MultiplierDisplay.SetActive(false);
				m_distanceTitle.SetActive(false);	
				m_DistanceDisplay.SetActive(false);
			}

			public void ShowPrizeTitle()
			{
				m_prizeTitle.SetActive(true);
			}

			public void SetPrize(SonicDash.Inventory.PrizeManager.Type prizeType, int prizeValue)
			{
				// Stays null for prize types that have no case, so nothing is shown and no
				// animation plays.
				Animator animator = null;
				switch (prizeType)
				{
				case SonicDash.Inventory.PrizeManager.Type.Ring:
					m_ringDisplay.SetActive(true);
					m_ringCount.Set(prizeValue.ToString());
					animator = m_ringDisplay.GetComponentInChildren<Animator>();
					break;
				case SonicDash.Inventory.PrizeManager.Type.RedRing:
					m_redRingDisplay.SetActive(true);
					m_redRingCount.Set(prizeValue.ToString());
					animator = m_redRingDisplay.GetComponentInChildren<Animator>();
					break;
				case SonicDash.Inventory.PrizeManager.Type.Sprite:
					m_SpritePackDisplay.SetActive(true);
					animator = m_SpritePackDisplay.GetComponentInChildren<Animator>();
					break;
                case SonicDash.Inventory.PrizeManager.Type.VipMode:
                    m_vipDisplay.SetActive(true);

                    //Convert the hours to a format the player can understand
                    const float WEEKINHOURS = 168;
                    string vipText = "";
                    // VIP prizes arrive in hours. Below one week (168 hours) the hours label shows
                    // the raw value, e.g. 48. At 168 or more the value is divided as a float, so
                    // 336 shows 2 weeks and 200 shows about 1.19.
                    if (prizeValue < WEEKINHOURS)
                    {
                        vipText = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_VIP_TRIAL_HOURS), prizeValue);
                    }
                    else
                    {
                        vipText = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_VIP_TRIAL_WEEKS), prizeValue / WEEKINHOURS);
                    }

                    m_vipDescription.Set(vipText);
                    
                    animator = m_vipDisplay.GetComponentInChildren<Animator>();
                    break;
				}

				// GetComponentInChildren searches the display and its children; when no Animator
				// is found, the animation is skipped.
				if(animator != null)
				{
					animator.Play(anim_state_name);
				}

			}

			public void SetLevel(int Level, float Multiplier)
			{
				m_LevelTitle.SetActive(true);
				m_LevelDisplay.SetActive(true);
				m_MultiplierDisplay.SetActive(true);

				// Both numbers use default ToString formatting, so a multiplier of 1.5 is shown as
				// written by the current culture.
				m_LevelNumber.Set(Level.ToString());
				m_MultiplierNumber.Set(Multiplier.ToString());

				Animator animator = m_LevelDisplay.GetComponentInChildren<Animator>();
				if(animator != null)
				{
					animator.Play(anim_state_name);
				}

				animator = m_MultiplierDisplay.GetComponentInChildren<Animator>();
				if(animator != null)
				{
					animator.Play(anim_state_name);
				}
			}
			
			public void SetDistance(float targetDistance, float progressDistance)
			{
				m_distanceTitle.SetActive(true);
				m_DistanceDisplay.SetActive(true);
				// The fill value is targetDistance divided by progressDistance; for example, 500
				// and 1000 give 0.5.
				m_DistanceFill.Set(targetDistance/progressDistance);
				m_distanceTarget.Set(targetDistance.ToString());

				Animator animator = m_DistanceDisplay.GetComponentInChildren<Animator>();
				if(animator != null)
				{
					animator.Play(anim_state_name);
				}
			}
			
			protected override void HideComplete()
			{
				base.HideComplete();
				// Running the coroutine here ties the next prize award to the end of this dialog's
				// hide transition, after base.HideComplete.
				StartCoroutine(SonicDash.Inventory.PrizeBoxManager.Instance.AwardNextPrizeInBox());
			}
			
		}
	}
}
