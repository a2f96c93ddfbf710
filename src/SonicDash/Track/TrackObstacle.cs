using UnityEngine;
using SonicDash.Gameplay;

namespace SonicDash.Track
{
    /// <summary>
    /// Obstacle placed on a segment, pooled in the track pools; its placement says which lanes it
    /// covers.
    /// </summary>
    public class TrackObstacle : TrackPlaceable
    {
        /// <summary>
        /// Values index BitFlags32 type masks: 2 and 3 are the gap blockers that can be rolled
        /// under.
        /// </summary>
        public enum Type
        {
            Low,
            Trap,
            HalfHeightGapBlocker,
            HeightGapBlocker,
            Mine,
            DecorationNormalEndFall,
            DecorationNormalToRail,
            DecorationRailToNormal
        }

        /// <summary>
        /// How many lanes the obstacle spans: one, or two (left pair, right pair, or both sides).
        /// </summary>
        public enum Placement
        {
            Single,
            DoubleLeft,
            DoubleRight,
            DoubleSides
        }

        [SerializeField] public Type m_type = Type.Low;
        [SerializeField] public Placement m_placement = Placement.Single;

        /// <summary>
        /// Smashed by a dash or a shield: scores and disappears until the segment is despawned.
        /// </summary>
        public void Kill()
        {
            Scoring.Instance.AddScore(Scoring.ScoreCriteria.ObstacleDestroyed, 1);
            gameObject.SetActive(false);
        }
    }
}
