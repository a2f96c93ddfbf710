/*
 * Inspector-configured component that sends one FTUE telemetry event for a step. When set to fire
 * once, it also records the step ID in the player state so that later triggers are skipped. The
 * parameterless trigger suits UI event wiring, while the overload lets a caller fold the record
 * into a PlayerStateWriter it already holds.
 */
using UnityEngine;
using SonicDash.Analytics;

namespace SonicDash.FTUE
{
    public class FTUEActionTelemetryEvent : MonoBehaviour
    {
        [SerializeField]
        private string m_StepID = null;

        [SerializeField]
        private string m_StepName = null;

        [SerializeField]
        private int m_EventPriority = 0;

        /// <summary>
        /// When false the step ID is never recorded, so every trigger sends the event again.
        /// </summary>
        [SerializeField]
        private bool m_OnlyTriggerOnce = true;

        [SerializeField]
        private bool m_requiresFTUEToBeActive = true;

        #region GETTERS and SETTERS
        public string StepID
        {
            get { return m_StepID; }
            set { m_StepID = value; }
        }

        public string StepName
        {
            get { return m_StepName; }
            set { m_StepName = value; }
        }

        public int EventPriority
        {
            get { return m_EventPriority; }
            set { m_EventPriority = value; }
        }

        public bool OnlyTriggerOnce
        {
            get { return m_OnlyTriggerOnce; }
            set { m_OnlyTriggerOnce = value; }
        }
        #endregion

        public void TriggerFTUEActionTelemetryEvent()
        {
            TriggerFTUEActionTelemetryEvent(null);
        }

        public void TriggerFTUEActionTelemetryEvent(PlayerStateWriter writer)
        {
            // Does nothing when the object is inactive, the ID or name is unset, or the FTUE is
            // required but not active. With m_requiresFTUEToBeActive false, the FTUE state is not
            // checked at all.
            if (gameObject.activeInHierarchy && m_StepID != null && m_StepName != null && 
                ((m_requiresFTUEToBeActive && FTUEManager.Instance.IsFTUEActive()) || !m_requiresFTUEToBeActive))
            {
                if (!PlayerState.Instance.FTUEActionsTriggered.Contains(m_StepID))
                {
                    Telemetry.A1_LogFTUEEvent(m_StepID, m_StepName, m_EventPriority);

                    if (m_OnlyTriggerOnce)
                    {
                        // A supplied writer lets the caller batch this record into its own save.
                        // Otherwise a short-lived writer is opened and disposed around the single
                        // record.
                        if (writer != null)
                        {
                            writer.PlayerState.LogFTUEActionTriggered(m_StepID);
                        }
                        else
                        {
                            using (PlayerStateWriter saveWriter = new PlayerStateWriter("FTUE Action Logged"))
                            {
                                saveWriter.PlayerState.LogFTUEActionTriggered(m_StepID);
                            }
                        }
                    }
                }
            }
        }
    }
}
