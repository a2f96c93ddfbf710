/*
 * Keeps a table of PrizeBox children keyed by product ID and hands out their random contents.
 * AwardPrizeBox either awards every rolled reward at once or, when a popup is wanted, rolls all
 * the boxes into a stack and awards only the top reward. Each later reward is taken by the
 * AwardNextPrizeInBox coroutine, which reuses the popup choice kept in m_showPopup. The name,
 * name-id and sprite lookups fall back to bronze box values for unknown IDs.
 */
using System.Collections;
using System.Collections.Generic;
using Lorsalio;
using Lorsalio.Localisation;
using SonicDash.Analytics;
using SonicDash.UI;
using UnityEngine;

namespace SonicDash.Inventory
{
	/// <summary>
	/// ExecuteInEditMode makes Unity run Start in the editor too, so the box table is built there
	/// as well.
	/// </summary>
	[ExecuteInEditMode]
	public class PrizeBoxManager : MonoSingleton<PrizeBoxManager>
	{
		/// <summary>
		/// Rewards waiting in the popup flow; MakePrizeStack refills it and each
		/// AwardNextPrizeInBox call pops one.
		/// </summary>
		Stack<Reward> m_prizeStack = new Stack<Reward>();
		Dictionary<string, PrizeBox> m_PrizeBoxes = new Dictionary<string, PrizeBox>();
		/// <summary>
		/// Popup choice from the last AwardNextPrizeInBox(writer, showPopup) call, reused by the
		/// coroutine overload.
		/// </summary>
		private bool m_showPopup;

		void Start()
		{
			SetupPrizeBoxes();
		}
		
		public bool IsProductPrizeBox(string productId)
		{
			return m_PrizeBoxes.ContainsKey(productId);
		}
		
		/// <summary>
		/// Dictionary.Add throws when two children share a ProductId, and on a second call because
		/// the keys from the first call remain.
		/// </summary>
		public void SetupPrizeBoxes()
		{
			PrizeBox[] prizeBoxes = GetComponentsInChildren<PrizeBox>();
			for (int i = 0; i < prizeBoxes.Length; i++)
			{
				m_PrizeBoxes.Add(prizeBoxes[i].ProductId, prizeBoxes[i]);
				prizeBoxes[i].SetupBox();
			}
		}

		/// <summary>
		/// Unknown names are ignored. With show_popup set, only the first reward is awarded now and
		/// the rest wait on the stack.
		/// </summary>
		public void AwardPrizeBox(string name, PlayerStateWriter writer, int quantity, bool show_popup)
		{
			if (m_PrizeBoxes.ContainsKey(name))
			{
				PrizeBox box = m_PrizeBoxes[name];
				if (show_popup)
				{
					MakePrizeStack(box, quantity);
					AwardNextPrizeInBox(writer, show_popup);
				}
				else
				{
					// Without a popup, each of the quantity boxes is rolled separately and every
					// reward goes into the caller's writer; a null roll adds nothing.
					for (int i = 0; i < quantity; ++i)
					{
						Reward[] rewards = box.GetRandomPrizeSet();
						if (rewards != null)
						{
							for (int r = 0; r < rewards.Length; r++)
							{
								rewards[r].Award(false, writer);
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Clears leftover rewards first. Because rewards are pushed, the last one rolled is
		/// awarded first: sets [A, B] then [C] come out as C, B, A.
		/// </summary>
		private void MakePrizeStack(PrizeBox box, int prizes)
		{
			if (box != null)
			{
				m_prizeStack.Clear();
				for (int i = 0; i < prizes; i++)
				{
					Reward[] rewards = box.GetRandomPrizeSet();
					if (rewards != null)
					{
						for (int r = 0; r < rewards.Length; r++)
						{
							// Add this to the top of the stack.
							m_prizeStack.Push(rewards[r]);
						}
					}
				}
			}
		}

		public IEnumerator AwardNextPrizeInBox()
		{
            // If the sprite drop dialog is open, waits a single frame and then carries on whether
            // or not the dialog has closed.
            if (DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.sprite_drop_dialog))
            {
                yield return null;
            }

			if (m_prizeStack.Count > 0)
			{
				// Opens its own writer, because a coroutine has no caller's writer to use.
				using (var writer = new PlayerStateWriter("Redeeming next prize in box"))
				{
					AwardNextPrizeInBox(writer, m_showPopup);
				}
			}
		}

		/// <summary>
		/// Does nothing on an empty stack. Otherwise it overwrites m_showPopup, which the coroutine
		/// reads next.
		/// </summary>
		public void AwardNextPrizeInBox(PlayerStateWriter writer, bool showPopup)
		{
			if (m_prizeStack.Count > 0)
			{
				m_showPopup = showPopup;
				Reward rewardToShow = m_prizeStack.Pop();
				rewardToShow.Award(showPopup, writer);
			}
		}
		
		/// <summary>
		/// Unknown product IDs get the bronze prize name.
		/// </summary>
		public string GetPrizeBoxName(string productID)
		{
			if (m_PrizeBoxes.ContainsKey(productID))
			{
				return HLLanguage.Strings.GetString(m_PrizeBoxes[productID].StringID);
			}
			return HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_BRONZE_PRIZE);
		}

		public LanguageStringIdentifier GetPrizeBoxNameIdentifier(string productID)
		{
			if (m_PrizeBoxes.ContainsKey(productID))
			{
				return m_PrizeBoxes[productID].StringID;
			}
			return LanguageStringIdentifier.LABEL_BRONZE_PRIZE;
		}

		public Sprite GetPrizeBoxSprite(string productID)
		{
			if (m_PrizeBoxes.ContainsKey(productID))
			{
				return m_PrizeBoxes[productID].BoxSprite;
			}
			return MonoSingleton<PrizeManager>.Instance.BronzeBoxImage;
		}
	}
}
