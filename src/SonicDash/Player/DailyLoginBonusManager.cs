/*
 * Tracks the daily login bonus: a list of bonuses sorted by Order, the player's last claimed day
 * index and time, and whether today's bonus is already taken. Two inputs must both arrive before
 * the claim state is decided: the player-state load event and the first server-time contact, which
 * WaitOnHLTime polls for. Each input calls UpdateTrustedClaimDay, which keeps the bonus blocked
 * until both are valid. ClaimBonuses sends the current day's rewards to the inbox and advances the
 * day index, wrapping around at the end.
 */
using Lorsalio.Localisation;
using static HLTime;
using SonicDash.FTUE;
using SonicDash.Inventory;
using SonicDash.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SonicDash.Player
{
	public class DailyLoginBonusManager : MonoSingleton<DailyLoginBonusManager>
	{
		public enum ClaimStatus
		{
			claimed,
			unlocked_claim,
			locked_claim
		}

		private HLDateTime m_bootTime;

		private bool m_bootTimeValid;

		private bool m_playerStateValid;

		private List<DailyLoginBonus> m_dailyLoginBonuses;

		/// <summary>
		/// Starts blocked in UpdateTrustedClaimDay and is cleared there only when the boot day
		/// differs from the last claim day.
		/// </summary>
		private bool m_bonusClaimedToday;

		public void ShowDailyLoginBonusScreen()
		{
			if (!m_bonusClaimedToday && !MonoSingleton<FTUEManager>.Instance.IsFTUEActive())
			{
				DialogSystem.Instance.ShowPage(DialogPageIdentifier.daily_login_bonus);
			}
		}

		public void WarnAboutUntrustedTime()
		{
			DialogGeneralInformation.DisplayProperties displayProperties = new DialogGeneralInformation.DisplayProperties();
			displayProperties.m_confirmationCallback = null;
			displayProperties.m_titleID = LanguageStringIdentifier.TRUSTED_TIME_TITLE;
			displayProperties.m_informationLabelID = LanguageStringIdentifier.TRUSTED_TIME_INFO;
			displayProperties.m_confirmationLabelID = LanguageStringIdentifier.None;
			displayProperties.m_negativeButtonLabelID = LanguageStringIdentifier.None;
			displayProperties.m_positiveButtonLabelID = LanguageStringIdentifier.ACTION_OK;
			displayProperties.m_negativeButtonEnabled = false;
			displayProperties.m_closeButtonEnabled = false;
			DialogGeneralInformationHelper.OpenDialogGeneralInformation(displayProperties, enqueue: true);
		}

		public void ClaimBonuses()
		{
			// Grants the rewards at the current LastClaimedDay index; an out-of-range index grants
			// nothing but still advances the day.
			if (PlayerState.Instance.LastClaimedDay >= 0 && PlayerState.Instance.LastClaimedDay < m_dailyLoginBonuses.Count)
			{
				Reward[] rewards = m_dailyLoginBonuses[PlayerState.Instance.LastClaimedDay].Rewards;
				for (int i = 0; i < rewards.Length; i++)
				{
					MonoSingleton<InboxManager>.Instance.AddItem(LanguageStringIdentifier.INBOX_DAILY_PRIZE, LanguageStringIdentifier.INBOX_DAILY_LOGIN, rewards[i].ProductID, rewards[i].RewardInteger);
				}
			}
			m_bonusClaimedToday = true;
			// Wraps to zero after the last bonus; with 7 bonuses, a claim at index 6 stores 0.
			int claimedDay = PlayerState.Instance.LastClaimedDay + 1;
			if (claimedDay >= m_dailyLoginBonuses.Count)
			{
				claimedDay = 0;
			}
			using (PlayerStateWriter playerStateWriter = new PlayerStateWriter("DailyLoginBonusClaimBonus"))
			{
				HLDateTime currentTime = HLTime.GetCurrentTime();
				playerStateWriter.PlayerState.SetLastClaimDetails(claimedDay, currentTime);
			}
		}

		public void Add(DailyLoginBonus dailyLoginBonus)
		{
			m_dailyLoginBonuses.Add(dailyLoginBonus);
			Sort();
		}

		/// <summary>
		/// With LastClaimedDay 2, days 1 and 2 are claimed, day 3 is unlocked and day 4 or later is
		/// locked.
		/// </summary>
		public ClaimStatus GetClaimStatus(GameObject gameObject, int claimDay)
		{
			if (claimDay <= PlayerState.Instance.LastClaimedDay)
			{
				return ClaimStatus.claimed;
			}
			if (claimDay - PlayerState.Instance.LastClaimedDay == 1)
			{
				return ClaimStatus.unlocked_claim;
			}
			return ClaimStatus.locked_claim;
		}

		public string[] GetRewardProductIdsForDay(int claimDay)
		{
			// claimDay counts from 1, so day 1 reads the first sorted bonus; anything outside the
			// list gives null.
			int dayIndex = claimDay - 1;
			if (dayIndex < 0 || dayIndex >= m_dailyLoginBonuses.Count)
			{
				return null;
			}
			int rewardCount = m_dailyLoginBonuses[dayIndex].Rewards.Length;
			string[] productIds = new string[rewardCount];
			for (int i = 0; i < rewardCount; i++)
			{
				productIds[i] = m_dailyLoginBonuses[dayIndex].Rewards[i].ProductID;
			}
			return productIds;
		}

		public int[] GetDailyPrizeTotals()
		{
			int[] totals = new int[m_dailyLoginBonuses.Count];
			for (int i = 0; i < m_dailyLoginBonuses.Count; i++)
			{
				if (m_dailyLoginBonuses[i].Rewards.Length > 0)
				{
					// Only the first reward's amount is reported per day; days without rewards
					// stay 0.
					totals[i] = m_dailyLoginBonuses[i].Rewards[0].RewardInteger;
				}
			}
			return totals;
		}

		public void Debug_FakeLoginYesterday()
		{
			using (PlayerStateWriter playerStateWriter = new PlayerStateWriter("DailyLoginBonusFakeLogin"))
			{
				HLDateTime theTime = m_bootTime;
				TimeSpan span = TimeSpan.FromDays(1.0);
				theTime.CurrentTime = theTime.CurrentTime.Subtract(span);
				// Keeps the day index and only moves the claim time to one day before boot.
				playerStateWriter.PlayerState.SetLastClaimDetails(PlayerState.Instance.LastClaimedDay, theTime);
			}
			m_bonusClaimedToday = false;
		}

		protected virtual void Start()
		{
			// The list is created here, so Add works only after Start has run.
			m_dailyLoginBonuses = new List<DailyLoginBonus>(16);
			HLEventDispatch.RegisterInterest("PlayerStateCreated", this);
			HLEventDispatch.RegisterInterest("PlayerStateLoadComplete", this);
			m_bootTimeValid = false;
			m_playerStateValid = false;
			StartCoroutine(WaitOnHLTime());
		}

		public static IEnumerator WaitOnHLTime()
		{
			while (!HLTime.ServerContacted)
			{
				yield return null;
			}
			MonoSingleton<DailyLoginBonusManager>.Instance.HLTimeInitialised();
		}

		private void Sort()
		{
			m_dailyLoginBonuses.Sort(delegate(DailyLoginBonus bonus1, DailyLoginBonus bonus2)
			{
				return bonus1.Order.CompareTo(bonus2.Order);
			});
		}

		private void Event_PlayerStateCreated(PlayerStateWriter writer)
		{
			m_bootTime = HLTime.GetCurrentTime();
			HLDateTime timeOnBoot = m_bootTime;
			TimeSpan span = TimeSpan.FromDays(1.0);
			timeOnBoot.CurrentTime = timeOnBoot.CurrentTime.Subtract(span);
			// A new player gets a claim at index 0 dated one day before now, so the first launch
			// already counts as a new day.
			writer.PlayerState.SetLastClaimDetails(0, timeOnBoot);
		}

		private void Event_PlayerStateLoadComplete(PlayerState state)
		{
			m_playerStateValid = true;
			UpdateTrustedClaimDay();
		}

		private void HLTimeInitialised()
		{
			m_bootTime = HLTime.GetCurrentTime();
			m_bootTimeValid = true;
			UpdateTrustedClaimDay();
		}

		private void UpdateTrustedClaimDay()
		{
			// Set first, so the bonus stays blocked while either input is missing or the time is
			// untrusted.
			m_bonusClaimedToday = true;
			if (m_bootTimeValid && m_playerStateValid && !(PlayerState.Instance == null))
			{
				PlayerState instance = PlayerState.Instance;
				HLDateTime bootTime = m_bootTime;
				HLDateTime lastClaimDate = instance.LastClaimDate;
				// One trusted side is enough; when neither is trusted, the player is warned and
				// the bonus stays blocked.
				if (bootTime.IsTrustedTime || lastClaimDate.IsTrustedTime)
				{
					// Compares calendar days, not 24-hour spans: a claim at 23:50 and a boot at
					// 00:10 the next day count as different days.
					if (bootTime.CurrentTime.Year != lastClaimDate.CurrentTime.Year || bootTime.CurrentTime.DayOfYear != lastClaimDate.CurrentTime.DayOfYear)
					{
						m_bonusClaimedToday = false;
					}
				}
				else
				{
					WarnAboutUntrustedTime();
				}
			}
		}
	}
}
