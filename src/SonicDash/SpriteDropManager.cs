/*
 * Manages a timed free sprite reward. The time of the last refresh is stored in PlayerState, and
 * the drop is ready once CurrentRefreshTime seconds have passed, which is a shorter period for VIP
 * players. Update does three things: it creates the first drop when no refresh time is recorded,
 * claims the old inbox entry after a new reward is picked, and posts a new entry once the drop is
 * ready and FTUEManager reports no active FTUE. SetupNewSpriteDrop picks a random sprite and
 * restarts the timer, and restarting the timer also reschedules the local notification. After
 * player state loads, a coroutine waits for SpriteDatabase to load and then picks the reward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lorsalio.Localisation;
using SonicDash;
using SonicDash.FTUE;
using SonicDash.Inventory;
using SonicDash.Sprites;
using SonicDash.UI;
using SonicDash.Vip;
using UnityEngine;

namespace SonicDash
{
    public class SpriteDropManager : MonoSingleton<SpriteDropManager>
    {
        [SerializeField]
        private float m_spriteDropRefreshTimeInSeconds = 420f; //7 minutes default
        [SerializeField]
        private float m_vipSpriteDropRefreshTimeInSeconds = 240f; //4 minutes default
        /// <summary>
        /// GetCurrentPurchaseIndex scans this from the last element to the first and returns the
        /// first index whose threshold the remaining minutes reach.
        /// </summary>
        [SerializeField]
        private int[] m_priceThresholdsInMinutes;

        public SpriteInstance AwardedSprite
        {
            get { return m_awardedSprite; }
        }

        /// <summary>
        /// Stays null until a reward is picked or a tutorial sprite is set up.
        /// </summary>
        private SpriteInstance m_awardedSprite = null;
        /// <summary>
        /// Set once the ready drop has been posted, so Update posts at most once per picked reward.
        /// PickRandomSpriteReward clears it again.
        /// </summary>
        private bool m_sentInboxMessage = false;
        /// <summary>
        /// Set by PickRandomSpriteReward so that the next Update claims the inbox entry left by the
        /// previous drop.
        /// </summary>
        private bool m_shouldRemoveInboxMessage = false;

        // Returns the current refresh time
        public float CurrentRefreshTime
        {
            get
            {
                if (VipManager.Instance != null && VipManager.Instance.IsVip)
                {
                    return m_vipSpriteDropRefreshTimeInSeconds;
                }
                return m_spriteDropRefreshTimeInSeconds;
            }
        }

        public float VipRefreshTime { get { return m_vipSpriteDropRefreshTimeInSeconds; } }

        /// <summary>
        /// With the defaults, 420 s minus 240 s gives a reduction of 3 minutes.
        /// </summary>
        public TimeSpan VipTimeReduction
        {
            get { return TimeSpan.FromSeconds(m_spriteDropRefreshTimeInSeconds) - TimeSpan.FromSeconds(m_vipSpriteDropRefreshTimeInSeconds); }
        }
        
        // This method returns true if either the current time or the
        // last sprite drop refresh time is trusted
        public Boolean IsTimeTrusted()
        {
            return HLTime.GetCurrentTime().IsTrustedTime || PlayerState.Instance.LastSpriteDropRefresh.IsTrustedTime;
        }

        // Hook into game events
        void Start()
        {
            HLEventDispatch.RegisterInterest("PlayerStateCreated", this);
            HLEventDispatch.RegisterInterest("PlayerStateLoadComplete", this);
        }

        public TimeSpan GetTimeUntilNextSpriteDrop()
        {
            // Zero is returned when no refresh time is recorded. The result goes negative once the
            // drop is overdue: a refresh 500 s ago with a 420 s period gives minus 80 s.
            TimeSpan timeDifference = new TimeSpan(0);

            DateTime lastSpriteDropRefreshTime = PlayerState.Instance.LastSpriteDropRefresh.CurrentTime;
            if (lastSpriteDropRefreshTime.CompareTo(DateTime.MinValue) != 0)
            {
                //grab the server time and use that as the authoritative time
                DateTime nextTimestamp = lastSpriteDropRefreshTime.AddSeconds(CurrentRefreshTime);
                HLTime.HLDateTime currentTime = HLTime.GetCurrentTime();

                timeDifference = nextTimestamp.Subtract(currentTime.CurrentTime);
            }

            return timeDifference;
        }

        /// <summary>
        /// Moves the recorded refresh time earlier by decreaseBy, so the drop becomes ready that
        /// much sooner, and writes the new time through a PlayerStateWriter.
        /// </summary>
        public void DecreaseSpriteDropTime(TimeSpan decreaseBy)
        {
            using (PlayerStateWriter writer = new PlayerStateWriter("DecreaseSpriteDropTime"))
            {
                HLTime.HLDateTime lastSpriteDropRefreshTime = PlayerState.Instance.LastSpriteDropRefresh;
                lastSpriteDropRefreshTime.CurrentTime = lastSpriteDropRefreshTime.CurrentTime - decreaseBy;
                writer.PlayerState.SetLastSpriteDropRefresh(lastSpriteDropRefreshTime);
            }
        }

        /// <summary>
        /// Writes through the caller's writer when one is open, and otherwise opens its own. It
        /// then cancels pending drop notifications and, if the player has them enabled, schedules a
        /// new one at DateTime.Now plus the time remaining.
        /// </summary>
        private void RestartSpiteDropTimer(HLTime.HLDateTime lastUpdate, PlayerStateWriter currentWriter)
        {
            if (currentWriter != null)
            {
                currentWriter.PlayerState.SetLastSpriteDropRefresh(lastUpdate);
            }
            else
            {
                using (PlayerStateWriter writer = new PlayerStateWriter("RefreshSpiteDrop"))
                {
                    writer.PlayerState.SetLastSpriteDropRefresh(lastUpdate);
                }
            }

            MonoSingleton<NotificationManager>.Instance.CancelNotifications(NotificationManager.NotificationType.FreeSpriteDrop);
            if (PlayerState.Instance.SpriteNotificationEnabled)
            {
                DateTime notification = DateTime.Now.Add(GetTimeUntilNextSpriteDrop());
                var data = new Dictionary<string, string>() { { "action", "GoToPage" }, { 
                        "pageName", "sprite_drop"
                    }
                };
                MonoSingleton<NotificationManager>.Instance.ScheduleNotification(HLLanguage.Strings.GetString(LanguageStringIdentifier.NOTIFICATION_NEW_SPRITE_AVAILABLE), 
                    notification, NotificationManager.NotificationType.FreeSpriteDrop, string.Empty, data);
            }
        }

        protected void Update()
        {
            // The rest of Update reads PlayerState.Instance, so nothing runs until it exists.
            if (PlayerState.Instance == null)
            {
                return;
            }

            DateTime localTime = PlayerState.Instance.LastSpriteDropRefresh.CurrentTime;
            // DateTime.MinValue marks a refresh time that was never set. A new drop is started
            // under this method's own writer.
            if (localTime.CompareTo(DateTime.MinValue) == 0)
            {
                using (PlayerStateWriter writer = new PlayerStateWriter("SpriteDropManagerUpdate"))
                {
                    SetupNewSpriteDrop(writer);
                }
            }

            // Claims the inbox item linked to the sprite_drop page that was left by the previous
            // drop, once per newly picked reward.
            if (m_shouldRemoveInboxMessage)
            {
                m_shouldRemoveInboxMessage = false;
                if (MonoSingleton<InboxManager>.Instance != null)
                {
                    int inboxIndex = MonoSingleton<InboxManager>.Instance.FindItemLinkedToMenuPage(MenuPageIdentifier.sprite_drop);
                    if (inboxIndex >= 0)
                    {
                        MonoSingleton<InboxManager>.Instance.ClaimPrize(MonoSingleton<InboxManager>.Instance.GetItem(inboxIndex));
                    }
                }
            }

            // The flag is set before the InboxManager check, so a missing manager still counts as
            // sent for this reward. An existing linked entry is not added a second time.
            if (!m_sentInboxMessage && IsSpriteDropReady() && !MonoSingleton<FTUEManager>.Instance.IsFTUEActive())
            {
                m_sentInboxMessage = true;
                
                if (MonoSingleton<InboxManager>.Instance != null)
                {
                    int inboxIndex = MonoSingleton<InboxManager>.Instance.FindItemLinkedToMenuPage(MenuPageIdentifier.sprite_drop);
                    if (inboxIndex < 0)
                    {
                        MonoSingleton<InboxManager>.Instance.AddItem(LanguageStringIdentifier.INBOX_SPRITE_DROP_TITLE, LanguageStringIdentifier.INBOX_SPRITE_DROP_DESC, MenuPageIdentifier.sprite_drop);
                    }
                }
            }
        }

        /// <summary>
        /// True only when strictly more than CurrentRefreshTime seconds separate the recorded
        /// refresh from the current time. It is false when nothing is recorded or when the clock
        /// reads earlier than the refresh.
        /// </summary>
        public bool IsSpriteDropReady()
        {
            HLTime.HLDateTime realTime = HLTime.GetCurrentTime();
            DateTime localTime = PlayerState.Instance.LastSpriteDropRefresh.CurrentTime;

            //check if the timespan has expired
            if (localTime.CompareTo(DateTime.MinValue) != 0)
            {
                TimeSpan timeStatus = realTime.CurrentTime.Subtract(localTime);
                float totalSeconds = (float)timeStatus.TotalSeconds;
                if (totalSeconds > CurrentRefreshTime)
                {
                    return true;
                }
            }
            return false;
        }

        private void PickRandomSpriteReward()
        {
            m_awardedSprite = MonoSingleton<SpriteInventory>.Instance.CreateRandomSpriteInstance();
            m_sentInboxMessage = false;
            m_shouldRemoveInboxMessage = true;
        }

        /// <summary>
        /// Replaces the reward with the database's tutorial sprite of the chosen kind. It does not
        /// touch the timer or the inbox flags.
        /// </summary>
        public void SetupFTUESpriteDrop(bool durable)
        {
            SpriteDefinition spriteDefinition;
            if(durable)
            {
                spriteDefinition = MonoSingleton<SpriteDatabase>.Instance.GetDurableFTUESprite();
            }
            else
            {
                spriteDefinition = MonoSingleton<SpriteDatabase>.Instance.GetCosumeableFTUESprite();
            }

            m_awardedSprite = MonoSingleton<SpriteInventory>.Instance.CreateSpriteInstance(spriteDefinition);
        }

        /// <summary>
        /// A caller that already holds a writer passes it, so the new timer is stored in the same
        /// write.
        /// </summary>
        public void SetupNewSpriteDrop(PlayerStateWriter writer)
        {
            PickRandomSpriteReward();
            RestartSpiteDropTimer(HLTime.GetCurrentTime(), writer);
        }

        // Hook for event when account are created. 
        private void Event_PlayerStateCreated(PlayerStateWriter writer)
        {
            // Starting the timer when the account is created means Update does not find an unset
            // refresh time for this player.
            writer.PlayerState.SetLastSpriteDropRefresh(HLTime.GetCurrentTime());
        }

        // Hook for event when Player State is retrieved from server
        private void Event_PlayerStateLoadComplete(PlayerState state)
        {
            StartCoroutine(PickRandomSpriteRewardCoroutine());
        }

        private IEnumerator PickRandomSpriteRewardCoroutine()
        {
            // Polls once per frame until SpriteDatabase reports that it has loaded.
            while (!MonoSingleton<SpriteDatabase>.Instance.IsLoaded)
            {
                yield return null;
            }
            PickRandomSpriteReward();
        }

        /// <summary>
        /// With thresholds {0, 2, 5} and 3.5 minutes left, index 2 fails because 3.5 &lt; 5, so
        /// index 1 is returned. If no threshold is reached, as with an overdue drop or an empty
        /// array, the result is 0.
        /// </summary>
        public int GetCurrentPurchaseIndex()
        {
            for (int i = m_priceThresholdsInMinutes.Length - 1; i >= 0; --i)
            {
                if (GetTimeUntilNextSpriteDrop().TotalMinutes >= m_priceThresholdsInMinutes[i])
                {
                    return i;
                }
            }
            return 0;
        }
    }
}
