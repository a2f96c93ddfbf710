/*
 * Counts the enemies and obstacles a character passes, for player stats. A trigger sphere is kept
 * each frame at the track runner's height plus the sphere's radius. When a collider leaves the
 * sphere, the exit is checked: this controller's character must be the team's current one, must
 * have input enabled, and must not be debug-invincible. If all three hold, a visitor dispatches on
 * the collider's Visitable component and increases the JumpedEnemy or JumpedObstacle stat by one.
 */
using UnityEngine;

namespace SonicDash.Player.Components
{
    public class JumpDetectionController : MonoBehaviour
    {
        public SphereCollider m_collider;

        Character m_character;
        JumpDetectionController.JumpDetectionVisitor m_nearVisitor;

        /// <summary>
        /// Cached in Start so that Update can lift the sphere by its radius. Later changes to the
        /// radius are not picked up.
        /// </summary>
        private float m_radius;

        private void Start()
        {
            m_character = GetComponentInParent<Character>();

            m_nearVisitor = new JumpDetectionController.JumpDetectionVisitor();
            // Enemy elements map to the enemy stat and ObstacleCollision elements to the obstacle
            // stat.
            m_nearVisitor.AddVisitor(typeof(Objects.Enemy), new Utils.Visitor.VisitDelegate(OnTriggerEnter_JumpEnemy));
            m_nearVisitor.AddVisitor(typeof(ObstacleCollision), new Utils.Visitor.VisitDelegate(OnTriggerEnter_JumpObstacle));

            // Read from this object's own SphereCollider, which must exist or Start throws.
            SphereCollider sphereCollider = GetComponent<SphereCollider>();
            this.m_radius = sphereCollider.radius;
        }

        private void Update()
        {
            // Only y is changed. For example, with a radius of 0.5 and a runner y of 2, the centre
            // sits at 2.5, so the bottom of the sphere rests on the track height.
            this.transform.position = new Vector3(this.transform.position.x, m_character.MainTrackMovementController.TrackRunner.Position.y + this.m_radius, this.transform.position.z);
        }

        private void OnTriggerExit(Collider collider)
        {
            // If there is no current character or it is not ours, then nothing is going to work.
            if (MonoSingleton<Team>.Instance.CurrentCharacter == null || this.m_character != MonoSingleton<Team>.Instance.CurrentCharacter)
            {
                // This is not our object!!
                return;
            }

            // Exits that happen while input is disabled or under debug invincibility are not
            // counted.
            if (!this.m_character.EnableInput || this.m_character.IsDebugInvincible())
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

        // ********************
        // Visit methods
        void OnTriggerEnter_JumpEnemy(Utils.Visitable element, Utils.Visitor visitor)
        {
            // Despite the OnTriggerEnter_ prefix, this is reached only from OnTriggerExit through
            // the visitor.
            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.JumpedEnemy, 1L);
        }

        void OnTriggerEnter_JumpObstacle(Utils.Visitable element, Utils.Visitor visitor)
        {
            PlayerStats.Instance.IncreaseStatBy(PlayerStats.GenericStat.JumpedObstacle, 1L);
        }

        // Internal Classes
        private class JumpDetectionVisitor : Utils.Visitor
        {
            public Collider Collider { get; set; }
        }
    }
}
