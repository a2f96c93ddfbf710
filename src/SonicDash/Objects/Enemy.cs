/*
 * Runtime behaviour for track enemies, backed by state that all instances share: one pool per
 * enemy kind, resolved lazily, and a static list of live enemies. Spawn takes an instance from the
 * pool for the source's kind, places it at the parent's origin and adds it to the list; Kill and
 * Clear remove it again. The static distance and closest-enemy queries see only enemies in that
 * list. Each frame, an enemy also reports passing moto bugs and preloads a bee's attack once the
 * character is close enough.
 */
using System.Collections.Generic;
using SonicDash.Track;
using UnityEngine;
using SonicDash.Player;
using SonicDash.Utils;
using SonicDash.Gameplay;

namespace SonicDash.Objects {
    public class Enemy : MonoBehaviour, Visitable {
        public enum Kind {
            Bee,
            Crab,
            MotoBug,
            BeeWithAttack,
        };
        public Kind                                 m_kind;
        /// <summary>
        /// Pool handles shared by every enemy; each is looked up by name on the first Spawn and
        /// reused afterwards.
        /// </summary>
        private static nwPrefabPool.PoolIdentifier  s_beePool = null;
        private static nwPrefabPool.PoolIdentifier  s_motoBugPool = null;
        private static nwPrefabPool.PoolIdentifier  s_crabPool = null;
        private static nwPrefabPool.PoolIdentifier  s_beeWithAttackPool = null;
        /// <summary>
        /// List of live enemies, created by the first Awake and shared by Spawn, Kill, Clear and
        /// the static queries.
        /// </summary>
        private static List<Enemy>                  s_enemyList = null;

        private TrackMovable            m_movable;
        private bool                    m_previousMovableWasMovingAwayFromCharater;
        private TrackObject             m_trackObject;
        private Animator                m_animator;
        private bool                    m_animatorStarted;
        private EnemyAttack             m_eAttack;

        [SerializeField]
        private GameObject      m_smashExplosionPoint;

        public void Accept(Utils.Visitor vistior) {
            vistior.Visit<Enemy>(this);
        }

        /// <summary>
        /// Prefers the dedicated explosion point, falls back to the animator's object, and returns
        /// null when neither exists.
        /// </summary>
        public GameObject                GetExplosionPoint() {
            if (m_smashExplosionPoint != null) {
                return m_smashExplosionPoint;
            } else if (m_animator != null) {
                return m_animator.gameObject;
            }

            return null;
        }
        void Awake() {
            if (s_enemyList == null) {
                s_enemyList = new List<Enemy>(32);
            }
            m_trackObject = GetComponent<TrackObject>();
        }

        /// <summary>
        /// Reads only source.m_kind; the returned enemy is a pooled instance, not source itself.
        /// </summary>
        public static Enemy             Spawn(Enemy source, nwPrefabPool prefabPool, Transform parent) {
            if (s_beePool == null) {
                s_beePool = prefabPool.GetPool("EnemyBee");
            }
            if (s_crabPool == null) {
                s_crabPool = prefabPool.GetPool("EnemyCrab");
            }
            if (s_motoBugPool == null) {
                s_motoBugPool = prefabPool.GetPool("EnemyMotoBug");
            }
            if (s_beeWithAttackPool == null) {
                s_beeWithAttackPool = prefabPool.GetPool("EnemyBeeWithAttack");
            }

            nwPrefabPool.PoolIdentifier sourcePool = null;
            switch (source.m_kind) {
                case Kind.Bee:             sourcePool = s_beePool;              break;
                case Kind.Crab:            sourcePool = s_crabPool;             break;
                case Kind.MotoBug:         sourcePool = s_motoBugPool;          break;
                case Kind.BeeWithAttack:   sourcePool = s_beeWithAttackPool;    break;
            }

            // spawn from pool
            var spawnedObject = prefabPool.Spawn(sourcePool);
            var spawnedObjectComp = spawnedObject.GetComponent<Enemy>();

            // parent it
            spawnedObject.transform.parent = parent.transform;
            // Local zero position and identity rotation make the enemy sit exactly on the parent
            // transform.
            spawnedObject.transform.localPosition = Vector3.zero;
            spawnedObject.transform.localRotation = Quaternion.identity;

            if (source.m_kind == Kind.BeeWithAttack) {
                // The search includes inactive children; the first attack found is kept and
                // switched off until Update preloads it.
                EnemyAttack[] eA            = spawnedObjectComp.GetComponentsInChildren<EnemyAttack>(true);
                if (eA.Length > 0) {
                    spawnedObjectComp.m_eAttack = eA[0];
                    spawnedObjectComp.m_eAttack.gameObject.SetActive(false);
                }
            }

            s_enemyList.Add(spawnedObjectComp);
            spawnedObjectComp.m_movable     = spawnedObjectComp.GetComponent<SonicDash.Track.TrackMovable>();
            spawnedObjectComp.m_animator    = spawnedObjectComp.GetComponentInChildren<Animator>();
            // Reset because pooled instances are reused, which lets DistanceActivated fire its
            // trigger again.
            spawnedObjectComp.m_animatorStarted = false;

            // return it for use
            return spawnedObjectComp;
        }

        /// <summary>
        /// Removing the enemy from the list first keeps it out of later distance queries. Each kill
        /// adds one to EnemiesDestroyed and one to the stat for its kind, and both bee kinds count
        /// as bees.
        /// </summary>
        public void Kill() {
            s_enemyList.Remove(this);
            Scoring.Instance.AddScore(Scoring.ScoreCriteria.EnemiesDestroyed, 1);
            this.gameObject.SetActive(false);
            MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.EnemiesDestroyed, 1);
            switch (m_kind) {
                case Kind.Bee:
                case Kind.BeeWithAttack:
                    MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.BeeDestroyed, 1);
                    break;
                case Kind.Crab:
                    MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.CrabDestroyed, 1);
                    break;
                case Kind.MotoBug:
                    MonoSingleton<PlayerStats>.Instance.IncreaseStatBy(PlayerStats.GenericStat.MotobugDestroyed, 1);
                    break;
            }
        }

        /// <summary>
        /// Collects matches first and kills them afterwards, because Kill removes entries from
        /// s_enemyList and doing that inside the first loop would skip enemies. The test compares
        /// squared lengths against a strict bound: distance 15 gives 225, so an enemy 10 units away
        /// (100) is killed and one exactly 15 units away is not.
        /// </summary>
        public static int KillOverDistance(Vector3 charPosition, float distance) {
            Vector3         fromEnemyToChar;
            float           DistanceSqrd    = distance * distance;
            List<Enemy>     inRange         = new List<Enemy>(32);

            for (int eID = 0; eID < Enemy.s_enemyList.Count; eID++) {
                fromEnemyToChar   = charPosition - Enemy.s_enemyList[eID].transform.position;
                if (fromEnemyToChar.sqrMagnitude < DistanceSqrd) {
                    inRange.Add(Enemy.s_enemyList[eID]);
                }
            }

            for (int i = 0; i < inRange.Count; i++) {
                inRange[i].Kill();
            }

            return inRange.Count;
        }

        /// <summary>
        /// Uses the same strict squared-distance test as KillOverDistance but kills nothing;
        /// enemies always receives a new list, which is empty when none qualify.
        /// </summary>
        public static void GetEnemyWithinDistance(Vector3 charPosition, float distance, out List<Enemy> enemies) {
            Vector3         fromEnemyToChar;
            float           DistanceSqrd = distance * distance;
            enemies                      = new List<Enemy>(32);

            for (int eID = 0; eID < Enemy.s_enemyList.Count; eID++) {
                fromEnemyToChar   = charPosition - Enemy.s_enemyList[eID].transform.position;
                if (fromEnemyToChar.sqrMagnitude < DistanceSqrd) {
                    enemies.Add(Enemy.s_enemyList[eID]);
                }
            }
        }

        public static Enemy             GetClosestEnemyOfType(Vector3 charPosition, float distance, Kind enemyKind, TrackPiece.Lane lane, out float closestDistance) {
            // A zero arc direction turns off the angle test.
            return GetClosestEnemyOfTypeInArc(charPosition, Vector3.zero, 0.0f, distance, enemyKind, lane, out closestDistance);
        }

        /// <summary>
        /// Searches with squared distances and takes the square root only at the end. E.g. bees 4
        /// and 6 units away with distance 10 give 16 and 36, both within 100, so the 4-unit bee is
        /// returned with closestDistance 4. With no match it returns null, and closestDistance is
        /// the square root of float.MaxValue. Unlike the other queries, the range bound here is
        /// inclusive.
        /// </summary>
        public static Enemy             GetClosestEnemyOfTypeInArc(Vector3 charPosition, Vector3 arcDir, float arcAngle, float distance, Kind enemyKind, TrackPiece.Lane lane, out float closestDistance) {
            float           DistanceSqrd = distance * distance;
            closestDistance              = float.MaxValue;
            Enemy           closestEnemy = null;

            for (int eID = 0; eID < Enemy.s_enemyList.Count; eID++) {
                if (Enemy.s_enemyList[eID].m_kind != enemyKind) {
                    continue;
                }

                // Enemies without m_laneValid set are skipped, and so is any other lane unless lane
                // is Any.
                if (!Enemy.s_enemyList[eID].m_trackObject.m_laneValid) {
                    continue;
                }

                if (Enemy.s_enemyList[eID].m_trackObject.m_lane != lane && lane != TrackPiece.Lane.Any) {
                    continue;
                }

                Vector3 fromEnemyToChar   = charPosition - Enemy.s_enemyList[eID].transform.position;
                if (fromEnemyToChar.sqrMagnitude <= DistanceSqrd && fromEnemyToChar.sqrMagnitude < closestDistance) {

                    // Vector3.Angle returns 0 to 180 degrees, so arcAngle acts as a half-angle
                    // around arcDir, and 180 or more accepts every direction.
                    if (arcDir != Vector3.zero) {
                        Vector3 fromCharToEnemy   = Enemy.s_enemyList[eID].transform.position - charPosition;
                        float angle               = Vector3.Angle(fromCharToEnemy, arcDir);
                        if (angle > arcAngle) {
                            continue;
                        }
                    }

                    closestDistance   = fromEnemyToChar.sqrMagnitude;
                    closestEnemy      = Enemy.s_enemyList[eID];
                }
            }

            closestDistance = Mathf.Sqrt(closestDistance);
            return closestEnemy;
        }

        /// <summary>
        /// Removes the enemy from the list without adding score or stats, and also kills a bee's
        /// pending attack.
        /// </summary>
        public void Clear() {
            s_enemyList.Remove(this);
            if (m_kind == Kind.BeeWithAttack && m_eAttack != null) {
                m_eAttack.Kill();
            }
        }

        /// <summary>
        /// Fires the trigger once per spawn; it relies on m_animator, which Spawn assigns.
        /// </summary>
        public void DistanceActivated() {
            if (!m_animatorStarted) {
                m_animator.SetTrigger("On_Activate_Distance");
                m_animatorStarted = true;
            }
        }

        /// <summary>
        /// m_previousMovableWasMovingAwayFromCharater holds the previous frame's movement state, so
        /// the moto bug pass check fires once when it starts moving away.
        /// </summary>
        void Update() {
            if (m_movable != null && !m_previousMovableWasMovingAwayFromCharater && m_movable.IsMovingAwayFromCharacter && m_kind == Kind.MotoBug) {
                MonoSingleton<Team>.Instance.CurrentCharacter.AnimationController.PassedMotoBug();
            }
            if (m_movable != null) {
                m_previousMovableWasMovingAwayFromCharater = m_movable.IsMovingAwayFromCharacter;
            }

            // Runs only while a spawned attack is still inactive; once the attack is activated,
            // this block no longer applies.
            if (m_eAttack != null && !m_eAttack.gameObject.activeInHierarchy) {
                   if (Team.Instance == null) return;
                if (Team.Instance == null || Team.Instance.CurrentCharacter == null) {
                    return;
                }
                Character character = Team.Instance.CurrentCharacter;
                if (character == null) return;

                Vector3 toMe            = this.transform.position - character.CurrentPosition;
                // The preload range is the distance covered in PreLoadTime at the current speed,
                // e.g. 2 × 10 = 20 units, compared squared as 400.
                float   PreloadDistSqrd = Mathf.Pow(m_eAttack.PreLoadTime * character.CurrentSpeed, 2);
                if (toMe.sqrMagnitude <= PreloadDistSqrd) {
                    m_eAttack.gameObject.SetActive(true);
                    m_eAttack.Spawn();
                }
            }
        }
    }
}
