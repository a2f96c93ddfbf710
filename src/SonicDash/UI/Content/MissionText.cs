using UnityEngine;
using UnityEngine.UI;
using SonicDash.UI;
using SonicDash.Missions;
using Lorsalio.Localisation;
using SonicDash.Inventory;

namespace SonicDash.UI.Content
{
	/// <summary>
	/// 	Attach to <see cref="UnityEngine.UI.Text"/> object to retrieve the current mission description
	/// 	from the <see cref="Mission"/> manager and set the text.
	/// 	The description is a plain text string, and not a <see cref="HLLocalisedString"/>.
	/// </summary>
	public class MissionText : MonoBehaviour
	{
		/// <summary>
		/// 	The type of mission text object to show.
		/// </summary>
		public enum MissionTextType
		{
			/// <summary>
			/// The type picks which mission field this one object shows.
			/// </summary>
			kPrizeValue,
			kDescription,
			kRingIcon,
			kRedRingIcon,
			kSpriteIcon,
			kXpValue,
			kImage,
			kPrizeLabel,
			kPrizeImage
		}

		/// <summary>
		/// Inspector toggle: setting it true causes a single Setup on the next Update.
		/// </summary>
		[SerializeField]
		private bool m_Refresh = false;

		/// <summary>
		/// When set, the next mission in the chain is shown in place of the current one.
		/// </summary>
		[SerializeField]
		public bool m_NextMission = false;

		[SerializeField]
		MissionTextType m_Type = MissionTextType.kDescription;

		[SerializeField]
		private GameObject m_boxTag;

		[SerializeField]
		private bool m_IsChainA = true;

		public bool ChainA
		{
			get { return m_IsChainA; }
			set
			{
				// Setup runs only on a real change, so setting the same chain again does no work.
				if(m_IsChainA!=value)
				{
					m_IsChainA = value;
					Setup();
				}
			}
		}


		protected virtual void Awake()
		{
		}

		void Start()
		{
		}

		void OnEnable()
		{
			Setup();
		}

		void Update()
		{
			if(m_Refresh)
			{
				Setup();
				m_Refresh = false;
			}
		}

		public void Setup()
		{
			Mission currentMission = MissionManager.Instance.GetCurrentMission(m_IsChainA);
			if(m_NextMission)
			{
				currentMission = MissionManager.Instance.GetNextMission(m_IsChainA);
			}

			// With no mission, the component keeps whatever it showed before.
			if (currentMission != null)
			{
				Reward prizeData = currentMission.GetComponent<Reward>();

				Text text = GetComponent<Text>();
				Image image = GetComponent<Image>();
				HLLocalisedString hllocalisedString = GetComponent<HLLocalisedString>();

				switch (m_Type)
				{
					case MissionTextType.kPrizeValue:
						// Set prize value.
						if (text != null)
						{
							if (prizeData != null)
							{
								text.text = prizeData.RewardInteger.ToString();
							}
							else
							{
								text.text = string.Empty;
							}
						}
						break;

					case MissionTextType.kDescription:
						// Set description.
						if (text != null)
						{
							text.text = currentMission.Description;
						}
						break;

					case MissionTextType.kRingIcon:
						// Set Icon.
						if (prizeData != null && prizeData.RewardType == PrizeManager.Type.Ring)
						{
							// The icon cases only enable or disable the Image; the GameObject
							// stays active.
							SetVisibility(true);
						}
						else
						{
							SetVisibility(false);
						}
						break;

					case MissionTextType.kRedRingIcon:
						// Set Icon.
						if (prizeData != null && prizeData.RewardType == PrizeManager.Type.RedRing)
						{
							SetVisibility(true);
						}
						else
						{
							SetVisibility(false);
						}
						break;

					case MissionTextType.kSpriteIcon:
						// Set Icon.
						if (prizeData != null && prizeData.RewardType == PrizeManager.Type.Sprite)
						{
							SetVisibility(true);
						}
						else
						{
							SetVisibility(false);
						}
						break;

					case MissionTextType.kXpValue:
						// Set Xp Value.
						if (text != null)
						{
							// The XP value is always cleared, whatever the reward.
							text.text = string.Empty;
						}
						break;

					case MissionTextType.kImage:
						// Set the image.
						if (image != null)
						{
							image.overrideSprite = currentMission.Image;
						}
						break;

					case MissionTextType.kPrizeLabel:
						if (prizeData != null && hllocalisedString != null)
						{
							hllocalisedString.StringID = PrizeManager.Instance.ProductIdToPrizeTextIdentifier(prizeData.ProductID);
						}
						break;

					case MissionTextType.kPrizeImage:
						if (prizeData != null && image != null)
						{
							image.overrideSprite = PrizeManager.Instance.ProductIdToPrizeImage(prizeData.ProductID);
						}
						break;
				}
				// The box tag applies to every text type, and shows only when a prize box gives
				// more than one; a single box or any other prize hides it.
				if (m_boxTag != null)
				{
					m_boxTag.SetActive(false);
				}
				if (prizeData != null && PrizeBoxManager.Instance.IsProductPrizeBox(prizeData.ProductID) && m_boxTag != null)
				{
					m_boxTag.SetActive(prizeData.RewardInteger > 1);

					Text __textRef = m_boxTag.GetComponentInChildren<Text>();
					if (__textRef != null)
					{
						__textRef.text = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_PRIZE_MULTIPLIER), prizeData.RewardInteger);
					}
				}
			}

		}

		private void SetVisibility(bool visibility)
		{
			Image image = GetComponent<Image>();
			if (image != null)
			{
				image.enabled = visibility;
			}
		}
	}
}
