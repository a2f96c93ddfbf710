/*
 * Awards near-miss score and stats when an enemy, obstacle or enemy attack leaves the character's
 * box trigger. SetShapeRunning or SetShapeRolling sizes the box. OnTriggerExit ignores the exit
 * unless it belongs to the current team character. It also ignores exits while input is off, the
 * character is jumping, invincible, dead or debug-invincible, the collider is inactive, or the
 * cooldown is running. A successful visit scores once and sets a cooldown taken from the current
 * character, which Update counts down to zero.
 */
using UnityEngine;

namespace SonicDash.Player.Components
{
    public class NearMissController : MonoBehaviour
    {
        [SerializeField]
        private BoxCollider m_collider;

        /// <summary>
        /// Both sizes default to zero vectors. ShapeColliderAs applies whatever the inspector
        /// holds.
        /// </summary>
        [SerializeField]
        private Vector3 m_sizeRunning = new Vector3(0.0f, 0.0f, 0.0f);

        [SerializeField]
        private Vector3 m_sizeRolling = new Vector3(0.0f, 0.0f, 0.0f);

        private Character m_character;
        private NearMissController.NearMissVisitor m_nearVisitor;
        /// <summary>
        /// A reused scratch centre. Its x stays 0 because only y and z are ever written.
        /// </summary>
        private Vector3 m_center = new Vector3();

        // Cooldown between near misses
        private float m_timer = 0.0f;

        public void SetShapeRunning()
        {
            ShapeColliderAs(m_sizeRunning);
        }

        public void SetShapeRolling()
        {
            ShapeColliderAs(m_sizeRolling);
        }

        private void Start()
        { 
            m_character = GetComponentInParent<Character>();

            // Starts in the running shape. Callers switch shapes with SetShapeRolling or
            // SetShapeRunning.
            SetShapeRunning();

            m_nearVisitor = new NearMissController.NearMissVisitor();
            m_nearVisitor.AddVisitor(typeof(Objects.Enemy), new Utils.Visitor.VisitDelegate(OnTriggerEnter_IsMiss));
            m_nearVisitor.AddVisitor(typeof(ObstacleCollision), new Utils.Visitor.VisitDelegate(OnTriggerEnter_IsMiss));
            // All three types share one handler, so each of them counts as a single near miss.
            m_nearVisitor.AddVisitor(typeof(SonicDash.Objects.EnemyAttack), new Utils.Visitor.VisitDelegate(OnTriggerEnter_IsMiss));
        }

        private void Update()
        {
            // Counts down by frame time and clamps at zero. For example, with 0.3 left and a 0.5
            // frame, the timer reaches -0.2 and is then set to 0.
            if (m_timer > 0.0f)
            {
                m_timer -= Time.deltaTime;
            }

            if (m_timer < 0.0f)
            {
                m_timer = 0.0f;
            }
        }

        private void OnTriggerExit(Collider collider)
        {
            // If there is no current character or it is not ours, then nothing is going to work.
            if (MonoSingleton<Team>.Instance.CurrentCharacter == null || this.m_character != MonoSingleton<Team>.Instance.CurrentCharacter)
            {
                // This is not our object!!
                return;
            }

            // Characters that are jumping, invincible or dead get no near miss.
            if (!this.m_character.EnableInput || this.m_character.IsDebugInvincible() || this.m_character.MainTrackMovementController.IsJumping || this.m_character.Invincibility.Invincible || this.m_character.MainTrackMovementController.IsDeadState)
            {
                return;
            }

            // If it's not active, we will ignore it as well.
            if (!collider.gameObject.activeSelf)
            {
                return;
            }

            // Check cooldown
            if (m_timer > 0.0f)
            {
                return;
            }

            Utils.Visitable visitable = collider.gameObject.GetComponent(typeof(Utils.Visitable)) as Utils.Visitable;
            if (visitable != null)
            {
                this.m_nearVisitor.Collider = collider;
                visitable.Accept(this.m_nearVisitor);
            }
        }

        /// <summary>
        /// Anchors the box so it extends upward and forward from the pivot. For example, size (1,
        /// 2, 4) gives centre (0, 1, 2), so the box spans y 0 to 2 and z 0 to 4.
        /// </summary>
        private void ShapeColliderAs(Vector3 size)
        {
            // MODIFY SIZE
            m_collider.size = size;

            // Modify the center as well.
            m_center.y = size.y * 0.5f;
            m_center.z = size.z * 0.5f;
            m_collider.center = m_center;
        }

        // ********************
        // Visit methods
        void OnTriggerEnter_IsMiss(Utils.Visitable element, Utils.Visitor visitor)
        {
            // Adds one near-miss score unit and one stat. It then starts a cooldown whose length
            // comes from the team's current character, which OnTriggerExit has already confirmed
            // is this controller's character. Further exits are ignored until Update runs the
            // cooldown down.
            Gameplay.Scoring.Instance.AddScore(Gameplay.Scoring.ScoreCriteria.NearMiss, 1.0f);

            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.NearMiss, 1L);

            // Set timer
            m_timer = MonoSingleton<Team>.Instance.CurrentCharacter.CooldownTimeBetweenNearMisses;
        }

        // Internal Classes
        private class NearMissVisitor : Utils.Visitor 
        {
            public Collider Collider { get; set; }
        }
    }
}
