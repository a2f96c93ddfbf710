using UnityEngine;
using Event = SonicDash.Events.Event;

namespace SonicDash.UI.Content
{
    /// <summary>
    /// One layout of a ranking event leaderboard row: shows the rank, name and score of an entry.
    /// </summary>
    public class RankingEventEntry : MonoBehaviour
    {
        [SerializeField] private PropertyReference m_rank = new PropertyReference();
        [SerializeField] private PropertyReference m_name = new PropertyReference();
        [SerializeField] private PropertyReference m_score = new PropertyReference();

        /// <summary>
        /// A fake rank above 0 is shown in place of the leaderboard position; a negative
        /// leaderboard index has no entry to name or score.
        /// </summary>
        public void RefreshLayout(Event rankingEvent, int leaderboardIndex, int fakeRank)
        {
            m_rank.Set((fakeRank > 0 ? fakeRank : leaderboardIndex + 1).ToString());
            if (leaderboardIndex >= 0)
            {
                m_name.Set(rankingEvent.GetUserName(leaderboardIndex));
                m_score.Set(rankingEvent.GetUserScore(leaderboardIndex).ToString());
            }
        }
    }
}
