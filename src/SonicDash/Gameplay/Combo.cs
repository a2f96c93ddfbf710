/*
 * Tracks a score combo. Each score event for a criterion flagged in m_isComboCriteria counts as a
 * hit, except Combo itself and only while the FTUE manager allows combos. A hit refills a
 * countdown, awards combo points through Scoring and raises the count. Update runs the countdown
 * only while the component is enabled, and it breaks the combo when the countdown reaches zero.
 * The component starts disabled, enables itself on the first hit and disables itself again in
 * BreakCombo. Every m_numCombosPerLevel hits raise the level, which increases the points for later
 * hits.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

namespace SonicDash.Gameplay {

	public class Combo : MonoSingleton<Combo> {

		#region Events
		/// <summary>
		///  Fires when the combo is started.
		/// </summary>
		public event System.Action<Scoring.ScoreCriteria, int> OnComboStart = delegate{};
		public event System.Action<Scoring.ScoreCriteria, int> OnComboIncrease = delegate{};
		/// <summary>
		/// Raised with the new level each time m_numCombosPerLevel hits have been counted at the
		/// current level.
		/// </summary>
		public event System.Action<int> OnComboLevelIncrease = delegate{};
		public event System.Action OnComboEnd = delegate {};
		#endregion
		
		#region Combo stats
		private int m_totalComboCount = 0;
		private int m_currentLevelComboCount = 0;
		private int m_currentLevel = 0;
		private float m_currentComboTime = 0;
		private float m_maxComboTime = 0;	// Is always equal to effective m_comboLostBaseTime(+ any affects from PU)
		/// <summary>
		/// The highest m_totalComboCount since the last ResetRunning event; BreakCombo does not
		/// clear it.
		/// </summary>
		private int m_maxComboAmountThisRun = 0;
		#endregion

		#region Editor References

		[SerializeField]
		private float m_comboLostBaseTime = 1.0f;
		[SerializeField]
		private int m_baseComboScore = 20;
		[SerializeField]
		private int m_additionalComboScore = 5;
		[SerializeField]
		private int m_numCombosPerLevel = 5;

		[SerializeField]
		private bool[] m_isComboCriteria = new bool[Utils.EnumUtilities.GetCount<Scoring.ScoreCriteria>()];
		#endregion

		#region MonoBehaviour functions
		protected override void Awake() {
			base.Awake();

			// Disabled so that Update does not run the countdown before a combo has started.
			this.enabled = false;
			
			// The subscription waits in a coroutine until the Scoring singleton instance exists.
			StartCoroutine(DoAwake());
			HLEventDispatch.RegisterInterest("ResetRunning", this);
		}
		
		void Update() {	
			// Time counts down only while the component is enabled; ScoreAddedHandler sets the
			// timer back to full on each qualifying hit.
			m_currentComboTime -= Time.deltaTime;
			if (m_currentComboTime <= 0.0f && m_totalComboCount > 0) {
				BreakCombo();
			}
		}

		void OnDestroy() {

			MonoSingleton<Scoring>.Instance.OnScoreAdded -= ScoreAddedHandler;
		}

		IEnumerator DoAwake() {
			yield return StartCoroutine( MonoSingleton<Scoring>.WaitOnInstance() );
			MonoSingleton<Scoring>.Instance.OnScoreAdded += ScoreAddedHandler;
		}

		#endregion
		
		#region Public methods

		public float ComboTimer{
			get{ return m_currentComboTime; }
		}

		public float MaxComboTimer{
			get{ return m_maxComboTime; }
		}

		public int ComboCount{
			get {
				return m_totalComboCount;
			}
		}
		public int ComboLevel{
			get{ return m_currentLevel; }
		}
		public int MaxComboAmountThisRun
		{
			get	{ return m_maxComboAmountThisRun; }
		}
		
		/// <summary>
		/// OnComboEnd is raised before the reset, so its handlers still read the finished combo's
		/// ComboCount and ComboLevel.
		/// </summary>
		public void BreakCombo() {
			OnComboEnd ();

			m_totalComboCount = 0;
			m_currentLevelComboCount = 0;
			m_currentLevel = 0;
			m_currentComboTime = 0;
			m_maxComboTime = 0;

			// Now disable ourselves until we pickup any more combo points
			this.enabled = false;
			
			MonoSingleton<SonicDash.FTUE.FTUEManager>.Instance.StartComboSlowdown();
		}

		public void ScoreAddedHandler(Scoring.ScoreCriteria criteria, float quantity, int scoreDelta)
		{
			// We shouldn't include combo criteria otherwise it will just continue to charge the combo
			if(criteria != Scoring.ScoreCriteria.Combo && m_isComboCriteria[(int)criteria] && MonoSingleton<SonicDash.FTUE.FTUEManager>.Instance.CombosAllowed())
			{
				// Set the new combo time
				float comboPoints = (m_baseComboScore + m_currentLevel * m_additionalComboScore);
				float extraComboDuration=0;

				// Calculate any times based on powerups
				Sprites.SpriteInstance effectSpriteInstance;
				// An equipped sprite that has a ComboWindowBehaviour lengthens the window;
				// effectSpriteInstance is passed back to that behaviour to work out the extra
				// time.
				SonicDash.SpriteBehaviour.ComboWindowBehaviour comboWindowBehavior = MonoSingleton<SonicDash.Inventory.SpriteInventory>.Instance.GetEquippedBehaviour <SonicDash.SpriteBehaviour.ComboWindowBehaviour> (out effectSpriteInstance);
				if (comboWindowBehavior != null)
				{
					extraComboDuration+=comboWindowBehavior.GetExtraDuration(effectSpriteInstance, false);
				}

				// Get the duration
				m_currentComboTime = m_comboLostBaseTime + extraComboDuration;
				// Set the maximum combo time
				m_maxComboTime = m_currentComboTime;
				
				// The value that Scoring returns replaces the raw points, and it is this value,
				// truncated to int, that the events report.
				comboPoints = MonoSingleton<Scoring>.Instance.AddSpecificScoreBeforeMultipliers(Scoring.ScoreCriteria.Combo, 1, comboPoints);
				
				// A count of zero means no combo is running, so this hit starts one and enables
				// the countdown.
				if (m_totalComboCount == 0) {
					// Start of combo 
					this.enabled = true;
					OnComboStart(criteria, (int)comboPoints);
					MonoSingleton<SonicDash.FTUE.FTUEManager>.Instance.StartComboTutorial();
				}
				else {
					// Increase of combo
					OnComboIncrease(criteria, (int)comboPoints);
				}
				
				// The count is raised after the events fire, so OnComboStart and OnComboIncrease
				// handlers see the count from before this hit.
				m_totalComboCount++;
				m_currentLevelComboCount++;

				if( m_totalComboCount > m_maxComboAmountThisRun )
				{
					m_maxComboAmountThisRun = m_totalComboCount;
				}

				// With the default of 5, the 5th, 10th and 15th hits raise the level to 1, 2 and
				// 3. A new level changes the points only from the next hit on.
				if (m_currentLevelComboCount >= m_numCombosPerLevel) {
					m_currentLevel++;
					OnComboLevelIncrease(m_currentLevel);
					m_currentLevelComboCount = 0;
				}
				
			}
			
		}


		#endregion

		/// <summary>
		/// Reached through the ResetRunning registration made in Awake. It clears only the per-run
		/// best and leaves any combo in progress running.
		/// </summary>
		private void Event_ResetRunning()
		{
			m_maxComboAmountThisRun = 0;
		}
	}
}
