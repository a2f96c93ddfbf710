/*
 * On enable, fills a pause-screen panel from the events controller's last active event: its title,
 * its time left, and then either the ranking panel or the progress panel, depending on the event's
 * classification, hiding the other. For progress events, SetupProgressPrizeBoxes shows the next
 * unclaimed reward and the last claimed one. For ranking events, DoRankingEventContainer decides
 * which leaderboard rows fill the above, player and below slots, either as posted or relabelled
 * around an estimated rank, and shows a next-reward row for ranks past 2. A serialized reference
 * left null is skipped by each check that reads it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.UI {
    public class PauseScreenEventInfo : MonoBehaviour
    {
        [SerializeField] private GameObject m_label;
        [SerializeField] private GameObject m_timeLeft;
        [SerializeField] private GameObject m_scrollPanel;
        [SerializeField] private GameObject m_progress;
        [SerializeField] private GameObject m_ranking;
        [SerializeField] private float m_awardGap = 32f;
        /// <summary>
        /// Prize boxes expected to carry an EventPrizebox: next shows the first unclaimed progress
        /// reward, and current shows the last claimed one.
        /// </summary>
        [SerializeField] private GameObject m_currentProgressPrizeBox;
        [SerializeField] private GameObject m_nextProgressPrizeBox;
        /// <summary>
        /// Row that shows the leaderboard entry for the next better reward tier, with
        /// m_promotionDivider shown alongside it.
        /// </summary>
        [SerializeField] private GameObject m_nextRewardPlayerRankingEntry;
        /// <summary>
        /// The above, player and below row slots; the local promote value in
        /// DoRankingEventContainer says which one holds the player.
        /// </summary>
        [SerializeField] private GameObject m_playerAboveRankingEntry;
        [SerializeField] private GameObject m_playerRankingEntry;
        [SerializeField] private GameObject m_playerBelowRankingEntry;
        [SerializeField] private GameObject m_promotionDivider;
        /// <summary>
        /// Set from the event's Info only when the ranking panel is present.
        /// </summary>
        [SerializeField] private Text m_rankingInfoText;

        // Property accessors (in case we want to dynamically re-wire on OnEnable)
        public GameObject Progress{
            get { return m_progress;}
            set { m_progress = value; }
        }
        public GameObject Ranking { 
            get { return m_ranking; } 
            set { m_ranking = value; } 
        }
        
        public GameObject ScrollPanel
        {
            get { return m_scrollPanel; }
            set { m_scrollPanel = value; }
        }

        public float AwardGap
        {
            get { return m_awardGap; }
            set { m_awardGap = value; }
        }

        public GameObject Label
        {
            get { return m_label; }
            set { m_label = value; }
        }

        public GameObject TimeLeft
        {
            get { return m_timeLeft; }
            set { m_timeLeft = value; }
        }

        /// <summary>
        /// Runs on each enable, so the panel is rebuilt from the current event every time the pause
        /// screen appears. With no last active event, nothing is touched and earlier content stays.
        /// </summary>
        public void OnEnable()
        {
            SonicDash.Events.Event currentEvent = MonoSingleton<SonicDash.Events.EventsController>.Instance.LastActiveEvent;
            if (currentEvent != null)
            {
                if (m_label != null)
                    Content.EventInfo.SetText(m_label, currentEvent.Title);

                if (m_timeLeft != null)
                    Content.EventInfo.SetText(m_timeLeft, currentEvent.TimeLeft());

                if (currentEvent.EventClassification == SonicDash.Events.EventDefinition.Classification.Ranking)
                {
                    // ranking event
                    if(m_ranking != null)
                    {
                        m_ranking.SetActive(true);

                        DoRankingEventContainer(currentEvent, false);

                        // update the event info text
                        if (m_rankingInfoText != null)
                        {
                            m_rankingInfoText.text = currentEvent.Info;
                        }
                    }

                    if (m_progress != null)
                    {
                        m_progress.SetActive(false);
                    }
                }
                else
                {
                    // progress event
                    if (m_progress != null)
                    {
                        m_progress.SetActive(true);

                        SetupProgressPrizeBoxes(currentEvent);

                        // An EventProgress on the progress panel, if present, is refreshed after
                        // the prize boxes are set.
                        Content.EventProgress progress = m_progress.GetComponent<Content.EventProgress>();
                        if (progress != null)
                            progress.Refresh();
                    }

                    if (m_ranking != null)
                    {
                        m_ranking.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the first unclaimed progress reward with a linear scan, and takes the reward
        /// before it as the last claimed one. Prize boxes are given a reversed index, count - 1 -
        /// index.
        /// </summary>
        private void SetupProgressPrizeBoxes(SonicDash.Events.Event theEvent)
        {
            // A -1 sentinel. When the next box or its EventPrizebox is missing, the scan never
            // runs, index drops to -2 below, and the current box is hidden even if rewards were
            // claimed.
            int index = -1;

            // setup our next score
            if (m_nextProgressPrizeBox != null)
            {
                Content.EventPrizebox box = m_nextProgressPrizeBox.GetComponent<Content.EventPrizebox>();
                if (box != null)
                {
                    for (index = 0; index < theEvent.GetNumProgressRewards(); index++)
                    {
                        if (!theEvent.IsProgressRewardAwarded(index))
                        {
                            // Example: with 4 rewards and 0 and 1 awarded, the scan stops at index
                            // 2, so this box gets prize 4 - 1 - 2 = 1.
                            box.SetPrize(theEvent.GetNumProgressRewards() - 1 - index);
                            m_nextProgressPrizeBox.SetActive(true);
                            break;
                        }
                    }

                    // Reached only when the scan ran to the end: if every reward is awarded, or
                    // there are zero rewards, index is left equal to the count.
                    if (index >= theEvent.GetNumProgressRewards())
                    {
                        //has achieved all available prizes
                        m_nextProgressPrizeBox.SetActive(false);
                    }
                }
            }

            // now subtract one from the index which should
            // represent the LAST reward that the player has
            // achieved
            index--;


            // hide or show the current score box based on 
            // whatever we set active above
            if (m_currentProgressPrizeBox != null)
            {
                // Continuing the example, index 1 gives prize 2 here. With all 4 awarded, index 3
                // gives prize 0; with none awarded, index is -1 and the box is hidden.
                if (index >= 0)
                {
                    m_currentProgressPrizeBox.SetActive(true);

                    Content.EventPrizebox box = m_currentProgressPrizeBox.GetComponent<Content.EventPrizebox>();
                    if (box != null)
                    {
                        box.SetPrize(theEvent.GetNumProgressRewards() - 1 - index);
                    }
                }
                else
                {
                    m_currentProgressPrizeBox.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Chooses a leaderboard row, and possibly a faked rank, for each of the three row slots,
        /// then the next-reward row. playerRank from LocalPlayerRanking is 1-based, with 0 meaning
        /// not on the leaderboard, while the row indexes given to the pickers are 0-based, so rank
        /// r is row r - 1.
        /// </summary>
        private void DoRankingEventContainer(SonicDash.Events.Event theEvent, bool refresh)
        {
            int playerRank;
            int numRankings;

            // get the players rank and num rankings returned
            theEvent.LocalPlayerRanking(out playerRank, out numRankings);

            // calculate our estimated rank
            int estimatedRank = 0;
            // A ranked player gets an estimated rank only when current progress beats the score on
            // their own row, playerRank - 1; an unranked player is always estimated. An
            // estimatedRank of 0 means the rows are shown as posted.
            if (playerRank > 0)
            {
				long progress = theEvent.Progress;
                long scoreAtEndPlayerRank = theEvent.GetUserScore(playerRank - 1);
                if (progress > scoreAtEndPlayerRank)
                {
                    estimatedRank = theEvent.EstimateRank(theEvent.Progress);
                }
            }
            else
            {
                estimatedRank = theEvent.EstimateRank(theEvent.Progress);
            }

            // setup the event positioning for each rank entry
            int promote = 2;
            int aboveRankIndex = playerRank - 2;
            if (playerRank == 1)
            {
                // top rank
                aboveRankIndex = playerRank - 1;
                // The top rank uses rows 0, 1 and 2, with the player's own row in the first slot.
                promote = 1;
            }
            else if (playerRank >= (numRankings - 1))
            {
                // near the bottom
                aboveRankIndex = playerRank - 3;
                // Near the bottom, playerRank 19 of 20 uses rows 16, 17 and 18, so the player's
                // row comes last. The branches are tested in order, so with numRankings of 1 or
                // less an unranked player (0) lands here rather than in the unranked branch.
                promote = 3;
            }
            else if (playerRank == 0)
            {
                // not on leaderboad
                aboveRankIndex = 0;
                // Unranked: the first three rows, with no slot marked as the player.
                promote = -1;
            }

            int playerRankIndex = aboveRankIndex + 1; ;
            int belowRankIndex = playerRankIndex + 1;

            // A positive estimate replaces the layout. The player is drawn as a faked entry at the
            // estimated rank, and the nearby real rows are given shifted rank numbers; the
            // player's stale posted row is skipped when it would appear.
            if (estimatedRank > 0)
            {
                // we haven't posted a score don't show the score since it's out of 
                // place even though we will still fill in everything else
                if (estimatedRank == 1)
                {
                    // top rank
                    promote = 1;

                    aboveRankIndex = -1;
                    playerRankIndex = 0;
                    // Example, posted rank 2 and estimate 1: the player slot gets row 0 and the
                    // below slot's row 1 is bumped to 2, because row 1 is the player's old entry.
                    // The above slot then fakes rank 1 with row -1, and rows 0 and 2 are passed
                    // ranks 2 and 3.
                    if (playerRank == playerRankIndex + 1)
                        playerRankIndex++;
                    belowRankIndex = playerRankIndex + 1;
                    if (playerRank == belowRankIndex + 1)
                        belowRankIndex++;
                }
                else if (estimatedRank >= numRankings)
                {
                    // near the bottom
                    promote = 3;
                    // Example, 20 rows and estimate 25: rows 18 and 19 are passed ranks 23 and 24,
                    // and the below slot fakes rank 25 with row -1.
                    aboveRankIndex = numRankings - 2;
                    playerRankIndex = numRankings - 1;
                    belowRankIndex = -1;
                }
                else
                {
                    // somewhere in the middle
                    promote = 2;
                    // Example, estimate 5: the above slot passes row 3 as rank 4, the player slot
                    // fakes rank 5 with row -1, and the below slot passes row 4 as rank 6, or row
                    // 5 when row 4 is the player's posted entry (playerRank 5).
                    aboveRankIndex = estimatedRank - 2;
                    playerRankIndex = -1;
                    belowRankIndex = estimatedRank - 1;
                    if(playerRank == belowRankIndex + 1)
                        belowRankIndex++;
                }
            }

            // setup above position
            if (m_playerAboveRankingEntry != null)
            {
                // Each slot is hidden when its row is past the end of the leaderboard, or when its
                // row is negative, unless it is the slot holding the player, whose faked entry may
                // use row -1.
                if (aboveRankIndex < numRankings)
                {
                    // check if we should show the above rank.
                    if (aboveRankIndex < 0 && promote != 1)
                    {
                        m_playerAboveRankingEntry.SetActive(false);
                    }
                    else
                    {
                        m_playerAboveRankingEntry.SetActive(true);
                        Content.RankingEventEntryPicker picker = m_playerAboveRankingEntry.GetComponent<Content.RankingEventEntryPicker>();
                        if (picker != null)
                        {
                            // if we need to fake our entry
                            if (estimatedRank > 0)
                            {
                                if (promote == 1)
                                {
                                    picker.FakeEntry(theEvent, 1, aboveRankIndex);
                                }
                                else if (promote == 3)
                                {
                                    picker.FakeEntry(theEvent, estimatedRank - 2, aboveRankIndex);
                                }
                                else
                                {
                                    picker.FakeEntry(theEvent, estimatedRank - 1, aboveRankIndex);
                                }
                            }
                            else
                            {
                                // Without an estimate, the real leaderboard row is shown as
                                // posted.
                                picker.setup(theEvent, aboveRankIndex);
                            }
                        }
                    }
                }
                else
                {
                    m_playerAboveRankingEntry.SetActive(false);
                }
            }

            if (m_playerRankingEntry != null)
            {
                if (playerRankIndex < numRankings)
                {
                    // check if we should show the player rank.
                    if (playerRankIndex < 0 && promote != 2)
                    {
                        m_playerRankingEntry.SetActive(false);
                    }
                    else
                    {
                        m_playerRankingEntry.SetActive(true);
                        Content.RankingEventEntryPicker picker = m_playerRankingEntry.GetComponent<Content.RankingEventEntryPicker>();
                        if (picker != null)
                        {
                            // if we need to fake our entry
                            if (estimatedRank > 0)
                            {
                                if (promote == 2)
                                {
                                    picker.FakeEntry(theEvent, estimatedRank, playerRankIndex);
                                }
                                else if (promote == 1)
                                {
                                    picker.FakeEntry(theEvent, estimatedRank + 1, playerRankIndex);
                                }
                                else
                                {
                                    picker.FakeEntry(theEvent, estimatedRank - 1, playerRankIndex);
                                }
                            }
                            else
                            {
                                picker.setup(theEvent, playerRankIndex);
                            }
                        }
                    }
                }
                else
                {
                    m_playerRankingEntry.SetActive(false);
                }
            }

            if (m_playerBelowRankingEntry != null)
            {
                if (belowRankIndex < numRankings)
                {
                    // check if we should show the below rank.
                    if (belowRankIndex < 0 && promote != 3)
                    {
                        m_playerBelowRankingEntry.SetActive(false);
                    }
                    else
                    {
                        m_playerBelowRankingEntry.SetActive(true);
                        Content.RankingEventEntryPicker picker = m_playerBelowRankingEntry.GetComponent<Content.RankingEventEntryPicker>();
                        if (picker != null)
                        {
                            // if we need to fake our entry
                            if (estimatedRank > 0)
                            {
                                if (promote == 3)
                                {
                                    picker.FakeEntry(theEvent, estimatedRank, belowRankIndex);
                                }
                                else
                                {
                                    picker.FakeEntry(theEvent, promote == 1 ? estimatedRank + 2 : estimatedRank + 1, belowRankIndex);
                                }
                            }
                            else
                            {
                                picker.setup(theEvent, belowRankIndex);
                            }
                        }
                    }
                }
                else
                {
                    m_playerBelowRankingEntry.SetActive(false);
                }
            }

            // The estimate takes precedence over the posted rank. Ranks 1 and 2, and an unranked
            // player with no estimate (0), hide the next-reward row and the divider.
            int rankToDisplay = estimatedRank > 0 ? estimatedRank : playerRank;
            if (rankToDisplay > 2)
            {
                if (m_nextRewardPlayerRankingEntry != null)
                {
                    m_nextRewardPlayerRankingEntry.SetActive(true);
                    Content.RankingEventEntryPicker picker = m_nextRewardPlayerRankingEntry.GetComponent<Content.RankingEventEntryPicker>();
                    if (picker != null)
                    {
                        // Looks up the player's reward tier. A positive result n shows the row at
                        // index Threshold - 1 of ranking reward n - 1, the last rank of the next
                        // better tier; otherwise the first row is shown.
                        int nextReward = theEvent.CalcRewardIndexFromRank(rankToDisplay);
                        if (nextReward > 0)
                        {
                            SonicDash.Events.EventReward reward = theEvent.GetRankingReward(nextReward - 1);
                            int prevRank = reward.Threshold - 1;

                            picker.setup(theEvent, prevRank);
                        }
                        else
                        {
                            // A reward index of 0 or less falls back to row 0, the top of the
                            // leaderboard.
                            picker.setup(theEvent, 0);
                        }
                    }
                }
                if (m_promotionDivider != null)
                {
                    m_promotionDivider.SetActive(true);
                }
            }
            else
            {
                // player is in top two and gets no awards
                if (m_nextRewardPlayerRankingEntry != null)
                {
                    m_nextRewardPlayerRankingEntry.SetActive(false);
                }
                if (m_promotionDivider != null)
                {
                    m_promotionDivider.SetActive(false);
                }
            }
        }

    }
}
