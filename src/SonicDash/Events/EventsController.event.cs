/*
 * Keeps the shared m_events list in step with the server and with saved data. Definition updates
 * add, update, remove and sort events. Data updates apply progress and leaderboards, close events
 * and set m_refreshNotifications for Update to rebuild notifications. Inbox messages attach
 * rewards and promotions, and m_processedMessages records the handled ones so they are not handled
 * twice. Data and messages look events up by id and skip unknown ids, so an event must exist
 * through definitions or loading before either can affect it. Saving and loading round-trip the
 * events and processed message ids, and banner and rank sprites load in coroutines.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using SonicDash.UI;
using SonicDash.Analytics;
using SonicDash.UI.Content;

namespace SonicDash.Events
{
    public partial class EventsController : MonoSingleton<EventsController>
    {
        /// <summary>
        /// Processed when HLEvents fire
        /// </summary>
        private void Event_StartRunning()
        {
            // Clears the last-ended run, so GetLastEventRun and GetEvent with a negative index
            // return null until a run ends again.
            m_eventRunEnded = null;
        }


        private void Event_EventDefinitionsUpdated()
        {
            // The count starts again from zero, so GetNewEventCount reports only the events added
            // by this update.
            m_newEvents = 0;
            List<EventDefinition> serverEvents = MonoSingleton<ServerDispatchEvents>.Instance.EventDefinitions;

            // Merges server definitions by EventId: unknown ids become new events and known ids
            // have their definition replaced; either way the banner image is reloaded.
            for (int evt = 0; evt < serverEvents.Count; evt++)
            {
                // Invalid definitions are skipped here but still count as present in the removal
                // pass below, so an existing event with an invalid definition is kept unchanged.
                if (serverEvents[evt].IsValid == true)
                {
                    Event theEvent = FindEvent(serverEvents[evt].EventId);
                    if (theEvent == null)
                    {
                        //New event
                        Event newEvent = new Event(serverEvents[evt]);
                        LoadEventBannerImage(newEvent);
                        m_events.Add(newEvent);
                        m_newEvents++;
                    }
                    else
                    {
                        //existing event
                        theEvent.UpdateDefinition(serverEvents[evt]);
                        LoadEventBannerImage(theEvent);
                    }
                }
            }

            //Remove events that no longer exist.
            List<Event> eventsToRemove = new List<Event>();
            // Removal is collected first and applied afterwards so m_events is not changed while
            // it is being indexed.
            for (int evt = 0; evt < m_events.Count; evt++)
            {
                int checkEventId = m_events[evt].EventId;
                // An event is dropped only when no server definition has its id, valid or not.
                if (serverEvents.Find(eventDef => eventDef.EventId == checkEventId) == null)
                {
                    eventsToRemove.Add(m_events[evt]);
                }
            }

            for (int evt = 0; evt < eventsToRemove.Count; evt++)
            {
                m_events.Remove(eventsToRemove[evt]);
            }

            //Resort out event array to get the correct order of events
            SortEvents();
        }


        /// <summary>
        /// Event fired when SDK gets new data for each event.
        /// </summary>
        /// <param name="response"></param>
        public void Event_EventDataUpdated(CTNetTypes.EventDataResponse response)
        {
            // Raising this flag makes the next Update cancel and rebuild all event notifications
            // from the new data.
            m_refreshNotifications = true;

            for (int idx = 0; idx < response.EventDatas.Length; idx++)
            {
                int eventId = response.EventDatas[idx].EventId;

                Event theEvent = FindEvent(eventId);
                if(theEvent != null)
                {
                    long progress = response.EventDatas[idx].EventProgress;
                    // The progress value from the response is cast to int before being stored.
                    theEvent.SetProgress((int)progress);
                    // An EventState of 2 marks the event as over on the server.
                    bool over = response.EventDatas[idx].EventState == 2; //over


                    // Global events take community-wide progress, velocity and segments; every
                    // other classification takes leaderboard entries and a rank-up threshold
                    // instead.
                    if(theEvent.EventClassification == EventDefinition.Classification.Global)
                    {
                        theEvent.SetGlobalProgress( response.EventDatas[idx].EventGlobalProgress, response.EventDatas[idx].EventGlobalProgressVelocity);
                        theEvent.SetSegments(response.EventDatas[idx].Segments);
                    }
                    else
                    {
                        theEvent.SetLeaderboard(response.EventDatas[idx].Entries,  response.EventDatas[idx].RankUpThreshold, over);
                    }

                    // End-of-event handling runs only while the local event is still open, so
                    // closing it here keeps the telemetry below from being sent again by later
                    // data updates.
                    if(theEvent.IsOpen == true)
                    {
                        if(over == true)
                        {
                            //Server has gone past end time
                            //make sure that we inform it
                            theEvent.CloseEvent();


                            switch(theEvent.EventClassification)
                            {
                                case EventDefinition.Classification.Progress:
                                    // A completion percentage of 100 or more is reported as
                                    // complete, and anything below as a fail.
                                    if(theEvent.PercentageComplete() >= 100)
                                    {
                                        Telemetry.A13_ProgressEventAction(theEvent, "Event Complete");
                                    }
                                    else
                                    {
                                        Telemetry.A13_ProgressEventAction(theEvent, "Event Fail");
                                    }

                                    int rank, numPlayers;
                                    theEvent.LocalPlayerRanking(out rank, out numPlayers);

                                    // A rank with no matching ranking reward, meaning an index
                                    // below 0 or at least GetNumRankingRewards, is also reported
                                    // as a leaderboard fail.
                                    int rewardIdx = theEvent.CalcRewardIndexFromRank(rank);
                                    if(rewardIdx < 0 || rewardIdx >= theEvent.GetNumRankingRewards())
                                    {
                                        Telemetry.A14_LeaderboardEventAction(theEvent, "Event Fail");
                                    }
                                    break;

                                case EventDefinition.Classification.Ranking:
                                    // The end is reported only once a reward has arrived and the
                                    // player either finished below the promotion rank or the
                                    // promotion is confirmed; the message handlers below send the
                                    // same telemetry when their part arrives after the event has
                                    // closed.
                                    if (string.IsNullOrEmpty(theEvent.LatestReward) == false)
                                    {
                                        int currentRank, numplayers;
                                        theEvent.LocalPlayerRanking(out currentRank, out numplayers);
                                        if (currentRank > theEvent.GetPromotionRank() || theEvent.PromotionConfirmed)
                                        {
                                            Telemetry.A15_RankingEventAction(theEvent, "Event End");
                                        }
                                    }
                                    break;

                                case EventDefinition.Classification.Global:
                                    if(theEvent.PercentageComplete() >= 100)
                                    {
                                        Telemetry.A16_GlobalEventAction(theEvent, "Event Complete");
                                    }
                                    else
                                    {
                                        Telemetry.A16_GlobalEventAction(theEvent, "Event Fail");
                                    }
                                    break;

                                case EventDefinition.Classification.Daily:
                                    if(theEvent.PercentageComplete() >= 100)
                                    {
                                        Telemetry.A17_DailyEventAction(theEvent, "Event Complete");
                                    }
                                    else
                                    {
                                        Telemetry.A17_DailyEventAction(theEvent, "Event Fail");
                                    }
                                    break;
                            }

                        }
                        //Handle Client only for event endings
                        else if(theEvent.HasFinished() == true)
                        {
                            // The client clock says the event has finished but the server has not
                            // marked it over yet, so the server is asked again for every
                            // classification except Daily.
                            if(theEvent.EventClassification != EventDefinition.Classification.Daily)
                            {
	                            //Ask again in 64+random(64) seconds, we may have missed the end data message and this lets us pick it up
	                            float refreshTime = 64.0f + UnityEngine.Random.Range(0, 64.0f);
	                            // The delay falls between 64 and 128 seconds; passing true makes
	                            // Update force a keep-alive before that fetch.
	                            EventsController.Instance.DelayedRefreshEventData(theEvent.EventId, refreshTime, true);
                           }
                        }
                    }
                }
            }
        }

        private void Event_OnInboxMessagesHasNewMessage()
        {
            // Scanning begins at the last fetched message id, used as a list index, so only the
            // newer part of the message list is walked.
            ProcessServerDispatchMessages((int)ServerDispatchMessages.LastFetchedMessageId);
        }

        private void Event_OnInboxMessagesFetched()
        {
            // A full fetch rescans the whole list; m_processedMessages stops already handled
            // messages from being applied again.
            ProcessServerDispatchMessages(0);
        }

        /// <summary>
        /// Walks the shared message list from startIndex and applies promotion (type 2), milestone
        /// reward (type 3) and finished reward (type 4) messages to matching events.
        /// </summary>
        private void ProcessServerDispatchMessages(int startIndex)
        {
            // Nothing is done until the message list exists.
            if(ServerDispatchMessages.Messages == null)
            {
                return;
            }
            for(int idx = startIndex; idx < ServerDispatchMessages.Messages.Count; idx++)
            {
                ServerDispatchMessages.MessageEntry msg = ServerDispatchMessages.Messages[idx];
                // Message ids are the dedupe key, so a message is applied at most once across
                // fetches and, through saving, across sessions.
                if( m_processedMessages.Contains(msg.MessageID) == false )
                {
                    bool bProcessed = false;
                if(msg.MessageType == 2) //promotion
                {
                    int eventId = msg.EventId;
                        Event promotionEvent = FindEvent(eventId);
                        if (promotionEvent != null)
                        {
                            promotionEvent.SetPromotionConfirmed();
                            // Promotion confirmation ends a ranking event only when the event is
                            // already closed and has a reward.
                            if (promotionEvent.IsOpen == false && string.IsNullOrEmpty(promotionEvent.LatestReward) == false)
                            {
                                Telemetry.A15_RankingEventAction(promotionEvent, "Event End");
                            }
                        }
                    }
                    else if(msg.MessageType == 3) //milestone reward
                    {
                        int eventId = msg.EventId;
                        Event milestoneEvent = FindEvent(eventId);
                        if(milestoneEvent != null)
                        {
                            // The gift product id becomes the event's latest reward, and telemetry
                            // follows by classification.
                            milestoneEvent.SetLatestReward(msg.GiftProductId);

                            switch(milestoneEvent.EventClassification)
                            {
                                case EventDefinition.Classification.Progress:
                                    // Progress milestone rewards are reported only while the event
                                    // is open; Global and Daily report them regardless.
                                    if(milestoneEvent.IsOpen == true)
                                    {
                                        Telemetry.A13_ProgressEventAction(milestoneEvent, "Event Reward");
                                    }
                                    break;

                                case EventDefinition.Classification.Global: 
                                    Telemetry.A16_GlobalEventAction(milestoneEvent, "Event Reward");
                                    break;

                                case EventDefinition.Classification.Daily:
                                    Telemetry.A17_DailyEventAction(milestoneEvent, "Event Reward");
                                    break;
                            }
                            // Only messages whose event was found are marked as processed, so a
                            // reward for an event not yet known is applied on a later pass.
                            bProcessed = true;
                        }
                    }
                    else if(msg.MessageType == 4) //finished reward
                    {
                        int eventId = msg.EventId;
                        Event finishEvent = FindEvent(eventId);
                        if(finishEvent != null)
                        {
                            finishEvent.SetLatestReward(msg.GiftProductId);

                            switch(finishEvent.EventClassification)
                            {
                                case EventDefinition.Classification.Progress:
                                    Telemetry.A14_LeaderboardEventAction(finishEvent, "Event Complete");
                                    break;
                                
                                case EventDefinition.Classification.Ranking:
                                    // Ranking rewards end the event only after it has closed and
                                    // when the same rank and promotion rule as the data update
                                    // holds.
                                    if(finishEvent.IsOpen == false)
                                    {
                                        int newRank, newNumPlayers;
                                        finishEvent.LocalPlayerRanking(out newRank, out newNumPlayers);
                                        if (newRank > finishEvent.GetPromotionRank() || finishEvent.PromotionConfirmed)
                                        {
                                            Telemetry.A15_RankingEventAction(finishEvent, "Event End");
                                        }
                                    }
                                    break;
                                
                                case EventDefinition.Classification.Global: 
                                    Telemetry.A16_GlobalEventAction(finishEvent, "Event Reward");
                                    break;
                            }
                            bProcessed = true;
                        }
                    }

                    if(bProcessed)
                    {
                        m_processedMessages.Add(msg.MessageID);
                    }
                }
            }
        }

        /// <summary>
        /// Saves unexpired events plus any the player has entered, followed by every processed
        /// message id.
        /// </summary>
        private void Event_OnPropertyStoreSave(HLPropertyList propertyList)
        {
            int numEvents = 0;
            List<int> eventsToStore = new List<int>();
            for (int idx = 0; idx < m_events.Count; idx++)
            {
                // An expired event is kept only if its id is in PlayerState's entered events.
                if(m_events[idx].HasExpired() == false || PlayerState.Instance.EnteredEvents.Contains(m_events[idx].EventId) == true)
                {
                    numEvents++;
                    eventsToStore.Add(idx);
                }
            }
            propertyList.AddProperty<int>(EventsController.SaveProperty_NumEvents, numEvents);

            // Kept events are renumbered without gaps: if m_events indices 0 and 2 pass the
            // filter, they are saved under "Event_0" and "Event_1".
            for (int idx = 0; idx < numEvents; idx++)
            {
                Event theEvent = m_events[eventsToStore[idx]];
                string eventPropBase = "Event_" + idx.ToString();
                theEvent.OnPropertyStoreSave(propertyList, eventPropBase);
            }

            propertyList.AddProperty<int>(EventsController.SaveProperty_NumProcessedMessages, m_processedMessages.Count);
            for(int idx = 0; idx < m_processedMessages.Count; idx++)
            {
                // Each id is saved under the message prefix plus its position, and the count
                // written above tells loading how many keys to read.
                propertyList.AddProperty<long>(EventsController.SaveProperty_EventMessage + idx.ToString(), m_processedMessages[idx]);
            }
        }

        /// <summary>
        /// Restores saved events and processed message ids, then flags a notification rebuild and a
        /// server refresh.
        /// </summary>
        private void Event_OnPropertyStoreLoad(HLPropertyList propertyList)
        {
            if (propertyList.PropertyValid(EventsController.SaveProperty_NumEvents) == true)
            {
                int numEvents = propertyList.AsInt(EventsController.SaveProperty_NumEvents);
                m_refreshNotifications = true;
                for (int i = 0; i < numEvents; ++i)
                {
                    string eventPropBase = "Event_" + i.ToString();
                    // Each saved event is rebuilt and its banner load started; it is added only
                    // when no event with that id is already in m_events, so server-created events
                    // take precedence.
                    Event newEvent = Event.OnPropertyStoreLoad(propertyList, eventPropBase);
                    LoadEventBannerImage(newEvent);
                    if (FindEvent(newEvent.EventId) == null)
                    {
                        m_events.Add(newEvent);
                    }
                }
            }

            if(propertyList.PropertyValid(EventsController.SaveProperty_NumProcessedMessages) == true)
            {
                int numMessages = propertyList.AsInt(EventsController.SaveProperty_NumProcessedMessages);
                // The saved set replaces the in-memory set, and entries whose key is missing are
                // skipped.
                m_processedMessages.Clear();
                for(int idx = 0; idx < numMessages; idx++)
                {
                    string eventMsgEntry = EventsController.SaveProperty_EventMessage + idx.ToString();
                    if(propertyList.PropertyValid(eventMsgEntry) == true)
                    {
                        long msgEntry = propertyList.AsLong(eventMsgEntry);
                        m_processedMessages.Add(msgEntry);
                    }
                }
            }
            // Forcing a refresh makes the next online Update fetch data for entered and running
            // Global events, and sorting restores the Daily, Progress, Ranking, Global order.
            m_refreshEvents = true;
            SortEvents();
        }

        private void RefreshEventBanners()
        {
            // The exact type is compared, so the refresh happens only when the current page is an
            // EventsMenu itself.
            if(MenuSystem.Instance.CurrentPage != null && MenuSystem.Instance.CurrentPage.GetType() == typeof(EventsMenu))
            {
                EventsMenu eventMenu = MenuSystem.Instance.CurrentPage as EventsMenu;
                eventMenu.Refresh();
            }
        }
        private Event FindEvent(EventDefinition definition)
        {
            return FindEvent(definition.EventId);
        }

        /// <summary>
        /// Linear scan that returns the first event with the id, or null when there is none.
        /// </summary>
        private Event FindEvent(int eventId)
        {
            for (int evt = 0; evt < m_events.Count; evt++)
            {
                if (m_events[evt].EventId == eventId)
                {
                    return m_events[evt];
                }
            }
            return null;
        }

        /// <summary>
        /// Picks one event of the given classification for display, filtered by duration in hours,
        /// and returns null when nothing qualifies.
        /// </summary>
        private Event FindVisibleEventbyType(EventDefinition.Classification eventClassification, float minDuration = 0.0f, float maxDuration = 0.0f, float showExpireTime = 0.0f)
        {
            //default to null
            Event visibleEvent = null;

            // Duration passes if it is under a positive maxDuration or at least a positive
            // minDuration; when both are 0 every duration passes.
            for (int evt = 0; evt < m_events.Count; ++evt)
            {
                Event theEvent = m_events[evt];
                if(theEvent.EventClassification == eventClassification)
                {
                    //check min/max
                    if( (maxDuration > 0 && theEvent.Duration.TotalHours < maxDuration) || 
                        (minDuration> 0 && theEvent.Duration.TotalHours >= minDuration) || 
                        maxDuration == 0 && minDuration == 0 )
                    {
                        //no active one yet 
                        if(theEvent.HasStarted())
                        {
                            //active event to be seen
                            if(theEvent.HasExpired()== false)
                            {
                                // A running, unexpired event always wins, and a later one in list
                                // order replaces an earlier one.
                                visibleEvent = theEvent;
                            }
                            // now if it's just over and there is no active event display this just completed event until it timed out
                            else if(showExpireTime > -theEvent.TimeRemaining.TotalHours && visibleEvent == null)
                            {
                                // An expired event is shown only while nothing else is chosen and
                                // it ended less than showExpireTime hours ago; a TimeRemaining of
                                // -1 hour against a limit of 4 gives 4 > 1, so it shows.
                                visibleEvent = theEvent;
                            }
                        }
                        // if it hasn't started yet it could be coming soon to a menu near us
                        else if(visibleEvent == null)
                        {
                            // An event that has not started fills the slot only when it is empty,
                            // so a later active event can still replace it.
                            visibleEvent = theEvent;
                        }
                    }
                }
            }

            return visibleEvent;
        }

        /// <summary>
        /// Starts a coroutine to load sprites for banner.
        /// </summary>
        /// <param name="theEvent"></param>
        private void LoadEventBannerImage(Event theEvent)
        {
            // Loading runs as a coroutine on this controller, so the sprites are assigned to the
            // event some frames later.
            StartCoroutine(LoadEventImages(theEvent.BannerImageName, theEvent));
        }

        private IEnumerator LoadEventImages(string imageName, Event theEvent)
        {
            // Asset loading waits, one frame at a time, until the asset bundle manager reports
            // ready.
            while (!AssetBundleManager.IsReady)
            {
                yield return null;
            }

            AssetHandle imageHandle = null;
            // An empty or null banner name loads no banner, and the event's banner sprite is left
            // unset.
            if (string.IsNullOrEmpty(imageName) == false)
            {
                imageHandle = AssetManager.LoadAsset(imageName,
                    "Assets/Dash Assets/UI Textures/Banners/Banner_Images/" + imageName + ".png", typeof(Sprite));
            }

            AssetHandle rankImageHandle = null;
            if (theEvent.EventClassification == EventDefinition.Classification.Ranking)
            {
                // The league rank recorded at the start of the event is used first; if it is
                // negative the player's current rank is used, and if that is also negative no rank
                // icon loads.
                int leagueRank = theEvent.RankAtStart;
                if (leagueRank < 0)
                {
                    leagueRank = MonoSingleton<ServerDispatchEvents>.Instance.PlayerRank;
                }
                if (leagueRank >= 0)
                {
                    // Three divisions per league, with the league clamped to 1 through 7: rank 10
                    // gives league 4, division 2, and rank 25 gives league 9, clamped to 7,
                    // division 2.
                    int league = (leagueRank / 3) + 1;
                    if (league > 7)
                    {
                        league = 7;
                    }
                    else if (league < 1)
                    {
                        league = 1;
                    }

                    int division = (leagueRank % 3) + 1;
                    string rankImageName = "Icon_Rank_League" + league.ToString() + "_Div" + division.ToString();
                    rankImageHandle = AssetManager.LoadAsset(rankImageName,
                        "Assets/Dash Assets/UI Textures/Events/RankingIcons/" + rankImageName + ".png", typeof(Sprite));
                }
            }

            // Both handles are waited on together, and a handle that was never created does not
            // block.
            while ((imageHandle != null && !imageHandle.IsReady) ||
                   (rankImageHandle != null && !rankImageHandle.IsReady))
            {
                yield return null;
            }

            if (imageHandle != null)
            {
                // When a newer asset version is pending, the update is awaited plus one extra
                // frame before the sprite is taken.
                if (imageHandle.IsLatestPending)
                {
                    yield return StartCoroutine(imageHandle.UpdateToLatest());
                    yield return null;
                }
                // An asset that is not a Sprite is assigned as null.
                theEvent.SetBannerImage(imageHandle.Asset as Sprite);
            }
            if (rankImageHandle != null)
            {
                if (rankImageHandle.IsLatestPending)
                {
                    yield return StartCoroutine(rankImageHandle.UpdateToLatest());
                    yield return null;
                }
                theEvent.SetRankImage(rankImageHandle.Asset as Sprite);
            }

            // Bundles are unloaded only after both sprites have been handed to the event.
            if (imageHandle != null)
            {
                imageHandle.UnloadBundle();
            }
            if (rankImageHandle != null)
            {
                rankImageHandle.UnloadBundle();
            }
        }
    }
}
