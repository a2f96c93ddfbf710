/*
 * Runs a tunnel-driven score bonus. Entering a tunnel picks one entry at random from
 * m_possibleCriterias as the next bonus. Leaving the tunnel makes that entry current, together
 * with its multiplier, and starts a countdown of m_duration seconds. GetCurrentMultiplier returns
 * the stored multiplier for the current criterion while the countdown is above zero, and 1
 * otherwise. The enter and exit handlers are reached through HLEventDispatch registrations made in
 * Start.
 */
using Lorsalio.Localisation;
using UnityEngine;

namespace SonicDash.Gameplay
{
	/// <summary>
	/// This can be queried for information about the current score multipliers during the run
	/// </summary>
	public class StageScoreMultiplier : MonoSingleton<StageScoreMultiplier> 
	{
		#region fields for current state
		private Scoring.ScoreCriteria? m_currentScoringBonusCriteria = null;
		private float m_currentScoringBonusMultiplier = 0f;
		private LanguageStringIdentifier m_currentCriteriaStringIdentifier;

		private Scoring.ScoreCriteria? m_nextScoringBonusCriteria = null;
		private float m_nextScoringBonusMultiplier = 0f;
		private LanguageStringIdentifier m_nextCriteriaStringIdentifier;
		/// <summary>
		/// Seconds of bonus remaining. At zero, GetCurrentMultiplier returns 1 for every criterion.
		/// </summary>
		private float m_durationLeft = 0f;
		#endregion

		#region editor data
		/// <summary>
		/// The descriptions, criteria and multipliers are parallel arrays read with one shared
		/// random index, so all three need the same length.
		/// </summary>
		[SerializeField]
		private LanguageStringIdentifier[] m_possibleCriteriasDescriptions;
		[SerializeField]
		private Scoring.ScoreCriteria[] m_possibleCriterias = new Scoring.ScoreCriteria[]
		{
			Scoring.ScoreCriteria.RingsCollected,
			Scoring.ScoreCriteria.EnemiesDestroyed,
			Scoring.ScoreCriteria.DistanceCovered,
			Scoring.ScoreCriteria.Combo
		};
		[SerializeField]
		private float[] m_possibleMultipliers = new float[]
		{
			2,
			2,
			2,
			2
		};
		[SerializeField]
		private float m_duration = 600000f;		// Long time that's less than max float value to avoid overflows
		#endregion

		#region Interface for other scripts to calculate total score
		public float GetCurrentMultiplier (Scoring.ScoreCriteria criteria)
		{
			// A comparison against a null criterion is false, so the result is 1 before the first
			// tunnel exit.
			if(criteria == m_currentScoringBonusCriteria && m_durationLeft >0 )
			{
				return m_currentScoringBonusMultiplier;
			}

			return 1f;
		}
		#endregion
		#region interface for UI to read from
		public Scoring.ScoreCriteria? GetCurrentCriteria
		{
			get { return m_currentScoringBonusCriteria; }
		}
		
		public LanguageStringIdentifier GetCurrentCriteriaStringIdentifier
		{
			get { return m_currentCriteriaStringIdentifier; }
		}
		
		public Scoring.ScoreCriteria? GetNextCriteria
		{
			get { return m_nextScoringBonusCriteria; }
		}
		
		public LanguageStringIdentifier GetNextCriteriaStringIdentifier
		{
			get { return m_nextCriteriaStringIdentifier; }
		}

		public float GetNextMultiplierValue
		{
			get { return m_nextScoringBonusMultiplier; }
		}

		#endregion

		#region MonoBehaviour routines

		void Start () 
		{
			HLEventDispatch.RegisterInterest("EnterTunnel", this);
			HLEventDispatch.RegisterInterest("ExitTunnel", this);
		}

		void Update ()
		{
			// Counts down only while positive and then clamps any overshoot to zero. For example,
			// 0.01 left minus a 0.016 frame ends at 0.
			if(m_durationLeft > 0f) 
			{
				m_durationLeft -= Time.deltaTime;
			}
			if(m_durationLeft < 0f) 
			{
				m_durationLeft = 0f;
			}
		}

		#endregion

		private void SelectNextCriteria()
		{
			// The int overload of Random.Range excludes its upper bound, so every index of the
			// criteria array can be picked and none falls outside it.
			int randomCriteriaIndex = Random.Range(0,m_possibleCriterias.Length);
			m_nextScoringBonusCriteria = m_possibleCriterias[randomCriteriaIndex];
			m_nextScoringBonusMultiplier = m_possibleMultipliers[randomCriteriaIndex];
			m_nextCriteriaStringIdentifier = m_possibleCriteriasDescriptions[randomCriteriaIndex];
		}
		#region Event handler
		private void Event_EnterTunnel()
		{
			SelectNextCriteria();
		}

		/// <summary>
		/// If no tunnel was entered since the last exit, the next criterion is null. The countdown
		/// then restarts, but no criterion gets the bonus.
		/// </summary>
		private void Event_ExitTunnel()
		{
			m_currentScoringBonusCriteria = m_nextScoringBonusCriteria;
			m_currentScoringBonusMultiplier = m_nextScoringBonusMultiplier;
			m_currentCriteriaStringIdentifier = m_nextCriteriaStringIdentifier;
			m_durationLeft = m_duration;
			
			m_nextScoringBonusCriteria = null;
			// The next multiplier is reset to 1 rather than 0, so GetNextMultiplierValue reads 1
			// until the next tunnel entry.
			m_nextScoringBonusMultiplier = 1f;
			
		}
		#endregion

	}
}
