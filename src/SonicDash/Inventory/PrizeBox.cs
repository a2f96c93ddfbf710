using System.Collections.Generic;
using Lorsalio.Localisation;
using UnityEngine;

namespace SonicDash.Inventory
{
    /// <summary>
    /// A prize box under the PrizeBoxManager. Each child object is one prize set: the Reward
    /// components on it are awarded together when the set is rolled.
    /// </summary>
    public class PrizeBox : MonoBehaviour
    {
        [SerializeField]
        private string m_productId;

        [SerializeField]
        private LanguageStringIdentifier m_stringID;

        [SerializeField]
        private Sprite m_boxSprite;

        private List<Reward[]> m_prizeSets = new List<Reward[]>();

        public string ProductId { get { return m_productId; } }
        public LanguageStringIdentifier StringID { get { return m_stringID; } }
        public Sprite BoxSprite { get { return m_boxSprite; } }

        /// <summary>
        /// Gathers the prize sets from the children.
        /// </summary>
        public void SetupBox()
        {
            m_prizeSets.Clear();
            foreach (Transform child in transform)
            {
                Reward[] rewards = child.GetComponents<Reward>();
                if (rewards.Length > 0)
                {
                    m_prizeSets.Add(rewards);
                }
            }
        }

        /// <summary>
        /// One of the prize sets, each as likely; null for a box with none.
        /// </summary>
        public Reward[] GetRandomPrizeSet()
        {
            if (m_prizeSets.Count == 0)
            {
                return null;
            }

            return m_prizeSets[Random.Range(0, m_prizeSets.Count)];
        }
    }
}
