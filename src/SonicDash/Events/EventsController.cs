using UnityEngine;
using System;
using System.Collections.Generic;
using SonicDash.Analytics;
using SonicDash.UI.Content;

namespace SonicDash.Events
{
    /// <summary>
    /// WARNING - any changes to this class need to be carefully reviewed
    /// This version has been proven to be stable for all scenarios, any changes could affect
    /// the behaviour of everything relating to events. Events are also a large part of the
    /// core game experience (LocalEventData). Any bugs could require a resubmission to the
    /// store so it is worth taking the time to review changes.
    /// </summary>
    public partial class EventsController : MonoSingleton<EventsController>
    {
        /// <summary>
        /// Pending single-event data fetch; m_timeLeft counts down in seconds of frame time in
        /// Update.
        /// </summary>
        private class RefreshEventData
        {
            public float          m_timeLeft;
            public int            m_eventId;
            public bool           m_forceKeepAlive;
        };
        [SerializeField] private float          m_eventRefreshTime = 128.0f;
        [SerializeField] private float          m_eventHurryUpWarningTime = 128.0f;
        [SerializeField] private int            m_eventFinishingNotificationTimeInHours = 6;
        [SerializeField] private float          m_eventNotificationThresholdInHours = 24;
        [SerializeField] private float          m_miniProgressEventDisplayFinishedTimeInHours = 1.0f/6.0f; //in hours
        [SerializeField] private float          m_miniProgressEventThresholdInHours = 4.0f; //in hours
        [SerializeField] private float          m_maxiProgressEventDisplayFinishedTimeInHours = 4.0f; //in hours

        /// <summary>
        /// Kept in the order set by SortEvents, so index-based access through GetEvent follows that
        /// order.
        /// </summary>
        private List<Event>                     m_events;
        private List<RefreshEventData>          m_delayedRefreshEvents = new List<RefreshEventData>();
        private Event                           m_eventRunEnded;
        private Event                           m_lastActiveEvent;
        private int                             m_newEvents = 0;
        /// <summary>
        /// Inbox message ids already handled; it is saved and loaded so a reward message is not
        /// counted again after a restart.
        /// </summary>
        private List<long>                      m_processedMessages = new List<long>();

        private bool                            m_refreshEvents = false;
        private bool                            m_refreshNotifications = false;
        private DateTime                        m_lastRefresh;
        static string                           SaveProperty_NumEvents = "Events_Count";
        static string                           SaveProperty_NumProcessedMessages = "Processed_Messages_Count";
        static string                           SaveProperty_EventMessage = "Event_Message_"; // suffix

        /// <summary>
        /// Position in this list is the primary sort key in SortEvents; a classification missing
        /// from it gets index -1 and sorts first.
        /// </summary>
        static List<EventDefinition.Classification> s_eventOrder = new List<EventDefinition.Classification>
        {
            EventDefinition.Classification.Daily,
            EventDefinition.Classification.Progress,
            EventDefinition.Classification.Ranking,
            EventDefinition.Classification.Global
        };

        /// <summary>
        /// Gets or Sets the last event that the user ended a run with.
        /// Could be null or the users last run
        /// </summary>
        public Event EventRunEnded
        {
            get { return m_eventRunEnded; }
            set { m_eventRunEnded = value; }
        }

        /// <summary>
        /// Gets or Sets the last event that was active. Could be null or an event that they had
        /// runs in. Should be used only just before a user tries to start a run otherwise there
        /// is a chance that the server fetch overrides it.
        /// </summary>
        public Event LastActiveEvent
        {
            get { return m_lastActiveEvent; }
            set { m_lastActiveEvent = value; }
        }

        public float EventRefreshTime
        {
            get { return m_eventRefreshTime; }
        }
        public float EventHurryUpWarningTime
        {
            get { return m_eventHurryUpWarningTime; }
        }
        public int EventFinishingNotificationTimeInHours
        {
            get { return m_eventFinishingNotificationTimeInHours; }
        }
        public float EventNotificationThresholdInHours
        {
            get { return m_eventNotificationThresholdInHours; }
        }

        public float MiniProgressEventThresholdTimeInHours
        {
            get { return m_miniProgressEventThresholdInHours; }
        }

        /// <summary>
        /// Called once on load
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            m_events = new List<Event>(32);
        }

        /// <summary>
        /// Called once on load
        /// </summary>
        private void Start()
        {
            m_refreshEvents = false;

            HLEventDispatch.RegisterInterest("StartRunning", this);
            HLEventDispatch.RegisterInterest("EventDefinitionsUpdated", this);
            HLEventDispatch.RegisterInterest("EventDataUpdated", this);
            HLEventDispatch.RegisterInterest("OnInboxMessagesHasNewMessage", this);
            HLEventDispatch.RegisterInterest("OnInboxMessagesFetched", this);
            HLEventDispatch.RegisterInterest("OnPropertyStoreSave", this);
            HLEventDispatch.RegisterInterest("OnPropertyStoreLoad", this);
        }

        /// <summary>
        /// When application returns from being suspended refresh the event data.
        /// Not when paused because unity only fires this when resume otherwise
        /// this will get fired twice.
        /// </summary>
        /// <param name="pause"></param>
        public void OnApplicationPause(bool pause)
        {
            if (!pause)
            {
                RefreshEvents();
            }
        }

        /// <summary>
        /// Called every frame. All update tasks to maintain state and demand fetch
        /// the event data will be processed here
        /// </summary>
        private void Update()
        {
            for (int evt = 0; evt < m_events.Count; evt++)
            {
                Event theEvent = m_events[evt];
                theEvent.Update();
            }

            if (ServerDispatch.IsServerOnline() == true)
            {
                if (m_refreshEvents == true)
                {
                    // Copy the entered list so that running Global events can be added for the
                    // fetch without changing the player's saved entries.
                    List<int> enteredEventIds =
                        new List<int>(PlayerState.Instance.EnteredEvents);

                    for (int evt = 0; evt < m_events.Count; evt++)
                    {
                        Event theEvent = m_events[evt];
                        if (theEvent.HasStarted() == true && theEvent.HasFinished() == false && 
                            theEvent.EventClassification == EventDefinition.Classification.Global && 
                            enteredEventIds.Contains(theEvent.EventId) == false)
                        {
                            enteredEventIds.Add(theEvent.EventId);
                        }
                    }

                    // With no entered or running Global events nothing is fetched, yet the flag is
                    // still cleared and the refresh time reset.
                    if (enteredEventIds.Count > 0)
                    {
                        MonoSingleton<ServerDispatchEvents>.Instance.EventsDataFetch(enteredEventIds.ToArray());
                    }
                    m_refreshEvents = false;
                    // Stamp the time even when nothing was fetched, so the 256-second timer
                    // restarts from now.
                    m_lastRefresh = HLTime.GetCurrentTime().CurrentTime;
                }
                else if (m_lastRefresh.CompareTo(DateTime.MinValue) != 0)
                {
                    TimeSpan timeDiff =  HLTime.GetCurrentTime().CurrentTime - m_lastRefresh;
                    // Both the timer here and RefreshEvents use the same 256-second gap, so a
                    // steady session refetches at most about every 256 seconds once a first fetch
                    // has set m_lastRefresh.
                    if ( timeDiff.TotalSeconds > 256)
                    {
                        m_refreshEvents = true;
                    }
                }

                //Remove any events that need removing
                for (int evt = 0; evt < m_delayedRefreshEvents.Count; evt++)
                {
                    RefreshEventData refreshEventData = m_delayedRefreshEvents[evt];
                    refreshEventData.m_timeLeft -= Time.deltaTime;
                    if (refreshEventData.m_timeLeft <= 0.0f)
                    {
                        if (refreshEventData.m_forceKeepAlive == true)
                        {
                            // The keep-alive is sent before the fetch whenever the entry was
                            // queued with forceKeepAlive.
                            ServerDispatch.ForceKeepAlive();
                        }
                        MonoSingleton<ServerDispatchEvents>.Instance.EventDataFetch(refreshEventData.m_eventId);
                        m_delayedRefreshEvents.Remove(refreshEventData);
                    }
                }
            }

            // This runs even while the server is offline, so reminders are rebuilt from local
            // event data.
            if (m_refreshNotifications == true)
            {
                //Remove all notifications and recreate, isn't as bad as it looks, because it only happens
                //when events update and the number of events will always be quite low, also recreating the 
                //messages all the time is good as it will fix any issues about missing messages

                //NOTE - Event started messages need to be removed at this point, otherwise subsequent events would trigger
                //a "Start" and already started event doesn't need to know about that.
                MonoSingleton<NotificationManager>.Instance.CancelNotifications(NotificationManager.NotificationType.EventIsEnding);
                MonoSingleton<NotificationManager>.Instance.CancelNotifications(NotificationManager.NotificationType.EventStarted);
                MonoSingleton<NotificationManager>.Instance.CancelNotifications(NotificationManager.NotificationType.EventIsComplete);

                // Each event sets up its own reminders again after all three kinds were cancelled
                // above, so none are left over or doubled.
                for (int evt = 0; evt < m_events.Count; evt++)
                {
                    m_events[evt].SetupNotifications();
                }
                m_refreshNotifications = false;
            }
        }

        /// <summary>
        /// Number of events that were new in the last definition update
        /// </summary>
        public int GetNewEventCount()
        {
            return m_newEvents;
        }

        /// <summary>
        /// When user visits the event menu we have to
        /// record that they have seen them so reset the count
        /// </summary>
        public void ClearNumNewEvents()
        {
            m_newEvents = 0;
        }

        /// <summary>
        /// When a run is started, sometimes the server will be a bit busy and we need to setup some tasks to happen 
        /// on the start of the run rather than at the end. (Book Keeping tasks fall into this category)
        ///
        /// </summary>
        public void StartEventRun(Event runEvent)
        {
            MonoSingleton<PlayerStats>.Instance.ResetStatsPerRun();
            // Enrol is called on every run, but start telemetry and the server entry happen only
            // the first time the player enters this event.
            runEvent.Enrol();

            if (PlayerState.Instance.EnteredEvents.Contains(runEvent.EventId) == false)
            {
                switch (runEvent.EventClassification)
                {
                    case EventDefinition.Classification.Progress:
                        Telemetry.A13_ProgressEventAction(runEvent, "Event Start");
                        // A Progress event logs both the progress and the leaderboard start
                        // actions.
                        Telemetry.A14_LeaderboardEventAction(runEvent, "Event Start");
                        break;

                    case EventDefinition.Classification.Ranking:   
                        Telemetry.A15_RankingEventAction(runEvent, "Event Start");
                        break;

                    case EventDefinition.Classification.Global: 
                        Telemetry.A16_GlobalEventAction(runEvent, "Event Start");
                        break;

                    case EventDefinition.Classification.Daily:   
                        Telemetry.A17_DailyEventAction(runEvent, "Event Start");
                        break;
                }
                //Mark it as enrolled in our local account.
                MonoSingleton<ServerDispatchEvents>.Instance.EnterEvent(runEvent.EventId);
            }
        }

        /// <summary>
        /// Sort events by Daily, Progress, Ranking, Global then within a type
        /// sort based on duration, active first then expired
        /// </summary>
        private void SortEvents()
        {
            m_events.Sort(
            (Event event1, Event event2) =>
            {
                // Lower index sorts first, so Daily comes before Progress, Ranking and Global.
                int event1PriorityIdx = s_eventOrder.FindIndex(e => e.Equals(event1.EventClassification));
                int event2PriorityIdx = s_eventOrder.FindIndex(e => e.Equals(event2.EventClassification));
                if (event1PriorityIdx != event2PriorityIdx)
                {
                    return event1PriorityIdx - event2PriorityIdx;
                }
                else
                {
                    float event1Duration = (float)event1.Duration.TotalSeconds;
                    float event2Duration = (float)event2.Duration.TotalSeconds;
                    // Truncating to int means durations that differ by under a second count as
                    // equal and fall through to the expiry checks, e.g. 3600.4 and 3600.9 seconds
                    // give 0.
                    int durationDiff = (int)(event1Duration - event2Duration);
                    if (durationDiff != 0)
                    {
                        return durationDiff;
                    }
                    else
                    {
                        // Among equal durations, live events come first with the soonest ending
                        // first; expired ones follow with the most recently ended first, since
                        // their TimeRemaining is negative.
                        if (event1.HasExpired() == false)
                        {
                            if (event2.HasExpired() == true)
                            {
                                return -1;
                            }
                            return event1.TimeRemaining.CompareTo(event2.TimeRemaining);
                        }
                        else
                        {
                            if (event2.HasExpired() == false)
                            {
                                return 1;
                            }
                            return event2.TimeRemaining.CompareTo(event1.TimeRemaining);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Get Event at Idx
        /// </summary>
        public Event GetEvent(int idx)
        {
            // Any negative index returns the last run's event, which may be null, rather than an
            // entry in the list.
            if (idx < 0)
            {
                return m_eventRunEnded; 
            } 
            else if (idx < m_events.Count)
            {
                return m_events[idx];
            }

            // An index past the end gives null, not an exception.
            return null;
        }

        public Event GetLastEventRun()
        {
            return m_eventRunEnded;
        }

        /// <summary>
        /// Get number of events
        /// </summary>
        public int GetNumEvents()
        {
            return m_events.Count;
        }

        public bool HasActiveEvents(EventDefinition.Classification classification)
        {
            for (int evt = 0; evt < m_events.Count; evt++)
            {
                Event theEvent = m_events[evt];
                if (theEvent.EventClassification == classification && theEvent.HasExpired() == false)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Find Event
        /// </summary>
        public bool HasEvent(int eventId)
        {
            if (FindEvent(eventId) != null)
            {
                return true;
            }
            return false;
        }

        public string GetEnrolledEventTitle()
        {
            //Assumes only 1 event can be enrolled at once currently!
            //If that ever changes, then this will need some rewriting
            for (int evt = 0; evt < m_events.Count; evt++)
            {
                Event theEvent = m_events[evt];
                if (theEvent.Enrolled == true)
                {
                    return theEvent.Title;
                }
            }

            // An empty string means no loaded event is enrolled.
            return string.Empty;
        }

        /// <summary>
        /// Gets all visible events by type. This was setup so the main menu didn't have to use visbilitydata, which is more complicated
        /// </summary>
        /// <param name="visibleEvents"></param>
        public void GetVisibleEvents(List<Event> visibleEvents)
        {
            visibleEvents.Clear();

            // Daily, Ranking and Global use no duration limits, so any event of that type
            // qualifies.
            Event visibleEvent = FindVisibleEventbyType(EventDefinition.Classification.Daily, 0,0,0);

            if (visibleEvent != null)
            {
                visibleEvents.Add(visibleEvent);
            }

            // Mini progress: only Progress events shorter than the threshold in hours, shown for a
            // short while after they end.
            visibleEvent = FindVisibleEventbyType(EventDefinition.Classification.Progress, 0, m_miniProgressEventThresholdInHours, m_miniProgressEventDisplayFinishedTimeInHours);

            if (visibleEvent != null)
            {
                visibleEvents.Add(visibleEvent);
            }

            // Maxi progress: only Progress events at least as long as the threshold, with a longer
            // display time after they end.
            visibleEvent = FindVisibleEventbyType(EventDefinition.Classification.Progress, m_miniProgressEventThresholdInHours, 0, m_maxiProgressEventDisplayFinishedTimeInHours);
            
            if (visibleEvent != null)
            {
                visibleEvents.Add(visibleEvent);
            }

            visibleEvent = FindVisibleEventbyType(EventDefinition.Classification.Ranking, 0, 0, 0);

            if (visibleEvent != null)
            {
                visibleEvents.Add(visibleEvent);
            }

            visibleEvent = FindVisibleEventbyType(EventDefinition.Classification.Global, 0, 0, 0);

            if (visibleEvent != null)
            {
                visibleEvents.Add(visibleEvent);
            }
        }

        public bool HasEnrolledEvent()
        {
            for (int evt = 0; evt < m_events.Count; evt++)
            {
                Event theEvent = m_events[evt];
                if (theEvent.Enrolled == true)
                {
                    return true;
                }
            }

            return false;
        }

        public void RefreshEvents()
        {
            // Before the first fetch a refresh is always requested; after that, only when more
            // than 256 seconds have passed, so frequent resumes do not flood the server.
            if (m_lastRefresh.CompareTo(DateTime.MinValue) == 0)
            {
                m_refreshEvents = true;
            }
            else
            {
                DateTime currentTime = HLTime.GetCurrentTime().CurrentTime;
                TimeSpan timeDiff = currentTime - m_lastRefresh;
                if (timeDiff.TotalSeconds > 256)
                {
                    m_refreshEvents = true;
                }
            }
        }

        /// <summary>
        /// Any number of entries may be queued for the same event; each one fetches separately when
        /// its own delay runs out.
        /// </summary>
        public void DelayedRefreshEventData(int eventId, float delay, bool forceKeepAlive = false)
        {
            RefreshEventData refreshEventData = new RefreshEventData();
            refreshEventData.m_eventId = eventId;
            refreshEventData.m_timeLeft = delay;
            refreshEventData.m_forceKeepAlive = forceKeepAlive;
            m_delayedRefreshEvents.Add(refreshEventData);
        }
    }
}
