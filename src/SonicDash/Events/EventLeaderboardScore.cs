using CTNetTypes;

namespace SonicDash.Events
{
    /// <summary>
    /// One row of an event leaderboard, built from the server's entry.
    /// </summary>
    public class EventLeaderboardScore
    {
        public long PlayerId { get; private set; }
        public string Name { get; private set; }
        public long Score { get; set; }

        public EventLeaderboardScore(EventLeaderboardEntry entry)
        {
            PlayerId = entry.PlayerId;
            Name = entry.Name;
            Score = entry.Score;
        }
    }
}
