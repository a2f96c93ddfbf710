/*
 * Holds the inspector-set age rules and checks them against the player's stored age and the time
 * it was set. A negative stored age means no age has been entered, and CanChangeAge then returns
 * true. Otherwise a change is allowed only once the cooldown hours have passed since the age was
 * set.
 */
using UnityEngine;
using System;
using Lorsalio;

namespace SonicDash.AgeLimit
{
    public class AgeLimitManager : MonoSingleton<AgeLimitManager>
    {
        [SerializeField]
        private bool m_askForAgeNotDOB = false;
        [SerializeField]
        private int m_ageLimit = 13;
        [SerializeField]
        private int m_cooldownPeriodInHours = 2;

        public bool AskForAgeNotDOB
        {
            get
            {
                return m_askForAgeNotDOB;
            }
            private set { }
        }

        public bool AgeNotSet
        {
            get
            {
                return PlayerState.Instance.PlayersAge < 0;
            }
            private set { }
        }

        public bool CanChangeAge
        {
            get
            {
                if(this.AgeNotSet)
                {
                    return true;
                }

                HLTime.HLDateTime now = HLTime.GetCurrentTime();
                TimeSpan ts = new TimeSpan();
                ts = now.CurrentTime.Subtract(PlayerState.Instance.PlayersAgeDateSet.CurrentTime);

                // With the default cooldown of 2 hours, an age set 90 minutes ago gives 1.5 hours,
                // so the change is refused.
                return ts.TotalHours >= m_cooldownPeriodInHours;
            }
            private set { }
        }

        public bool IsOldEnough
        {
            get
            {
                return PlayerState.Instance.PlayersAge >= m_ageLimit;
            }
            private set { }
        }
    }
}
