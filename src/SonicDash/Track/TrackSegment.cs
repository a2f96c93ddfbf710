/*
 * Copies a template segment's layout into a pooled segment and later returns everything to the
 * pools. SetSegmentLike first copies the template's per-lane end poses and turns them into world
 * end points. It then spawns the pieces before anything else, because obstacles and objects take
 * their spline from the piece in their lane through SetUpPlaceable. Spawned obstacles and objects
 * are recorded in two lists, which RemovePlaceables, DeactivatePlaceables, TransferPlaceable and
 * Despawn all walk. Ring streaks are also handed to the Section, so Section must be set
 * beforehand. Two static caches of zone prefabs are shared by every segment and emptied by
 * RemoveReferenceToTrackPrefabs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SonicDash.Objects;
using SonicDash.Templates;

namespace SonicDash.Track
{
    /// <summary>
    /// A pooled segment of track built like a template: up to three lane pieces, the obstacles and
    /// objects placed on them, and the end point of each lane where the next segment attaches.
    /// </summary>
    public class TrackSegment : MonoBehaviour
    {
        /// <summary>
        /// IsFork counts only ForkLeft, ForkRight, ForkSplit and Fork3 as forks.
        /// </summary>
        public enum Type
        {
            Normal,
            Tunnel,
            Energy,
            ForkLeft,
            ForkRight,
            ForkSplit,
            Fork3
        }

        /// <summary>
        /// Zone prefabs looked up by type; they belong to the loaded zone and are dropped when it
        /// unloads.
        /// </summary>
        private static Dictionary<TrackObstacle.Type, TrackObstacle> s_obstaclePrefabs = new Dictionary<TrackObstacle.Type, TrackObstacle>();
        /// <summary>
        /// Keyed by the piece's rail flag, so one plain replacement is cached for rail gaps and one
        /// for the others; a null result is cached too.
        /// </summary>
        private static Dictionary<bool, TrackPiece> s_gapReplacements = new Dictionary<bool, TrackPiece>();

        /// <summary>
        /// Each per-lane array has three slots, indexed by the TrackPiece.Lane value (Left 0,
        /// Middle 1, Right 2); Despawn sets every piece slot back to null.
        /// </summary>
        private TrackPiece[] m_pieces = new TrackPiece[3];
        private LightweightTransform[] m_endPoints = new LightweightTransform[3];
        /// <summary>
        /// The template's end positions and rotations, local to the segment; GenerateEndPoints
        /// turns them into the world values in m_endPoints.
        /// </summary>
        private Vector3[] m_localEndPositions = new Vector3[3];
        private Quaternion[] m_localEndRotations = new Quaternion[3];
        private bool[] m_goingToTunnel = new bool[3];
        private List<TrackObject> m_trackObjects = new List<TrackObject>();
        private List<TrackObstacle> m_trackObstacles = new List<TrackObstacle>();
        private Type m_type = Type.Normal;
        private bool m_suppressScoring = false;

        public TrackPiece[] Pieces { get { return m_pieces; } }
        public LightweightTransform[] EndPoints { get { return m_endPoints; } }
        public bool[] GoingToTunnel { get { return m_goingToTunnel; } }
        public List<TrackObject> TrackObjects { get { return m_trackObjects; } }
        public List<TrackObstacle> TrackObstacles { get { return m_trackObstacles; } }
        public TrackSection Section { get; set; }
        public int SegmentNumber { get; set; }
        public Type SegmentType { get { return m_type; } }
        public bool SuppressScoring { get { return m_suppressScoring; } }

        public TrackPiece GetPiece(TrackPiece.Lane lane)
        {
            // Any has no slot of its own, so it yields null instead of indexing past the
            // three-slot array.
            return (lane == TrackPiece.Lane.Any) ? null : m_pieces[(int)lane];
        }

        public bool IsFork()
        {
            return m_type == Type.ForkLeft || m_type == Type.ForkRight || m_type == Type.ForkSplit || m_type == Type.Fork3;
        }

        /// <summary>
        /// End points are kept in world space, so they are rebuilt from the template's local ends
        /// whenever the segment moves.
        /// </summary>
        public void GenerateEndPoints()
        {
            for (int i = 0; i < m_endPoints.Length; i++)
            {
                // Example: a segment at (0,0,100) with no rotation and a local end of (0,0,50)
                // gives a world end at (0,0,150). The end's rotation is the segment's rotation
                // followed by the template's local end rotation.
                m_endPoints[i] = new LightweightTransform(transform.TransformPoint(m_localEndPositions[i]), transform.rotation * m_localEndRotations[i]);
            }
        }

        /// <summary>
        /// Spawns the template's pieces, obstacles and objects at the template's local places. With
        /// restrictGaps, gap pieces are swapped for plain ones so there is somewhere to land.
        /// </summary>
        public IEnumerator SetSegmentLike(TemplateSegment template, bool restrictGaps)
        {
            // Nothing is yielded before yield break, so all of this work happens on the iterator's
            // first MoveNext.
            m_type = template.m_type;
            m_suppressScoring = template.m_suppressScoring;
            for (int i = 0; i < m_pieces.Length; i++)
            {
                m_localEndPositions[i] = template.EndPositions[i];
                m_localEndRotations[i] = template.EndRotations[i];
                m_goingToTunnel[i] = template.GoingToTunnels[i];
            }
            // End points depend only on the segment's current transform, so the segment should
            // already stand at its final place when this runs.
            GenerateEndPoints();

            // Pieces must be in m_pieces before obstacles and objects are set up, because
            // SetUpPlaceable reads their splines by lane.
            for (int i = 0; i < m_pieces.Length; i++)
            {
                TrackPiece source = template.Pieces[i];
                if (source == null)
                {
                    continue;
                }
                // The replacement prefab is placed where the gap sat, since PlaceLike below still
                // uses the template's source transform.
                TrackPiece prefab = (restrictGaps && source.PieceType == TrackPiece.Type.Gap) ? FindGapReplacement(source) : source;
                TrackPiece piece = TrackResourcesManager.TrackPools.Spawn(TrackResourcesManager.TrackPools.GetPool(prefab.name)).GetComponent<TrackPiece>();
                PlaceLike(piece.transform, template.transform, source.transform);
                // The lane comes from the slot index and overrides whatever lane the pooled piece
                // carried.
                piece.PieceLane = (TrackPiece.Lane)i;
                m_pieces[i] = piece;
            }

            for (int i = 0; i < template.Obstacles.Count; i++)
            {
                TrackObstacle source = template.Obstacles[i].GetComponent<TrackObstacle>();
                TrackObstacle obstacle = TrackResourcesManager.TrackPools.Spawn(TrackResourcesManager.TrackPools.GetPool(source.name)).GetComponent<TrackObstacle>();
                PlaceLike(obstacle.transform, template.transform, source.transform);
                // Placement is copied here on its own, because SetUpPlaceable copies the lane,
                // enerbeam and movability data but not the placement.
                obstacle.m_placement = source.m_placement;
                SetUpPlaceable(obstacle, source);
                m_trackObstacles.Add(obstacle);
            }

            for (int i = 0; i < template.Objects.Count; i++)
            {
                GameObject source = template.Objects[i];
                GameObject spawned = SpawnObject(source);
                // Objects that were not spawned, or that carry no TrackObject, are skipped and
                // never recorded in m_trackObjects.
                TrackObject trackObject = (spawned != null) ? spawned.GetComponent<TrackObject>() : null;
                if (trackObject == null)
                {
                    continue;
                }
                // Section is used here and by the Spring and Reference spawns, so it must be
                // assigned before this coroutine runs.
                trackObject.OnSpawned(source, Section);
                PlaceLike(spawned.transform, template.transform, source.transform);
                SetUpPlaceable(trackObject, source.GetComponent<TrackPlaceable>());
                // Ring streaks may run on past this segment, so their section owns and despawns
                // them.
                if (spawned.GetComponent<RingStreak>() != null)
                {
                    // The streak is also listed in m_trackObjects below, but Despawn skips ring
                    // streaks, so only the section returns them to the pool.
                    Section.AddObject(trackObject, true);
                }
                m_trackObjects.Add(trackObject);
            }

            yield break;
        }

        /// <summary>
        /// Positive when this segment's piece in the lane stands higher than the previous one's, in
        /// track levels.
        /// </summary>
        public int DiffLevelWithPrevious(TrackSegment previous, int lane)
        {
            TrackPiece piece = m_pieces[lane];
            TrackPiece previousPiece = previous.m_pieces[lane];
            if (piece == null || previousPiece == null)
            {
                return 0;
            }
            // Local heights are compared, each measured relative to its own segment. Example: a
            // piece two track levels above the previous segment's gives (2 × TrackLevelHeight) /
            // TrackLevelHeight = 2, and a piece one level lower gives -1. An empty piece in either
            // segment's lane gives 0.
            return Mathf.RoundToInt((piece.transform.localPosition.y - previousPiece.transform.localPosition.y) / TracksManager.TrackLevelHeight);
        }

        public void AddObstacleByParametersOnRuntime(TrackObstacle.Type type, TrackObstacle.Placement placement, TrackPiece.Lane lane, Vector3 localPosition, TrackPiece piece)
        {
            TrackObstacle prefab;
            // The first lookup of a type searches the zone's obstacle list once. A miss is stored
            // as null, so later calls return at once without searching again.
            if (!s_obstaclePrefabs.TryGetValue(type, out prefab))
            {
                prefab = TrackResourcesManager.Instance.Obstacles.Find(o => o.m_type == type);
                s_obstaclePrefabs[type] = prefab;
            }
            // A zone without that kind of obstacle simply gets none.
            if (prefab == null)
            {
                return;
            }

            TrackObstacle obstacle = TrackResourcesManager.TrackPools.Spawn(TrackResourcesManager.TrackPools.GetPool(prefab.name)).GetComponent<TrackObstacle>();
            // Set up directly rather than through SetUpPlaceable: the lane and spline come from
            // the arguments, and localPosition is in this segment's space.
            obstacle.transform.parent = transform;
            obstacle.transform.localPosition = localPosition;
            obstacle.transform.localRotation = Quaternion.identity;
            obstacle.m_placement = placement;
            obstacle.m_lane = lane;
            // A null piece leaves the obstacle without a spline.
            obstacle.m_spline = (piece != null) ? piece.Spline : null;
            m_trackObstacles.Add(obstacle);
        }

        public PowerUp FindPowerupInSegment(PowerUp.Type type)
        {
            // Returns the first match in spawn order, or null if there is none.
            for (int i = 0; i < m_trackObjects.Count; i++)
            {
                PowerUp powerUp = m_trackObjects[i].GetComponent<PowerUp>();
                if (powerUp != null && powerUp.PowerUpType == type)
                {
                    return powerUp;
                }
            }
            return null;
        }

        public Spring GetSpringGoingOtherTrackInSegment(Track.Type trackType)
        {
            for (int i = 0; i < m_trackObjects.Count; i++)
            {
                Spring spring = m_trackObjects[i].GetComponent<Spring>();
                // An inactive spring is skipped even when its target level matches.
                if (spring != null && spring.gameObject.activeSelf && spring.TargetLevel == trackType)
                {
                    return spring;
                }
            }
            return null;
        }

        public void DeactivatePlaceables()
        {
            // Items are banished but stay in both lists, so Despawn still returns them to their
            // pools later.
            for (int i = 0; i < m_trackObstacles.Count; i++)
            {
                m_trackObstacles[i].Banish();
            }
            for (int i = 0; i < m_trackObjects.Count; i++)
            {
                m_trackObjects[i].Banish();
            }
        }

        /// <summary>
        /// Banishes the obstacles and objects whose world z lies between the two values.
        /// </summary>
        public void RemovePlaceables(float zFrom, float zTo)
        {
            for (int i = 0; i < m_trackObstacles.Count; i++)
            {
                // Positions are compared by world z, so the bounds must be world values; IsBetween
                // accepts the two bounds in either order.
                if (IsBetween(m_trackObstacles[i].transform.position.z, zFrom, zTo))
                {
                    m_trackObstacles[i].Banish();
                }
            }
            for (int i = 0; i < m_trackObjects.Count; i++)
            {
                if (IsBetween(m_trackObjects[i].transform.position.z, zFrom, zTo))
                {
                    m_trackObjects[i].Banish();
                }
            }
        }

        /// <summary>
        /// Returns pieces, obstacles and the segment's own objects to their pools; ring streaks are
        /// left to their section.
        /// </summary>
        public void Despawn()
        {
            for (int i = 0; i < m_pieces.Length; i++)
            {
                if (m_pieces[i] != null)
                {
                    TrackResourcesManager.TrackPools.Despawn(m_pieces[i].gameObject);
                    // Clearing the slot keeps a reused segment from holding on to a piece that now
                    // belongs to the pool.
                    m_pieces[i] = null;
                }
            }

            for (int i = 0; i < m_trackObstacles.Count; i++)
            {
                m_trackObstacles[i].Despawn();
            }
            m_trackObstacles.Clear();

            for (int i = 0; i < m_trackObjects.Count; i++)
            {
                // Ring streaks belong to their section (see SetSegmentLike), so here they are only
                // dropped from the list.
                if (m_trackObjects[i].GetComponent<RingStreak>() == null)
                {
                    m_trackObjects[i].Despawn();
                }
            }
            m_trackObjects.Clear();

            // The segment itself goes back to the pool last, after its contents, with its section
            // link cleared for its next use.
            Section = null;
            TrackResourcesManager.TrackPools.Despawn(gameObject);
        }

        /// <summary>
        /// Moves a placeable that travelled onto another segment into that segment's lists, so it
        /// is despawned with it.
        /// </summary>
        public static void TransferPlaceable(TrackSegment from, TrackSegment to, TrackPlaceable placeable)
        {
            TrackObstacle obstacle = placeable as TrackObstacle;
            TrackObject trackObject = placeable as TrackObject;
            // Obstacles are tried first. If the placeable is in neither of from's lists, nothing
            // changes.
            if (obstacle != null && from.m_trackObstacles.Remove(obstacle))
            {
                to.m_trackObstacles.Add(obstacle);
                obstacle.transform.parent = to.transform;
            }
            else if (trackObject != null && from.m_trackObjects.Remove(trackObject))
            {
                to.m_trackObjects.Add(trackObject);
                // Ring streaks keep their current parent because their section manages them.
                if (trackObject.GetComponent<RingStreak>() == null)
                {
                    trackObject.transform.parent = to.transform;
                }
            }
        }

        public static void RemoveReferenceToTrackPrefabs()
        {
            // Meant to run when the zone unloads; without it the caches would keep handing out the
            // previous zone's prefabs or cached nulls.
            s_obstaclePrefabs.Clear();
            s_gapReplacements.Clear();
        }

        private static bool IsBetween(float value, float a, float b)
        {
            // Inclusive at both ends and independent of argument order: IsBetween(5, 10, 0) and
            // IsBetween(5, 0, 10) are both true.
            return value >= Mathf.Min(a, b) && value <= Mathf.Max(a, b);
        }

        /// <summary>
        /// A plain piece of the same rail kind from the loaded zone, or the gap itself when the
        /// zone has none.
        /// </summary>
        private static TrackPiece FindGapReplacement(TrackPiece gap)
        {
            TrackPiece replacement;
            if (!s_gapReplacements.TryGetValue(gap.IsRail, out replacement))
            {
                // Looks for a Normal piece with the same rail flag as the gap.
                replacement = TrackResourcesManager.Instance.Pieces.Find(p => p.PieceType == TrackPiece.Type.Normal && p.IsRail == gap.IsRail);
                s_gapReplacements[gap.IsRail] = replacement;
            }
            return (replacement != null) ? replacement : gap;
        }

        /// <summary>
        /// Parents the spawned object to this segment where the layout object sits in its template.
        /// </summary>
        private void PlaceLike(Transform spawned, Transform template, Transform layout)
        {
            spawned.parent = transform;
            // The object's pose relative to the template becomes its pose relative to this
            // segment. Example: a template at (0,0,10) with no rotation and a layout object at
            // (1,0,15) gives a localPosition of (1,0,5).
            spawned.localPosition = template.InverseTransformPoint(layout.position);
            spawned.localRotation = Quaternion.Inverse(template.rotation) * layout.rotation;
        }

        private void SetUpPlaceable(TrackPlaceable placeable, TrackPlaceable source)
        {
            // When the source has no TrackPlaceable, the spawned object keeps its own lane and
            // data.
            if (source != null)
            {
                placeable.SetLaneLike(source);
                placeable.m_laneValid = source.m_laneValid;
                placeable.m_enerbeamAngle = source.m_enerbeamAngle;
                placeable.m_enerbeamAnchorPoint = source.m_enerbeamAnchorPoint;
                placeable.CopyMovability(source.GetComponent<TrackMovable>());
            }
            // The spline follows the lane that was just copied; Any, or a lane with no piece,
            // leaves m_spline null.
            TrackPiece piece = GetPiece(placeable.m_lane);
            placeable.m_spline = (piece != null) ? piece.Spline : null;
            // Runs last so that it sees the final lane and spline.
            placeable.RotateIfNeeded();
        }

        /// <summary>
        /// Spawns a pooled copy of a template object through its kind's Spawn, or from the object
        /// pool of its name; null when nothing is spawned (a power-up the manager refuses).
        /// </summary>
        private GameObject SpawnObject(GameObject source)
        {
            nwPrefabPool pool = TrackResourcesManager.ObjectPools;
            Spring spring = source.GetComponent<Spring>();
            // Kinds are tried in this order and the first component found decides how the object
            // spawns, so an object carrying two of them spawns as the earlier kind.
            if (spring != null)
            {
                return Spring.Spawn(spring, pool, transform, Section).gameObject;
            }
            PowerUp powerUp = source.GetComponent<PowerUp>();
            if (powerUp != null)
            {
                // Reads the Track on the segment's parent, so the segment is expected to have a
                // parent; the last argument is true only on the main track.
                Track track = transform.parent.GetComponent<Track>();
                PowerUp spawned = PowerUp.Spawn(powerUp, pool, transform, track != null && track.TrackType == Track.Type.Main);
                return (spawned != null) ? spawned.gameObject : null;
            }
            Dashpad dashpad = source.GetComponent<Dashpad>();
            if (dashpad != null)
            {
                return Dashpad.Spawn(dashpad, pool, transform).gameObject;
            }
            Hoop hoop = source.GetComponent<Hoop>();
            if (hoop != null)
            {
                return Hoop.Spawn(hoop, pool, transform).gameObject;
            }
            Enemy enemy = source.GetComponent<Enemy>();
            if (enemy != null)
            {
                return Enemy.Spawn(enemy, pool, transform).gameObject;
            }
            Reference reference = source.GetComponent<Reference>();
            if (reference != null)
            {
                return Reference.Spawn(reference, pool, transform, Section).gameObject;
            }
            Splitter splitter = source.GetComponent<Splitter>();
            if (splitter != null)
            {
                return Splitter.Spawn(splitter, pool, transform).gameObject;
            }
            OverlayTrigger overlay = source.GetComponent<OverlayTrigger>();
            if (overlay != null)
            {
                return OverlayTrigger.Spawn(overlay, pool, transform).gameObject;
            }
            RewindCheckpoint rewind = source.GetComponent<RewindCheckpoint>();
            if (rewind != null)
            {
                return RewindCheckpoint.Spawn(rewind, pool, transform).gameObject;
            }
            SlowdownCheckpoint slowdown = source.GetComponent<SlowdownCheckpoint>();
            if (slowdown != null)
            {
                return SlowdownCheckpoint.Spawn(slowdown, pool, transform).gameObject;
            }
            RingStreak streak = source.GetComponent<RingStreak>();
            if (streak != null)
            {
                return RingStreak.Spawn(streak, pool, transform).gameObject;
            }
            // Any object of none of the listed kinds comes from the object pool named after the
            // source and is parented here; a null spawn is returned as it is.
            GameObject other = pool.Spawn(pool.GetPool(source.name));
            if (other != null)
            {
                other.transform.parent = transform;
            }
            return other;
        }
    }
}
