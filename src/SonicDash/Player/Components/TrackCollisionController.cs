/*
 * Settles what happens when the character's triggers touch track objects. Initialise clones a
 * capsule collider and a sphere collider from the shared default collidables onto the character,
 * then maps each visitable object type to a handler. OnTriggerEnter ignores everything while the
 * movement controller is dead. Otherwise it stores the touched collider on the visitor and lets
 * the object's Accept dispatch to the matching handler. Handlers add score and stats, start
 * movement actions such as spring jumps and dashpads, and collect power-ups. They turn enemies and
 * obstacles into kills, soft hits or hard collisions depending on dashing, shield, smash and
 * invincibility. The Enable methods switch between the standard and rolling colliders, and the
 * near-miss detector's shape follows.
 */
using System;
using UnityEngine;
using SonicDash;
using SonicDash.Player.Components;
using SonicDash.Utils;
using System.Reflection;
using SonicDash.Objects;
using SonicDash.Gameplay;
using SonicDash.Track;

namespace SonicDash.Player.Components
{
    [Serializable]
    public class TrackCollisionController
    {
        public enum Control
        {
            None,
            Player
        }

        /// <summary>
        /// Only Hard is built in this class, by the obstacle handler, for the movement controller.
        /// </summary>
        public enum Result
        {
            None,
            Hard,
            Soft,
            Bounce
        }

        public struct CollisionData
        {
            public Result   m_result;
            public Collider m_collider;
        }

        public struct EnemyCollisionData
            {
            public Enemy    m_enemy;
            public Collider m_collider;
        }

        /// <summary>
        /// The previous spring is reset when the next one is touched, so this field holds at most
        /// the one spring still waiting for a reset.
        /// </summary>
        Spring                                  m_lastSpring;

        Character                               m_character;
        /// <summary>
        /// These are per-character copies of the template's capsule (running) and sphere (rolling)
        /// colliders. Either can stay null if the template lacks that collider or is unset, and
        /// every toggle checks for that.
        /// </summary>
        Collider                                m_stardardCollider;
        Collider                                m_rollingCollider;
        /// <summary>
        /// Holds the collider of the trigger being dispatched, so handlers can read it.
        /// </summary>
        TriggerEnterVisitor                     m_collisionVisitor;

        public void Initialise(Character character)
        {
            m_character = character;
            // m_character must be set first because EnableStandardCollider also reshapes its
            // near-miss detector. Copying comes before enabling so there are colliders to toggle.
            CopyColliders();
            EnableStandardCollider();

            m_collisionVisitor = new TriggerEnterVisitor();
            m_collisionVisitor.AddVisitor(typeof(Spring),                   OnTriggerEnter_Spring);
            m_collisionVisitor.AddVisitor(typeof(PowerUp),                  OnTriggerEnter_Powerup);
            m_collisionVisitor.AddVisitor(typeof(Dashpad),                  OnTriggerEnter_Dashpad);
            m_collisionVisitor.AddVisitor(typeof(Hoop),                     OnTriggerEnter_Hoop);
            m_collisionVisitor.AddVisitor(typeof(Enemy),                    OnTriggerEnter_Enemy);
            m_collisionVisitor.AddVisitor(typeof(OverlayTrigger),           OnTriggerEnter_Overlay);
            m_collisionVisitor.AddVisitor(typeof(RewindCheckpoint),         OnTriggerEnter_RewindCheckPoint);
            m_collisionVisitor.AddVisitor(typeof(SlowdownCheckpoint),       OnTriggerEnter_SlowdownCheckpoint);
            m_collisionVisitor.AddVisitor(typeof(EnemyAttack),              OnTriggerEnter_EnemyAttack);
            m_collisionVisitor.AddVisitor(typeof(Splitter),                 OnTriggerEnter_Splitter);
            m_collisionVisitor.AddVisitor(typeof(ObstacleCollision),            OnTriggerEnter_Obstacle);
        }

        public void Reset()
        {
            // Returns to the running shape: capsule on, sphere off.
            EnableStandardCollider();
        }

        void CopyColliders()
        {
            // Copies are made only while at least one collider is missing, which keeps a repeated
            // Initialise from adding more once both exist.
            if (null == m_stardardCollider || null == m_rollingCollider)
            {
                if (MonoSingleton<CharacterDefaultParameters>.Instance.m_characterCollidables != null)
                {
                    CapsuleCollider capsuleCollider = MonoSingleton<CharacterDefaultParameters>.Instance.m_characterCollidables.GetComponent<CapsuleCollider>();
                    if (capsuleCollider != null)
                    {
                        m_stardardCollider = CopyComponent(capsuleCollider, m_character.gameObject);
                    }

                    SphereCollider sphereCollider = MonoSingleton<CharacterDefaultParameters>.Instance.m_characterCollidables.GetComponent<SphereCollider>();

                    if (sphereCollider != null)
                    {
                        m_rollingCollider = CopyComponent(sphereCollider, m_character.gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a component of the original's runtime type to the destination, then copies values
        /// across by reflection. DeclaredOnly limits this to members declared on that concrete
        /// type, such as a capsule's radius and height. Members inherited from Collider or
        /// Component are not copied.
        /// </summary>
        T CopyComponent<T>(T original, GameObject destination) where T : Component
        {
            System.Type type = original.GetType();
            Component copy = destination.AddComponent(type);
            // Copied fields can be restricted with BindingFlags
            System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly | System.Reflection.BindingFlags.Instance;
            PropertyInfo[] infos = type.GetProperties(flags);
            foreach (var info in infos)
            {
                // Read-only properties are skipped.
                if (info.CanWrite)
                {
                    try
                    {
                        info.SetValue(copy, info.GetValue(original, null), null);
                    }
                    catch { } // Properties that fail to copy are skipped.
                }
            }

            // Field copies are not wrapped in a try, so an exception here propagates to
            // Initialise.
            FieldInfo[] fields = type.GetFields(flags);
            foreach (FieldInfo field in fields)
            {
                field.SetValue(copy, field.GetValue(original));
            }

            // The copy has the original's runtime type, which derives from T, so this cast yields
            // the new component.
            return copy as T;
        }

        public void EnableStandardCollider()
        {
            // Unity's bool conversion treats missing or destroyed colliders as false. The
            // near-miss shape is set even when both are absent.
            if (m_stardardCollider)
            {
                m_stardardCollider.enabled = true;
            }
            if (m_rollingCollider)
            {
                m_rollingCollider.enabled = false;
            }
            m_character.NearMissDetector.SetShapeRunning();
        }

        public void EnableRollingCollider()
        {
            if (m_stardardCollider)
            {
                m_stardardCollider.enabled = false;
            }
            if (m_rollingCollider)
            {
                m_rollingCollider.enabled = true;
            }
            m_character.NearMissDetector.SetShapeRolling();
        }

        /// <summary>
        /// Unlike the Enable methods, this leaves the near-miss detector's shape as it was.
        /// </summary>
        public void DisableAllColliders()
        {
            if (m_stardardCollider)
            {
                m_stardardCollider.enabled = false;
            }
            if (m_rollingCollider)
            {
                m_rollingCollider.enabled = false;
            }
        }

        public void OnTriggerEnter(Collider collider) 
        {
            // A dead character ignores every trigger, so no handler runs.
            if (m_character.MainTrackMovementController.IsDeadState)
            {
                return;
            }

            // Objects without a Visitable component are ignored.
            Visitable visitable = collider.gameObject.GetComponent(typeof(Visitable)) as Visitable;
            if (visitable != null)
            {
                // This is set before Accept so the obstacle handler can pass it on. It is
                // overwritten on every trigger.
                m_collisionVisitor.Collider = collider;
                visitable.Accept(m_collisionVisitor);
            }
        }

        class TriggerEnterVisitor : Visitor
        {
            public Collider Collider { get; set; }
        }

        private void OnTriggerEnter_Spring(Visitable element, Visitor visitor)
        {
            Spring spring = element as Spring;
            if (m_lastSpring != null)
            {
                m_lastSpring.Reset();
            }
            
            // Launch to next track
            Track.Track.Type targetLevel = spring.TargetLevel;

            // If the same spring is hit twice, it is reset and then stored again.
            m_lastSpring = spring;

            Scoring.Instance.AddScore(Scoring.ScoreCriteria.SpringHit, 1);
            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.UsedSpring, 1);

            // Rails starts a rails jump and Main starts a spring jump. Other target types start no
            // jump, but the position is still recomputed on that track below.
            if (targetLevel == Track.Track.Type.Rails)
            {
                m_character.MainTrackMovementController.TriggerJumpToRails();
            }
            else if (targetLevel == Track.Track.Type.Main)
            {
                m_character.MainTrackMovementController.TriggerSpringJump();
            }

            Track.Track track = TracksManager.Instance.GetTrack(targetLevel);
            // Lane.Any lets the runner pick the lane from the character's current world position
            // on the target track.
            m_character.TrackRunner.RecalculatePosition(track, m_character.transform.position, SonicDash.Track.TrackPiece.Lane.Any);
        }

        private void OnTriggerEnter_Powerup(Visitable element, Visitor visitor)
        {
            PowerUp pickup = element as PowerUp;

            // This is true only for Enerbeam, Magnet, Shield and ScoreDoubler, so ring bundles and
            // the red star ring do not count toward CollectedPowerup.
            bool trackCollectible = false;

            if (pickup.PowerUpType == PowerUp.Type.Enerbeam)
            {
                m_character.MainTrackMovementController.TriggerJumpToEnerbeam();
                PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.UsedEnerbeam, 1);
                trackCollectible = true;
            }
            else if (pickup.PowerUpType == PowerUp.Type.Magnet)
            {
                m_character.SetMagnetMode(true, SonicDash.Gameplay.Magnetizer.MagneticObject.Rings);
                PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.CollectedMagnet, 1);
                trackCollectible = true;
            }
            else if (pickup.PowerUpType == PowerUp.Type.RingsSmall)
            {
                m_character.AnimationController.SmallRingsCollect();
                // Small bundles pass 10 and large ones 20 for RingsCollected.
                Scoring.Instance.AddScore(Scoring.ScoreCriteria.RingsCollected, 10 );
                PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.RingsBundleSmallCollected, 1);
            }
            else if (pickup.PowerUpType == PowerUp.Type.RingsLarge)
            {
                m_character.AnimationController.LargeRingsCollect();
                Scoring.Instance.AddScore(Scoring.ScoreCriteria.RingsCollected, 20);
                PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.RingsBundleBigCollected, 1);
            }
            else if (pickup.PowerUpType == PowerUp.Type.Shield)
            {
                m_character.SetShieldMode(true);
                PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.CollectedShield, 1);
                trackCollectible = true;
            }
            else if (pickup.PowerUpType == PowerUp.Type.RedStarRing)
            {
                m_character.AnimationController.RSRCollect();
                MonoSingleton<PowerUpManager>.Instance.RSRCollected();
            }
            else if (pickup.PowerUpType == PowerUp.Type.ScoreDoubler)
            {
                m_character.SetScoreDoublerMode(true);
                PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.CollectedScoreDoubler, 1);
                trackCollectible = true;
            }

            if (trackCollectible)
            {
                PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.CollectedPowerup, 1);
            }

            // Collect runs for every pickup, including a type matched by no branch above.
            pickup.Collect();
        }

        private void OnTriggerEnter_Dashpad(Visitable element, Visitor visitor)
        {
            Scoring.Instance.AddScore(Scoring.ScoreCriteria.DashPadHit, 1);
            m_character.MainTrackMovementController.TriggerDashpadding();

            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.UsedDashpad, 1);
        }

        private void OnTriggerEnter_Hoop(Visitable element, Visitor visitor)
        {
            Scoring.Instance.AddScore(Scoring.ScoreCriteria.Hoop, 1);
            m_character.AnimationController.Hooped();

            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.EnteredHoop, 1);
        }

        private void OnTriggerEnter_Enemy(Visitable element, Visitor visitor)
        {
            Enemy enemy = element as Enemy;

            // Collision with obstacles is ignored while the player is dead.
            if (m_character.MainTrackMovementController.IsRewinding() || m_character.MainTrackMovementController.IsResurrecting())
            {
                return;
            }

            // The hazard is recorded before the branches below, so it is recorded even when the
            // enemy is killed.
            Analytics.Telemetry.SetLastCollidedHazard(enemy.m_kind.ToString());

            // Checks run in order: smash, then dashing or shield, then vulnerability. In the
            // shield branch the shield is not broken, unlike with obstacles.
            if (m_character.IsInSmashMode())
            {
                enemy.Kill();
                TriggerKillPFXOfRightEnemy(enemy);
                m_character.AnimationController.TriggerSmashModeKill();
            }
            else if (Gameplay.Dashing.Instance.IsDashing ||  m_character.IsInShieldMode())
            {
                enemy.Kill();
                TriggerKillPFXOfRightEnemy(enemy);
                m_character.AnimationController.TriggerSmashModeKill();
            }
            else if (false == m_character.IsDebugInvincible() && false == m_character.Invincibility.Invincible)
            {
                if (m_character.MainTrackMovementController.isVulnerabletoEnemies() && !m_character.ProtectedAgainst(enemy))
                {
                    m_character.TakeSoftHit(true);
                }
                else
                {                    
                    // This runs when the character is not vulnerable or is protected against this
                    // enemy. The enemy dies without the smash-kill animation.
                    HLEventDispatch.GenerateEvent("OnEnemyAttacked", enemy);
                    enemy.Kill();
                    TriggerKillPFXOfRightEnemy(enemy);

                }
            }
        }

        private void OnTriggerEnter_Overlay(Visitable element, Visitor visitor)
        {
            OverlayTrigger trigger = element as OverlayTrigger;
            trigger.Trigger();
        }

        private void OnTriggerEnter_RewindCheckPoint(Visitable element, Visitor visitor)
        {
            RewindCheckpoint checkpoint = element as RewindCheckpoint;
            checkpoint.OnPlayerEnter();
        }

        private void OnTriggerEnter_SlowdownCheckpoint(Visitable element, Visitor visitor)
        {
            SlowdownCheckpoint checkpoint = element as SlowdownCheckpoint;
            checkpoint.OnPlayerEnter();
        }

        private void OnTriggerEnter_Splitter(Visitable element, Visitor visitor)
        {
            SonicDash.Objects.Splitter splitter = element as SonicDash.Objects.Splitter;
            // The pending lane switch is cancelled first so the splitter's lane is the one
            // applied.
            m_character.TrackRunner.CancelSwitch();
            m_character.TrackRunner.ForceMoveToLane(splitter.LaneToGo);
        }

        private void OnTriggerEnter_Obstacle(Visitable element, Visitor visitor)
        {
            ObstacleCollision obstacle = element as ObstacleCollision;

            // Reading the name requires the obstacle to have a parent transform, or this throws
            // before any check.
            Analytics.Telemetry.SetLastCollidedHazard(obstacle.transform.parent.name);

            // Without input, obstacles are ignored entirely, though the hazard is still recorded
            // above.
            if (!m_character.EnableInput)
            {
                return;
            }

            if (m_character.Invincibility.Invincible || m_character.IsDebugInvincible())
            {
                return;
            }

            // In this branch the shield breaks unless a TrackObstacle parent exists and its type
            // is protected. For example, dashing with a shield into a protected obstacle keeps the
            // shield and destroys the obstacle. Obstacles without a TrackObstacle parent are not
            // destroyed here.
            if (Gameplay.Dashing.Instance.IsDashing || m_character.IsInShieldMode())
            {
                m_character.AnimationController.TriggerSmashModeKill();
                TrackObstacle trackObstacle = obstacle.gameObject.GetComponentInParent<TrackObstacle>();
                if (m_character.IsInShieldMode())
                {
                    if (trackObstacle == null || !m_character.ProtectedAgainst(trackObstacle.m_type))
                    {
                        m_character.BreakShield();
                    }
                }
                if (trackObstacle != null)
                {
                    trackObstacle.Kill();
                    if (trackObstacle.m_type == TrackObstacle.Type.Mine)
                    {
                        m_character.AnimationController.TriggerKillMine();
                    }
                }
            }
            else if (obstacle.Type == ObstacleCollision.Density.Hard)
            {
                // A hard collision is forwarded only while alive, with the collider that was just
                // entered.
                if (m_character.IsAlive)
                {
                    TrackCollisionController.CollisionData data;
                    data.m_result = TrackCollisionController.Result.Hard;
                    data.m_collider = m_collisionVisitor.Collider;
                    m_character.MainTrackMovementController.OnCollisionEnter(data);
                }
            }
            else if (obstacle.Type == ObstacleCollision.Density.Soft)
            {
                // A soft hit is taken unless the character is protected against this obstacle
                // type. Mines are destroyed either way, while other soft obstacles remain.
                TrackObstacle trackObstacle = obstacle.gameObject.GetComponentInParent<TrackObstacle>();
                if (trackObstacle == null || !m_character.ProtectedAgainst(trackObstacle.m_type))
                {
                    m_character.TakeSoftHit(true);
                }
                if (trackObstacle != null && trackObstacle.m_type == TrackObstacle.Type.Mine)
                {
                    trackObstacle.Kill();
                    m_character.AnimationController.TriggerKillMine();
                }
            }
        }

        void TriggerKillPFXOfRightEnemy(Enemy enemy)
        {
            // Kinds not listed here get no kill effect.
            switch (enemy.m_kind)
            {
                case Enemy.Kind.MotoBug:
                    m_character.AnimationController.TriggerKillMotoBug();
                    break;
                case Enemy.Kind.Crab:
                    m_character.AnimationController.TriggerKillCrab();
                    break;       
                case Enemy.Kind.Bee:
                case Enemy.Kind.BeeWithAttack:
                    m_character.AnimationController.TriggerKillBee();
                    break;
            }
        }

        private void OnTriggerEnter_EnemyAttack(Visitable element, Visitor visitor)
        {
            SonicDash.Objects.EnemyAttack enemyAttack = element as SonicDash.Objects.EnemyAttack;

            Analytics.Telemetry.SetLastCollidedHazard( "EnemyAttack" );

            // Collision with obstacles is ignored while the player is dead.
            if (m_character.MainTrackMovementController.IsRewinding() || m_character.MainTrackMovementController.IsResurrecting())
            {
                return;
            }

            // The attack is always destroyed once the rewind and resurrect check passes, even when
            // the character is invincible.
            enemyAttack.Kill();
            m_character.AnimationController.TriggerKillBeeAttack();

            // A soft hit needs all of these: no debug invincibility, no timed invincibility, no
            // smash mode, no dashing and no BuzzBomber protection. Shield mode is not among these
            // checks.
            if (false == m_character.IsDebugInvincible() && false == m_character.Invincibility.Invincible && false == m_character.IsInSmashMode() && false == Gameplay.Dashing.Instance.IsDashing && !m_character.ProtectedAgainst(ProtectionAbility.ThreatType.BuzzBomber))
            {
                m_character.TakeSoftHit(true);
            }
        }
    }
}
