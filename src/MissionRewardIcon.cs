/*
 * Picks the prize sprite for the current mission of chain A or B, or for the next one if so set,
 * and shows a multiplier tag for prize boxes. Setup runs on enable and again whenever ChainA
 * changes value.
 */
using Lorsalio.Localisation;
using SonicDash.Inventory;
using SonicDash.Missions;
using UnityEngine;
using UnityEngine.UI;

public class MissionRewardIcon : MonoBehaviour
{
	[SerializeField]
	bool m_NextMission = false;

	[SerializeField]
	private UnityEngine.Sprite m_defaultPrizeImage;

	[SerializeField]
	private GameObject m_boxTag;

	private UnityEngine.Sprite m_prizeImage;

	[SerializeField]
	private bool m_IsChainA = true;

	public UnityEngine.Sprite PrizeImage
	{
		get
		{
			
			// Falls back to the default sprite while no reward image has been found; the setter
			// ignores its value.
			if (m_prizeImage != null)
			{
				return m_prizeImage;
			}
			return m_defaultPrizeImage;
		}
		set {}
	}

	public bool ChainA
	{
		get { return m_IsChainA; }
		set
		{
			if (m_IsChainA != value)
			{
				m_IsChainA = value;
				Setup();
			}
		}
	}

	public void OnEnable()
	{
		Setup();
	}

	private void Setup()
	{
		Mission currentMission = MissionManager.Instance.GetCurrentMission(m_IsChainA);
		if (m_NextMission)
		{
			currentMission = MissionManager.Instance.GetNextMission(m_IsChainA);
		}
		if (m_boxTag != null)
		{
			m_boxTag.SetActive(false);
		}
		// The tag is hidden first, and only a prize box with a count above 1 shows it again; a
		// count of 3 shows the multiplier label formatted with 3. Without a mission or a Reward,
		// m_prizeImage keeps its previous value.
		if (currentMission != null)
		{
			Reward prizeData = currentMission.GetComponent<Reward>();
			if (prizeData != null)
			{
				m_prizeImage = PrizeManager.Instance.ProductIdToPrizeImage(prizeData.ProductID);
				if (PrizeBoxManager.Instance.IsProductPrizeBox(prizeData.ProductID) && m_boxTag != null)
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
	}
}
