/*
 * Shows one leaderboard row of a ranking event. It switches among four layout objects, normal or
 * promotion crossed with other player or local player, and forwards the event, rank and fake rank
 * to the RankingEventEntry on the chosen one. setup, FakeEntry and NewEntry store the event and
 * ranks. Update then re-runs the choice every frame, so the row follows changes in promotion rank
 * or in which player holds the index.
 */
using UnityEngine;
using SonicDash.Events;
using SonicDash.UI.Content;
using Event = SonicDash.Events.Event;

namespace SonicDash.UI.Content
{
    public class RankingEventEntryPicker : MonoBehaviour 
    {
        Event           m_rankingEvent = null;
        /// <summary>
        /// The layout last chosen by PickLayout. It stays null until a matching layout is assigned
        /// and chosen.
        /// </summary>
        GameObject      m_activeLayout = null;
        /// <summary>
        /// -1 until set. In a non-global event, a negative value makes the row count as the local
        /// player.
        /// </summary>
        int             m_leaderboardIndex = -1;
        /// <summary>
        /// Rank handed to RankingEventEntry alongside the real index. setup resets it to 0 and
        /// FakeEntry sets it.
        /// </summary>
        int             m_fakeRank = -1; 

        [SerializeField]
        private GameObject m_normalLayout = null;
        
        [SerializeField]
        private GameObject m_promotionLayout = null;

        [SerializeField]
        private GameObject m_normalPlayerLayout = null;
        
        [SerializeField]
        private GameObject m_promotionPlayerLayout = null;
        
        public int LeaderboardIndex
        {
            get { return m_leaderboardIndex; }
        }

        public void setup(Event rankingEvent, int index)
        {
            m_leaderboardIndex = index;
            m_fakeRank = 0;
            m_rankingEvent  = rankingEvent;
         
            RefreshLayout();
        }

        void Update()
        {
            RefreshLayout();
        }

        /// <summary>
        /// Shows the row for leaderboard index realRank while passing rank through as the fake
        /// rank.
        /// </summary>
        public void FakeEntry(Event rankingEvent, int rank, int realRank)
        {
            m_rankingEvent = rankingEvent;
            m_leaderboardIndex = realRank;
            m_fakeRank = rank;
            RefreshLayout();
        }

        /// <summary>
        /// Sets up as usual, then collapses the row to zero height and hides its layout. The next
        /// Update re-activates the chosen layout but leaves the scale at zero.
        /// </summary>
        public void NewEntry(Event rankingEvent, int index)
        {
            setup(rankingEvent, index);
            transform.localScale = new Vector3(1.0f,0.0f,1.0f);
            m_activeLayout.SetActive(false);
        }

        void RefreshLayout()
        {
            bool isPlayer = false;
            int rank = m_leaderboardIndex;

            // Global events decide by the rank's segment. Other events compare the stored player
            // id with the local player's id, and a negative index skips the lookup and counts as
            // the player.
            if (m_rankingEvent.EventClassification == EventDefinition.Classification.Global)
            {
                isPlayer = m_rankingEvent.IsPlayerSegment(rank);
            }
            else if (m_leaderboardIndex >= 0)
            {
                isPlayer = m_rankingEvent.GetPlayerId(rank) == ServerDispatch.SafeLocalPlayerID;
            }
            else
            {
                // Always count as player as it's only the fake entry.
                isPlayer = true;
            }

            PickLayout(rank, isPlayer);

            if (m_activeLayout != null)
            {
                RankingEventEntry rankingEventEntry = m_activeLayout.GetComponent<RankingEventEntry>();
                if (rankingEventEntry != null)
                {
                    rankingEventEntry.RefreshLayout(m_rankingEvent, rank, m_fakeRank);
                }
            }
        }

        void PickLayout(int rank, bool isPlayer)
        {
            // Indices strictly below the promotion rank use the promotion layouts. With a
            // promotion rank of 3, indices 0 to 2 get them and 3 gets a normal one; a negative
            // index always does when the promotion rank is positive.
            int promotionRank = m_rankingEvent.GetPromotionRank();

            if (rank < promotionRank)
            {
                if (m_normalLayout != null)
                {
                    m_normalLayout.SetActive(false);
                }

                if (m_normalPlayerLayout != null)
                {
                    m_normalPlayerLayout.SetActive(false);
                }

                // The matching pair has one member switched on, chosen by isPlayer, while the
                // other pair is switched off. An unassigned layout is skipped, and m_activeLayout
                // then keeps its previous value.
                if (m_promotionLayout != null)
                {
                    m_promotionLayout.SetActive(!isPlayer);
                    if (!isPlayer)
                    {
                        m_activeLayout = m_promotionLayout;
                    }
                }

                if (m_promotionPlayerLayout != null)
                {
                    m_promotionPlayerLayout.SetActive(isPlayer);
                    if (isPlayer)
                    {
                        m_activeLayout = m_promotionPlayerLayout;
                    }
                }
            }
            else
            {
                if (m_promotionLayout != null)
                {
                    m_promotionLayout.SetActive(false);
                }

                if (m_promotionPlayerLayout != null)
                {
                    m_promotionPlayerLayout.SetActive(false);
                }

                if (m_normalLayout != null)
                {
                    m_normalLayout.SetActive(!isPlayer);
                    if (!isPlayer)
                    {
                        m_activeLayout = m_normalLayout;
                    }
                }

                if (m_normalPlayerLayout != null)
                {
                    m_normalPlayerLayout.SetActive(isPlayer);
                    if (isPlayer)
                    {
                        m_activeLayout = m_normalPlayerLayout;
                    }
                }
            }
        }

    }
}
