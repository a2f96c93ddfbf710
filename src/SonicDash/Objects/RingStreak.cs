using System.Collections.Generic;
using UnityEngine;
using SonicDash.Gameplay;
using SonicDash.Player;
using SonicDash.Rings;
using SonicDash.Track;

namespace SonicDash.Objects
{
    /// <summary>
    /// A pooled line of rings placed on the track. The layout holds each ring's type and offset
    /// from the streak; once fixed up the rings live in world space, are drawn, magnetised and
    /// collected as the current character passes them.
    /// </summary>
    public class RingStreak : MonoBehaviour
    {
        private static nwPrefabPool.PoolIdentifier s_streakPool = null;
        private static List<RingStreak> s_activeStreaks = new List<RingStreak>();
        private static int s_positionFrame = int.MinValue;
        private static Vector3 s_previousCharacterPosition;
        private static Vector3 s_currentCharacterPosition;

        [SerializeField]
        private Ring[] m_layout = new Ring[0];

        private Ring[] m_rings = new Ring[0];
        private TrackObject m_trackObject;

        public static RingStreak Spawn(RingStreak source, nwPrefabPool prefabPool, Transform parent)
        {
            if (s_streakPool == null)
            {
                s_streakPool = prefabPool.GetPool("RingStreak");
            }

            RingStreak streak = prefabPool.Spawn(s_streakPool).GetComponent<RingStreak>();
            streak.m_layout = source.m_layout;
            streak.m_rings = new Ring[0];
            streak.m_trackObject = streak.GetComponent<TrackObject>();
            streak.transform.parent = parent;
            streak.transform.localPosition = Vector3.zero;
            streak.transform.localRotation = Quaternion.identity;
            return streak;
        }

        /// <summary>
        /// Puts the rings of the streaks just placed into the world and starts updating them.
        /// </summary>
        public static void FixUp(List<TrackObject> trackObjects, TrackSection section)
        {
            for (int i = 0; i < trackObjects.Count; i++)
            {
                RingStreak streak = trackObjects[i].GetComponent<RingStreak>();
                if (streak == null || trackObjects[i].FixedUp || trackObjects[i].Section != section)
                {
                    continue;
                }

                streak.m_rings = new Ring[streak.m_layout.Length];
                for (int r = 0; r < streak.m_layout.Length; r++)
                {
                    Ring layout = streak.m_layout[r];
                    streak.m_rings[r] = new Ring(layout.RingType, streak.RingPosition(layout), streak.transform.rotation * layout.Up, streak.transform.position);
                }
                trackObjects[i].FixedUp = true;
                if (!s_activeStreaks.Contains(streak))
                {
                    s_activeStreaks.Add(streak);
                }
            }
        }

        /// <summary>
        /// Puts the section's rings back on their streaks after its segments moved (the collected
        /// ones too unless activeOnly); rings flying to the character are left to fly.
        /// </summary>
        public static void UpdateRingPositions(bool activeOnly, TrackSection section)
        {
            for (int i = 0; i < s_activeStreaks.Count; i++)
            {
                RingStreak streak = s_activeStreaks[i];
                if (streak.m_trackObject == null || streak.m_trackObject.Section != section)
                {
                    continue;
                }
                for (int r = 0; r < streak.m_rings.Length; r++)
                {
                    if (streak.m_rings[r].Magnetized || (activeOnly && !streak.m_rings[r].Active))
                    {
                        continue;
                    }
                    Vector3 position = streak.RingPosition(streak.m_layout[r]);
                    streak.m_rings[r].Position = position;
                    streak.m_rings[r].OriginalPosition = position;
                }
            }
        }

        /// <summary>
        /// Starts pulling every active ring within distance towards the character; Rings pulls gold
        /// rings only, All every kind.
        /// </summary>
        public static void MagnetizeRingsAtDistanceFromCharacter(Vector3 position, float distance, float timeToReach, Magnetizer.MagneticObject magneticObjects)
        {
            float sqrDistance = distance * distance;
            for (int i = 0; i < s_activeStreaks.Count; i++)
            {
                Ring[] rings = s_activeStreaks[i].m_rings;
                for (int r = 0; r < rings.Length; r++)
                {
                    if (!rings[r].Active || rings[r].Magnetized)
                    {
                        continue;
                    }
                    if (magneticObjects == Magnetizer.MagneticObject.Rings && rings[r].RingType != Ring.Type.Gold)
                    {
                        continue;
                    }
                    if ((rings[r].Position - position).sqrMagnitude > sqrDistance)
                    {
                        continue;
                    }
                    rings[r].Magnetized = true;
                    rings[r].OriginalPosition = rings[r].Position;
                    rings[r].TimeMoving = 0.0f;
                    rings[r].AttractionTimeReciprocal = (timeToReach > 0.0f) ? 1.0f / timeToReach : float.MaxValue;
                }
            }
        }

        /// <summary>
        /// The rings left on the streak are dropped; the caller returns the object to its pool.
        /// </summary>
        public static void Despawn(RingStreak streak, nwPrefabPool prefabPool)
        {
            streak.m_rings = new Ring[0];
            s_activeStreaks.Remove(streak);
        }

        public long GetNumOfActiveRings()
        {
            long count = 0;
            for (int r = 0; r < m_rings.Length; r++)
            {
                if (m_rings[r].Active)
                {
                    count++;
                }
            }
            return count;
        }

        private Vector3 RingPosition(Ring layout)
        {
            return transform.position + transform.rotation * layout.Offset;
        }

        private void Awake()
        {
            m_trackObject = GetComponent<TrackObject>();
        }

        private void Start()
        {
            HLEventDispatch.RegisterInterest("ResetToOrigin", this);
        }

        private void Update()
        {
            if (m_rings.Length == 0)
            {
                return;
            }

            // Rings are collected by the current character during a run only.
            Character character = (Team.Instance != null && TracksManager.Instance != null && TracksManager.Instance.IsRunning) ? Team.Instance.CurrentCharacter : null;
            if (character != null && s_positionFrame != Time.frameCount)
            {
                // Without a sample from the frame before there is no path to test, so both start
                // at the same place.
                s_previousCharacterPosition = (s_positionFrame == Time.frameCount - 1) ? s_currentCharacterPosition : character.CurrentPosition;
                s_currentCharacterPosition = character.CurrentPosition;
                s_positionFrame = Time.frameCount;
            }

            float sqrStreakCull = Settings.StreakCullDistance * Settings.StreakCullDistance;
            float sqrRingCull = Settings.RingCullDistance * Settings.RingCullDistance;
            for (int r = 0; r < m_rings.Length; r++)
            {
                if (!m_rings[r].Active)
                {
                    continue;
                }
                if (character != null)
                {
                    if (m_rings[r].Magnetized)
                    {
                        m_rings[r].TimeMoving += Time.deltaTime;
                        Vector3 target = s_currentCharacterPosition + m_rings[r].Up * Settings.Offset;
                        m_rings[r].Position = Vector3.Lerp(m_rings[r].OriginalPosition, target, m_rings[r].TimeMoving * m_rings[r].AttractionTimeReciprocal);
                    }
                    float sqrDistance = (m_rings[r].Position - s_currentCharacterPosition).sqrMagnitude;
                    if (sqrDistance <= sqrRingCull && m_rings[r].CheckCollection(s_previousCharacterPosition, s_currentCharacterPosition))
                    {
                        continue;
                    }
                    if (sqrDistance > sqrStreakCull)
                    {
                        continue;
                    }
                }
                Render.AddRing(m_rings[r]);
            }
        }

        /// <summary>
        /// Ring positions are held in world space, so they move with the world when it is shifted
        /// back to the origin.
        /// </summary>
        private void Event_ResetToOrigin(Matrix4x4 resetTransform)
        {
            for (int r = 0; r < m_rings.Length; r++)
            {
                m_rings[r].Position = resetTransform.MultiplyPoint3x4(m_rings[r].Position);
                m_rings[r].OriginalPosition = resetTransform.MultiplyPoint3x4(m_rings[r].OriginalPosition);
            }
            // The character jumps with the world; its next sample starts afresh.
            s_positionFrame = int.MinValue;
        }
    }
}
