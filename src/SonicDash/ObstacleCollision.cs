using UnityEngine;
using SonicDash.Utils;

namespace SonicDash
{
    /// <summary>
    /// Collider part of an obstacle: a Hard one stops the runner, a Soft one only hits it.
    /// </summary>
    public class ObstacleCollision : MonoBehaviour, Visitable
    {
        public enum Density
        {
            Hard,
            Soft
        }

        [SerializeField]
        private Density m_density = Density.Hard;

        public Density Type
        {
            get { return m_density; }
        }

        public void Accept(Visitor visitor)
        {
            visitor.Visit<ObstacleCollision>(this);
        }
    }
}
