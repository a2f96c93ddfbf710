using System;
using System.Collections.Generic;
using UnityEngine;

namespace SonicDash.Missions
{
    /// <summary>
    /// Owns the missions (children of the "MissionManager" object, each registered by its Start)
    /// in two chains, A and B, ordered by m_ID, plus the FTUE missions that come before them.
    /// The player state holds where each chain is: PlayerState.FTUEMission indexes the FTUE
    /// missions (-1 once they are done), ChainAMission/ChainBMission index the chains. The current
    /// missions track a run between StartRunning and EndRunning; the end-of-run screen then calls
    /// ProcessEndRun per column to award a completed mission and move its chain on.
    /// </summary>
    public class MissionManager : MonoSingleton<MissionManager>
    {
        [SerializeField]
        private MissionCriteria[] m_criteria = new MissionCriteria[0];

        private List<Mission> m_ftueMissions = new List<Mission>();
        private List<Mission> m_chainA = new List<Mission>();
        private List<Mission> m_chainB = new List<Mission>();
        private List<Mission> m_runningMissions = new List<Mission>();
        private Mission m_skippedMission;
        private bool m_lastCompleteChainA = true;

        protected override void Awake()
        {
            base.Awake();
            // Low: the missions take their starting values after PlayerStats and Scoring have reset
            // the run's counts.
            HLEventDispatch.RegisterInterest("StartRunning", this, HLEventDispatch.Priority.Low);
            HLEventDispatch.RegisterInterest("EndRunning", this);
        }

        private void OnDestroy()
        {
            HLEventDispatch.UnregisterAllInterests(this);
        }

        /// <summary>
        /// Registers a mission in its chain; it stays inactive until a run starts it.
        /// </summary>
        public void Add(Mission mission)
        {
            List<Mission> list = mission.m_IsFTUEMission ? m_ftueMissions : (mission.m_IsChainA ? m_chainA : m_chainB);
            if (!list.Contains(mission))
            {
                list.Add(mission);
                list.Sort((a, b) => a.m_ID.CompareTo(b.m_ID));
            }
            mission.gameObject.SetActive(false);
        }

        /// <summary>
        /// A mission met its target during the run.
        /// </summary>
        public void Completed(Mission mission)
        {
            m_lastCompleteChainA = mission.m_IsChainA;
            HLEventDispatch.GenerateEvent("ShowMissionCompleted", mission);
        }

        /// <summary>
        /// A mission's skip was bought; the caller completes it next.
        /// </summary>
        public void Skipped(Mission mission)
        {
            m_skippedMission = mission;
            m_lastCompleteChainA = mission.m_IsChainA;
        }

        public bool LastCompleteChainA()
        {
            return m_lastCompleteChainA;
        }

        public bool IsFTUEActive()
        {
            return GetFTUEIndex() >= 0;
        }

        public Mission GetCurrentMission(bool chainA)
        {
            int ftueIndex = GetFTUEIndex();
            if (ftueIndex >= 0)
            {
                Mission ftueMission = m_ftueMissions[ftueIndex];
                return ftueMission.m_IsChainA == chainA ? ftueMission : null;
            }

            return GetChainMission(chainA, 0);
        }

        public Mission GetNextMission(bool chainA)
        {
            int ftueIndex = GetFTUEIndex();
            if (ftueIndex >= 0)
            {
                for (int i = ftueIndex + 1; i < m_ftueMissions.Count; ++i)
                {
                    if (m_ftueMissions[i].m_IsChainA == chainA)
                    {
                        return m_ftueMissions[i];
                    }
                }
                return GetChainMission(chainA, 0);
            }

            return GetChainMission(chainA, 1);
        }

        public MissionCriteria FindMissionCriteriaByType(MissionCriteria.CriteriaType type)
        {
            return Array.Find(m_criteria, c => c.Type == type);
        }

        public MissionCriteria FindMissionCriteria(string key)
        {
            return Array.Find(m_criteria, c => c.Key == key);
        }

        public void SetFTUEMission(int index)
        {
            using (PlayerStateWriter writer = new PlayerStateWriter("Set FTUE mission"))
            {
                SetFTUEMission(index, writer);
            }
        }

        public void SetFTUEMission(int index, PlayerStateWriter writer)
        {
            writer.PlayerState.SetFTUEMission(index);
            for (int i = 0; i < m_ftueMissions.Count; ++i)
            {
                m_ftueMissions[i].Reset();
            }
        }

        /// <summary>
        /// End of run for one column (1 = chain A, 2 = chain B): a completed mission gives its
        /// rewards to the inbox and its chain moves on to the next mission.
        /// </summary>
        public void ProcessEndRun(int idColumn)
        {
            bool chainA = idColumn == 1;
            Mission mission = GetCurrentMission(chainA);
            if (mission == null || !mission.IsComplete())
            {
                return;
            }

            using (PlayerStateWriter writer = new PlayerStateWriter("Mission complete"))
            {
                mission.Award(writer);
                if (mission.m_IsFTUEMission)
                {
                    int next = GetFTUEIndex() + 1;
                    writer.PlayerState.SetFTUEMission(next < m_ftueMissions.Count ? next : -1);
                }
                else if (chainA)
                {
                    writer.PlayerState.SetChainAMission(PlayerState.Instance.ChainAMission + 1);
                }
                else
                {
                    writer.PlayerState.SetChainBMission(PlayerState.Instance.ChainBMission + 1);
                }
            }

            if (m_skippedMission == mission)
            {
                m_skippedMission = null;
            }
            mission.Reset();
        }

        /// <summary>
        /// Saves the completed (or just skipped) current missions as done, so the completion
        /// outlives a quit before the end-of-run screen. A null writer opens its own.
        /// </summary>
        public void StoreCompletedMissionProgress(PlayerStateWriter writer)
        {
            if (writer == null)
            {
                using (PlayerStateWriter ownWriter = new PlayerStateWriter("Store completed mission progress"))
                {
                    StoreCompletedMissionProgress(ownWriter);
                }
                return;
            }

            for (int chain = 0; chain < 2; ++chain)
            {
                Mission mission = GetCurrentMission(chain == 0);
                if (mission != null && (mission.IsComplete() || mission == m_skippedMission))
                {
                    if (mission.m_IsChainA)
                    {
                        writer.PlayerState.SetChainAMissionProgress(mission.m_NumericalTarget);
                    }
                    else
                    {
                        writer.PlayerState.SetChainBMissionProgress(mission.m_NumericalTarget);
                    }
                }
            }
        }

        private void Event_StartRunning()
        {
            m_runningMissions.Clear();
            for (int chain = 0; chain < 2; ++chain)
            {
                Mission mission = GetCurrentMission(chain == 0);
                if (mission != null)
                {
                    mission.StartMission();
                    m_runningMissions.Add(mission);
                }
            }
        }

        /// <summary>
        /// The running missions stop tracking; chain missions save their progress with the run's
        /// writer.
        /// </summary>
        private void Event_EndRunning(PlayerStateWriter writer, string reason)
        {
            for (int i = 0; i < m_runningMissions.Count; ++i)
            {
                m_runningMissions[i].EndRun();
                if (!m_runningMissions[i].m_IsFTUEMission)
                {
                    m_runningMissions[i].StoreProgress(writer);
                }
            }
            m_runningMissions.Clear();
        }

        /// <summary>
        /// Index of the current FTUE mission, or -1 when none is left.
        /// </summary>
        private int GetFTUEIndex()
        {
            if (PlayerState.Instance == null)
            {
                return -1;
            }
            int index = PlayerState.Instance.FTUEMission;
            return (index >= 0 && index < m_ftueMissions.Count) ? index : -1;
        }

        private Mission GetChainMission(bool chainA, int offset)
        {
            List<Mission> chain = chainA ? m_chainA : m_chainB;
            if (PlayerState.Instance == null)
            {
                return null;
            }
            int index = (chainA ? PlayerState.Instance.ChainAMission : PlayerState.Instance.ChainBMission) + offset;
            return (index >= 0 && index < chain.Count) ? chain[index] : null;
        }
    }
}
