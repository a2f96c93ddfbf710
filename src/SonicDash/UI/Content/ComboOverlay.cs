/*
 * Combo HUD overlay that mirrors the Combo singleton: once Combo exists, its start, increase,
 * level-increase and end events are routed to handlers here. Start shows the combo page. Start and
 * increase both build a "+score" string and a localized description in DoCombo, then push it into
 * the next pooled ComboScoreLabel. End fires its UnityEvent and closes the page. The timer and
 * count properties read straight from Combo, so they return live values rather than stored state.
 */
using System.Collections;
using SonicDash.Gameplay;
using static SonicDash.Gameplay.Scoring;
using UnityEngine.Events;
using UnityEngine;
using Lorsalio.Localisation;

namespace SonicDash.UI.Content
{
    public class ComboOverlay : OverlayPage
    {
        [SerializeField]
        protected UnityEvent m_onComboStart = new UnityEvent();

        [SerializeField]
        protected UnityEvent m_onComboIncrease = new UnityEvent();

        [SerializeField]
        protected UnityEvent m_onComboLevelIncrease = new UnityEvent();

        [SerializeField]
        protected UnityEvent m_onComboEnd = new UnityEvent();

        [SerializeField]
        protected ComboScoreLabel[] m_scoreLabels;
		/// <summary>
		/// Allocated in Awake with one entry per score label.
		/// </summary>
		public int[] m_labelScores;

        /// <summary>
        /// Next pool slot to fill; it wraps to 0 and is not reset when a combo ends, so the
        /// rotation carries over between combos.
        /// </summary>
        int m_scoreLabelIndex = 0;

        [DefaultPropertyValue(99)]
        public int CurrentComboCount
        {
            get
            {
                return Combo.Instance.ComboCount;
            }

            // The setter discards the value; reads always come from Combo.
            set { }
        }

        [DefaultPropertyValue("Score Name")]
        public string ComboScoreDescription { get; set; }

        string m_scoreForLabel;

        [DefaultPropertyValue(0.6f)]
        public float ComboTimer
        {
            get
            {
                return Combo.Instance.ComboTimer; 
            }
            set { }
        }

        [DefaultPropertyValue(1.0f)]
        public float ComboTimerNormalised
        {
            get
            {
                // Fraction of the timer left; for example, 0.3 / 0.6 gives 0.5. This is float
                // division, so a zero maximum gives infinity or NaN rather than an exception.
                return Combo.Instance.ComboTimer / Combo.Instance.MaxComboTimer;
            }
            set { }
        }

        protected override void Awake()
        {
            base.Awake();
            m_labelScores = new int[m_scoreLabels.Length];
            // Handlers attach only after Combo.WaitOnInstance completes, so combo events raised
            // before that are not seen.
            StartCoroutine(RegisterDelegates());
        }

        IEnumerator RegisterDelegates()
        {
            yield return StartCoroutine(Combo.WaitOnInstance());

            Combo.Instance.OnComboStart += ComboStartHandler;
            Combo.Instance.OnComboIncrease += ComboIncreaseHandler;
            Combo.Instance.OnComboLevelIncrease += ComboLevelIncreaseHandler;
            Combo.Instance.OnComboEnd += ComboEndHandler;
        }

        protected virtual void OnDestroy()
        {
            // Unsubscribes through Combo.Instance directly, mirroring the four additions.
            Combo.Instance.OnComboStart -= ComboStartHandler;
            Combo.Instance.OnComboIncrease -= ComboIncreaseHandler;
            Combo.Instance.OnComboLevelIncrease -= ComboLevelIncreaseHandler;
            Combo.Instance.OnComboEnd -= ComboEndHandler;
        }

        void ComboStartHandler(ScoreCriteria critera, int score)
        {
            // ShowPage is called before the start event and the first label.
            OverlaySystem.Instance.ShowPage(OverlayPageIdentifier.combo);
            m_onComboStart.Invoke();

            DoCombo(critera, score);
            ShowLabel();
        }

        void ComboIncreaseHandler(ScoreCriteria critera, int score)
        {
            m_onComboIncrease.Invoke();
            DoCombo(critera, score);
            ShowLabel();
        }

        /// <summary>
        /// The level number is ignored; only the UnityEvent fires.
        /// </summary>
        void ComboLevelIncreaseHandler(int level)
        {
            m_onComboLevelIncrease.Invoke();
        }

        void DoCombo(ScoreCriteria criteria, int score)
        {
            // For example, a score of 250 becomes "+250".
            m_scoreForLabel = "+" + score;
            switch (criteria)
            {

                case ScoreCriteria.EnemiesDestroyed:
                    ComboScoreDescription = HLLanguage.Strings.GetString(LanguageStringIdentifier.HUD_COMBO_ATTACK);
                    break;
                case ScoreCriteria.DashPadHit:
                    ComboScoreDescription = HLLanguage.Strings.GetString(LanguageStringIdentifier.HUD_COMBO_DASHPAD);
                    break;
                case ScoreCriteria.Hoop:
                    ComboScoreDescription = HLLanguage.Strings.GetString(LanguageStringIdentifier.HUD_COMBO_HOOP);
                    break;
                case ScoreCriteria.NearMiss:
                    ComboScoreDescription = HLLanguage.Strings.GetString(LanguageStringIdentifier.HUD_COMBO_DODGE);
                    break;
                case ScoreCriteria.SpringHit:
                    ComboScoreDescription = HLLanguage.Strings.GetString(LanguageStringIdentifier.HUD_COMBO_SPRING);
                    break;
                // Any other criteria falls back to the generic combo string.
                default:
                    ComboScoreDescription = HLLanguage.Strings.GetString(LanguageStringIdentifier.HUD_COMBO);
                    break;
            }
        }

        void ComboEndHandler()
        {
            m_onComboEnd.Invoke();
            Close();
        }

        void ShowLabel()
        {
            // Round-robin over the pool: with 3 labels the slots go 0, 1, 2, 0. A label that is
            // still showing is overwritten and re-activated. An empty pool throws here.
            m_scoreLabels[m_scoreLabelIndex].Score = m_scoreForLabel;
            m_scoreLabels[m_scoreLabelIndex].gameObject.SetActive(true);

            m_scoreLabelIndex++;
            if (m_scoreLabelIndex >= m_scoreLabels.Length)
            {
                m_scoreLabelIndex = 0;
            }
        }
    }
}
