/*
 * Drives a PropertyReference from FTUE state. It sets the property to m_ActivateDeactivate when
 * the current or starting phase is in m_PhaseActiveOn, or when the Knuckles or replay tutorial
 * flags match. It sets the opposite value when a listed phase ends, or on disable while those
 * tutorials run. Phase changes arrive through HLEventDispatch events registered in Awake, and
 * UpdateActivation re-checks against the manager's current phase on demand.
 */
using UnityEngine;
using SonicDash.UI;

namespace SonicDash.FTUE
{
    public class FTUEUIComponent : MonoBehaviour
    {
        [SerializeField]
        PropertyReference m_PropertyToModify;

        [SerializeField]
        bool m_ActiveOnKnucklesTutorial;

        [SerializeField]
        bool m_ActiveIfReplayingGameplayTutorial;

        /// <summary>
        /// Defaults to one phase. With an empty array phase matching never succeeds, and only the
        /// tutorial flags can set the property.
        /// </summary>
        [SerializeField]
        string[] m_PhaseActiveOn = new string[] { "FTUE_Start" };

        [SerializeField]
        bool m_ActivateDeactivate = true;


        #region MONO_AND_EVENTS
        protected void Awake()
        {
            HLEventDispatch.RegisterInterest("OnPhaseStart", this);
            HLEventDispatch.RegisterInterest("OnPhaseEnd", this);
        }


        public void UpdateActivation()
        {
            if(m_PropertyToModify != null)
            {
                if(IsPartOfPhase(FTUEManager.Instance.GetCurrentPhase()) ||
                   (m_ActiveOnKnucklesTutorial && FTUEManager.Instance.GetKnucklesTutorialActive()) ||
                   (m_ActiveIfReplayingGameplayTutorial && FTUEManager.Instance.GetIsReplayingTutorial()))
                {
                    m_PropertyToModify.Set(m_ActivateDeactivate);
                }
            }
        }

        protected void OnDestroy() {
            HLEventDispatch.UnregisterAllInterests(this);
        }

        private void OnDisable()
        {
            onDisable();
        }

        // Sets state if game is activated between In Game and respawn character screen.
        protected void onDisable()
        {
            // Only the tutorial flags are checked here, not the phase list, so components set
            // purely by phase are left as they are on disable.
            if(m_PropertyToModify != null &&
               ((m_ActiveOnKnucklesTutorial && FTUEManager.Instance.GetKnucklesTutorialActive()) ||
               (m_ActiveIfReplayingGameplayTutorial && FTUEManager.Instance.GetIsReplayingTutorial())))
            {
                // Unity calls OnDisable, which forwards to this lowercase method.
                m_PropertyToModify.Set(!m_ActivateDeactivate);
            }
        }
        #endregion

        /// <summary>
        /// Uses string.Compare, so matching is exact and case-sensitive. A null phase matches only
        /// a null entry.
        /// </summary>
        private bool IsPartOfPhase(string phase)
        {
            for(int i = 0; i < m_PhaseActiveOn.Length; ++i)
            {
                if(string.Compare(m_PhaseActiveOn[i], phase) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        #region FTUEEvents
        void Event_OnPhaseStart(string phase)
        {
            if(m_PropertyToModify != null)
            {
                if((phase != null && IsPartOfPhase(phase)) || 
                   (m_ActiveOnKnucklesTutorial && FTUEManager.Instance.GetKnucklesTutorialActive()) ||
                   (m_ActiveIfReplayingGameplayTutorial && FTUEManager.Instance.GetIsReplayingTutorial()))
                {
                    m_PropertyToModify.Set(m_ActivateDeactivate);
                }
            }
        }

        /// <summary>
        /// Unlike phase start, ending ignores the tutorial flags and resets the property only for
        /// listed phases.
        /// </summary>
        void Event_OnPhaseEnd(string phase)
        {
            if (m_PropertyToModify != null && phase != null && IsPartOfPhase(phase))
            {
                m_PropertyToModify.Set(!m_ActivateDeactivate);
            }
        }

        /// <summary>
        /// Advances only when the current phase is one this component lists. It first fires the
        /// telemetry component on the same object, which opens its own writer because none is
        /// passed.
        /// </summary>
        public void GoToPhase(string phase)
        {
            if (IsPartOfPhase(FTUEManager.Instance.GetCurrentPhase()))
            {
                FTUEActionTelemetryEvent telemetryEvent = gameObject.GetComponent<FTUEActionTelemetryEvent>();
                if (telemetryEvent != null)
                {
                    telemetryEvent.TriggerFTUEActionTelemetryEvent();
                }
                FTUEManager.Instance.GotoPhase(phase);
            }
        }
        #endregion
    }
}
