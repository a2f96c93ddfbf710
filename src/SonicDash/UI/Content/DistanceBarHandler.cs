/*
 * Animates a distance progress bar for the character in one slot, counting up from the profile
 * distance minus the run-distance stat to a target, across distance-prize thresholds. OnEnable
 * sets the start, target and first prize span; StartCounter begins the count, and each Update
 * advances the distance, awards the prize for a reached threshold and moves to the next span, then
 * refreshes the bar and labels. Distances are kept in metres and converted to kilometres for
 * DistancePrizeManager. m_onFinished fires when counting stops.
 */
using UnityEngine;
using UnityEngine.Events;

using Lorsalio.Localisation;

namespace SonicDash.UI.Content
{
    using Inventory;
    using Player;
    using Constants;


    public class DistanceBarHandler : MonoBehaviour
    {
        #region Public members

        /// <summary>
        /// Seconds to cross one full prize span; CalcBarTarget divides the span by it.
        /// </summary>
        [SerializeField]
        private float m_counterDuration = 1f;
        [SerializeField]
        private UnityEvent m_onFinished = new UnityEvent();


        public bool IsCounting
        {
            get { return m_isCounting; }
        }

        public bool PastLastThresold
        {
            // A threshold of 0 stops counting and blanks the labels; it is also 0 before
            // CalcBarTarget first runs, for example for Sonic.
            get { return m_nextDistanceThreshold == 0; }
        }

        /// <summary>
        /// Only sets the flag; Update does the counting, and nothing else here starts it.
        /// </summary>
        public void StartCounter()
        {
            m_isCounting = true;
        }
        #endregion


        #region MonoBehaviour Methods

        protected void OnEnable()
        {
            // Runs on every enable, so showing the panel again recomputes the start, target and
            // span.
            InitBar();
        }

        
        #endregion


        #region Internal Methods

        private void InitBar()
        {
            m_character = CharacterLoader.Instance.GetCharacterToLoad(m_slot);
           
            // Sonic or a missing bar leaves the distances as they were before this call.
            if (CharacterDefines.Type.Sonic != m_character && m_progressBar != null && m_progressBar.isValid)
            {              
                int totalRun = (int)PlayerStats.Instance.GetStatForCharacter(PlayerStats.Stat.DistanceRun_Run, m_character);
                int totalProfile = (int)PlayerStats.Instance.GetStatForCharacter(PlayerStats.Stat.DistanceRun_TotalProfile, m_character);

                // With a profile total of 7500 and a run stat of 2000, counting starts at 5500.
                m_currentDistance = totalProfile - totalRun;

                // Only characters in team slots 0 to 2 count toward the new total; any other
                // character's target equals its start, so counting stops on the first counted
                // frame.
                if (m_character == Team.Instance.GetCharacterType(0) ||
                    m_character == Team.Instance.GetCharacterType(1) ||
                    m_character == Team.Instance.GetCharacterType(2))
                {
                    m_targetDistance = totalProfile;
                }
                else
                {                 
                    m_targetDistance = (int)m_currentDistance;
                }

                CalcBarTarget();            
            }
        }

        private const int m_kToKiometers = 1000;
        private void CalcBarTarget()
        {
            // Metres are truncated to whole kilometres for DistancePrizeManager and its answers
            // scaled back: at 5500 m it is asked about 5, and if it returns 5 and 10 the span is
            // 5000 to 10000 m, so with a 1 s duration the bar gains 5000 m per second.
            m_barStartFrom = DistancePrizeManager.Instance.CalcNextDistancePrizeLevelStart((int)(m_currentDistance / m_kToKiometers)) * m_kToKiometers;
            m_nextDistanceThreshold = DistancePrizeManager.Instance.CalcNextDistancePrizeLevel((int)(m_currentDistance / m_kToKiometers)) * m_kToKiometers;
            
            m_progressIncrement = (m_nextDistanceThreshold - m_barStartFrom) / m_counterDuration;
        }
        
        private void UpdateProgressBar()
        {
            if (m_progressBar != null && m_progressBar.isValid)
            {
                // Fraction of the current span: 7500 m in a 5000 to 10000 span gives 0.5.
                float percAmount = (m_currentDistance - m_barStartFrom) / (m_nextDistanceThreshold - m_barStartFrom);
                m_progressBar.Set(percAmount);
            }
        }

        private void Update()
        {
            if (m_progressBar != null && m_progressBar.isValid)
            {
                if (m_isCounting)
                {                    
                    // The per-frame step is cast to int, dropping fractional metres each frame:
                    // 5000 m/s at 0.016 s adds 80 m.
                    m_currentDistance += (int)(m_progressIncrement * Time.deltaTime);

                    // The clamp to the target happens before the threshold test below, so a target
                    // lying exactly on a threshold still awards that prize in the same frame,
                    // after m_onFinished has been invoked.
                    if (m_currentDistance >= m_targetDistance || PastLastThresold)
                    {                     
                        m_currentDistance = m_targetDistance;
                        m_isCounting = false;
                        m_onFinished.Invoke();
                    }

                    // A crossed threshold is posted to the inbox and awarded, both keyed by the
                    // threshold in kilometres, and then the bar moves to the next span; one
                    // threshold is handled per frame.
                    if (m_currentDistance >= m_nextDistanceThreshold)
                    {
                        Reward rewardProduct = DistancePrizeManager.Instance.GetDistancePrizeForTarget(m_nextDistanceThreshold / m_kToKiometers);
                        if (rewardProduct != null)
                        {
                            InboxManager.Instance.AddItem(LanguageStringIdentifier.INBOX_DEFAULT_TITLE, LanguageStringIdentifier.INBOX_DISTANCE_PRIZE, rewardProduct.ProductID, rewardProduct.RewardInteger);
                            Inventory.PrizeManager.Instance.AwardDistancePrize(rewardProduct.ProductID, rewardProduct.RewardInteger, m_nextDistanceThreshold / m_kToKiometers, m_nextDistanceThreshold / m_kToKiometers, true);
                        }

                        CalcBarTarget();
                    }
                }

                // Labels and bar refresh every frame, whether counting or not.
                if (m_progressValue != null && m_progressValue.isValid)
                {
                    if (PastLastThresold)
                    {
                        m_progressValue.Set(string.Empty);
                    }
                    else
                    {
                        // Kilometres to one decimal: 5500 m shows "5.5".
                        float value = m_currentDistance / m_kToKiometers;
                        m_progressValue.Set(value.ToString("F1"));
                    }
                }

                if (m_progressTarget != null && m_progressTarget.isValid)
                {
                    if (PastLastThresold)
                    {
                        m_progressTarget.Set(string.Empty);
                    }
                    else
                    {
                        // Integer division gives whole kilometres, so 10000 m fills the localised
                        // target text with 10.
                        int value = m_nextDistanceThreshold / m_kToKiometers;

                        string targetStr = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_DISTANCE_TARGET), value);
                        m_progressTarget.Set(targetStr);
                    }
                }

                UpdateProgressBar();
            }
        }
        #endregion


        #region Private serialised members

		/// <summary>
		/// Slot passed to CharacterLoader to pick the character.
		/// </summary>
		[SerializeField] int m_slot = 0;
		
        [SerializeField]
        private PropertyReference m_progressBar = null;

        [SerializeField]
        private PropertyReference m_progressTarget = null;         

        [SerializeField]
        private PropertyReference m_progressValue = null;
        #endregion


        #region Class members
        
        private float m_progressIncrement = 0;
        private float m_currentDistance = 0;
        private int m_targetDistance = 0;
        private int m_barStartFrom = 0;

        private int m_nextDistanceThreshold = 0;
        private bool m_isCounting = false;
        private CharacterDefines.Type m_character;
        #endregion
    }
}
