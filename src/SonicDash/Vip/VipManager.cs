/*
 * Tracks whether the player is currently VIP and grants VIP time. Status is recomputed from the
 * player state's subscription start and duration in hours, both on profile load and every frame,
 * and the ticket cap increase and free revives read that status. Buying VIP either starts a fresh
 * period now or stacks hours onto an active one, then tops up the player's tickets.
 */
using UnityEngine;
using System;

namespace SonicDash.Vip
{
    public class VipManager : MonoSingleton<VipManager>
    {
        [SerializeField]
        private int m_vipSubscriptionDays = 30;

        [SerializeField]
        private int m_vipTicketCapIncrease = 4;

        [SerializeField]
        private int m_vipFreeRevives = 1;

        public int CurrentVipTicketCapIncrease
        {
            get
            {

                // Zero when not VIP; VipTicketCapIncreaseValue returns the configured amount
                // regardless.
                return IsVip ? m_vipTicketCapIncrease : 0;
            }
        }

        public int VipTicketCapIncreaseValue
        {
            get
            {
                return m_vipTicketCapIncrease;
            }
        }

        public int CurrentVipFreeRevives
        {
            get
            {
                return IsVip ? m_vipFreeRevives : 0;
            }
        }

        private bool m_IsVip;
        public bool IsVip
        {
            get
            {
                return m_IsVip;
            }
            set
            {
                m_IsVip = value;
            }
        }

        public int SubscriptionDays
        {
            get
            {
                return m_vipSubscriptionDays;
            }
        }

        public int GetRemainingVIPTimeInSeconds()
        {
            // Negative once the subscription has ended; fractions of a second are truncated. A
            // start at 10:00 with 2 hours, checked at 11:30, gives 1800.
            DateTime endTime = PlayerState.Instance.VipSubscriptionDate.AddHours( PlayerState.Instance.VipDurationHours );
            TimeSpan timeDiff = endTime - HLTime.GetCurrentTime( ).CurrentTime;
            return (int)timeDiff.TotalSeconds;
        }

        private void Start()
        {
            // Known as soon as the profile loads, before anything caps the tickets by it.
            HLEventDispatch.RegisterInterest("PlayerStateLoadComplete", this);
        }

        private void Event_PlayerStateLoadComplete(PlayerState state)
        {
            // Status is computed as soon as the profile loads, without waiting for the next
            // Update.
            UpdateVipStatus();
        }

        private void Update()
        {
            UpdateVipStatus();
        }

        public void PurchaseVipModeSubscription( PlayerStateWriter writer )
        {
            // Days become hours, so the default of 30 days gives 720.
            PurchaseVipMode( m_vipSubscriptionDays * 24, writer );
        }

        public void PurchaseVipMode( int hours, PlayerStateWriter writer )
        {
            // Refreshed first, so the decision to stack uses the current time rather than the last
            // frame's result.
            UpdateVipStatus();

            //Only set if player isn't vip... otherwise 'stack'
            if( !IsVip ) 
            {
                // Not VIP: a new subscription starts now, with only the new hours.
                writer.PlayerState.SetVipSubscriptionDate( HLTime.GetCurrentTime( ).CurrentTime );
                writer.PlayerState.SetVipDurationHours( 0 );
            }

            // For an active VIP, hours are added to the stored duration counted from the original
            // start: 48 stored plus 720 gives 768.
            int newVipDurationHours = PlayerState.Instance.VipDurationHours + hours;

            writer.PlayerState.SetVipDurationHours( newVipDurationHours );

            // Refreshed before the top-up, so IsVip, and with it CurrentVipTicketCapIncrease,
            // reflects the purchase.
            UpdateVipStatus();

            //Fill player's tickets
            int ticketsToFill = TicketManager.Instance.MaxPlayerTickets - PlayerState.Instance.Tickets;
            // Adds the gap between the maximum and the current count: a maximum of 9 with 3 held
            // adds 6.
            writer.PlayerState.AddTickets( ticketsToFill );
        }

        public void UpdateVipStatus()
        {
            // Without a loaded player state, IsVip keeps its last value.
            if( PlayerState.Instance == null )
            {return;}
            DateTime expiry = PlayerState.Instance.VipSubscriptionDate.AddHours( PlayerState.Instance.VipDurationHours );
            // Both ends are inclusive, and a start date in the future counts as not VIP.
            IsVip = HLTime.GetCurrentTime().CurrentTime >= PlayerState.Instance.VipSubscriptionDate && HLTime.GetCurrentTime().CurrentTime <= expiry;
        }
    }
}
