/*
 * Exposes the age manager's AskForAgeNotDOB and CanChangeAge flags as component properties, with a
 * fallback value when no manager instance exists. The setters are empty, so any assignment is
 * discarded.
 */
using UnityEngine;

namespace SonicDash.AgeLimit
{
    public class AgeLimitHelper : MonoBehaviour
    {
        //
        //  Public
        //

        public bool AskForAgeNotDOB
        {
            get
            {
                if(MonoSingleton<AgeLimitManager>.Instance != null)
                {
                    return MonoSingleton<AgeLimitManager>.Instance.AskForAgeNotDOB;
                }

                return false;
            }
            set { }
        }

        public bool CanChangeAge
        {
            get
            {
                if(MonoSingleton<AgeLimitManager>.Instance != null)
                {
                    return MonoSingleton<AgeLimitManager>.Instance.CanChangeAge;
                }

                // Without a manager, age changes are permitted.
                return true;
            }
            set { }
        }
    }
}
