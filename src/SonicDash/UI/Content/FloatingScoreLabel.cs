/*
 * Pooled floating label holding score or power-up data for display; the New methods fill it and
 * activate the object, and Deactivate hides it.
 */
using UnityEngine;
using static SonicDash.Gameplay.Scoring;

namespace SonicDash.UI.Content
{
    public class FloatingScoreLabel : MonoBehaviour
    {
		public int Score { get; private set; }
		public string Description { get; private set; }
		public Color Colour { get; private set; }
		public ScoreCriteria Criteria { get; private set; }

        /// <summary>
        /// Score and Criteria keep the values from any earlier score use.
        /// </summary>
        public void NewPowerUpLabel(string description, Color colour)
        {
            Description = description;
            Colour = colour;
            gameObject.SetActive(true);
        }

		public void NewScoreLabel(int score, ScoreCriteria criteria, Color colour)
		{
			Score = score;
			Criteria = criteria;
            Colour = colour;
			gameObject.SetActive(true);
		}

		public void UpdateScoreLabel(int extraScore)
		{
			// Adds to the running total; for example, 100 followed by +50 gives 150.
			Score += extraScore;
		}

        public void Deactivate()
        {
            gameObject.SetActive(false);
        }
    }
}
