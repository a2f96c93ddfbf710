/*
 * Holds one event's definition, filled either from server data or from a saved property list, and
 * gives the game its title, timing, rewards and state. CreateFromServerData maps the server's
 * integer codes and Unix times onto the enums and DateTime fields, and it sorts both reward lists
 * by threshold. OnPropertyStoreSave writes every field under keys prefixed with the caller's event
 * name, and OnPropertyStoreLoad reads those same keys back. Title and Target depend on the
 * progress rewards loaded earlier, and SetupNotifications uses Duration, Title and the start and
 * expiry times to schedule local reminders.
 */
using UnityEngine;
using System;
using Lorsalio.Localisation;
using SonicDash.Missions;
using SonicDash.Constants;

namespace SonicDash.Events 
{
  public class EventDefinition
  {
      #region public member variables
    
    //these values define the different things needed for daily and progress
    public enum Classification
    {
        /// <summary>
        /// Declaration order sets how the server's integer Type is read (0 Progress, 1 Ranking, 2
        /// Daily, 3 Global), because CreateFromServerData indexes Enum.GetValues with it; saved
        /// data is matched by name instead.
        /// </summary>
        Progress,
        Ranking,
        Daily,
        Global
    }
    
    public enum State
    {
        /// <summary>
        /// The server's integer State is read by position in the same way: 0 Inactive, 1 Open, 2
        /// Closed.
        /// </summary>
        Inactive,
        Open,
        Closed
    }
    
    public Classification EventClassification
    {
        get {return m_classification;}
    }
    
    public SonicDash.Missions.MissionCriteria Criteria
    {
        get {return m_criteria;}
    }
    
    public CharacterDefines.Type RequiredCharacter
    {
        get {return m_requiredCharacter;}
    }
    
    public int RequiredXP
    {
        get {return m_requiredXP;}
    }
    
    #endregion
    
    public string Title
    {
        get
        {
            // Without loaded language strings, the raw m_title is returned unformatted.
            if(HLLanguage.Strings != null)
            {
                string title = null;

                // An empty stored title falls back to a localized generic label for the
                // classification; if that lookup yields null, control drops through to return
                // m_title.
                if (string.IsNullOrEmpty(m_title))
                {   
                    switch (EventClassification)
                    {
                        case Classification.Daily:
                            title = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_DAILY_EVENT);
                            break;
    
                        case Classification.Progress:
                            title = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_PROGRESS_EVENT);
                            break;
                        
                        case Classification.Ranking:
                            title = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_RANKING_EVENT);
                            break;
    
                        case Classification.Global:
                            title = HLLanguage.Strings.GetString(LanguageStringIdentifier.LABEL_GLOBAL_EVENT);
                            break;
                    }
                    
                    if (title != null)
                        return title;

                }
                else
                {
                    try
                    {
                        // A stored title naming a LanguageStringIdentifier member is localized;
                        // any other text makes Enum.Parse throw, and the catch then uses the text
                        // itself.
                        LanguageStringIdentifier titleId = (LanguageStringIdentifier)Enum.Parse(typeof(LanguageStringIdentifier), m_title);
                        title = HLLanguage.Strings.GetString(titleId);
                    }
                    catch
                    {
                        title = m_title;
                    }
                    
                    // The resolved text is a format string that receives Target, so a title of
                    // "Reach {0}" with a top threshold of 500 becomes "Reach 500".
                    if (title != null)
                        return string.Format(title, Target);
                }
            }

            return m_title;
        }
    }

    public string Info
    {
        get {return m_info;}
    }

    public string BannerImage
    {
        get { return m_bannerImage; }
    }

    public int Cost
    {
        get {return m_cost;}
    }
    
    public int EventId
    {
        get {return m_eventId;}
    }
    
    public EventReward[] ProgressRewards
    {
        get {return m_progressRewards;}
    }
    
    public EventReward[] RankingRewards
    {
        get {return m_rankingRewards;}
    }
    
    public DateTime Expiry
    {
        get {return m_expiry;}
    }
    
    public bool IsValid
    {
        // m_eventId starts at -1, so a definition stays invalid until server or saved data
        // supplies a positive id.
        get {return m_eventId>0;}
    }
    
    public bool IsOpen
    {
        get {return m_state == State.Open;}
    }
    
    public bool IsClosed
    {
        get {return m_state == State.Closed;}
    }
    
    public TimeSpan TimeUntilStart
    {
        get {
                // Negative once the start time has passed.
                TimeSpan timeDiff = m_startTime - HLTime.GetCurrentTime().CurrentTime;
                return timeDiff;
            } 
    }

    public TimeSpan Duration
    {
        get
        {
            // Daily events always report exactly 24 hours, whatever the stored start and expiry
            // times are.
            if(EventClassification == Classification.Daily)
            {
                return new TimeSpan(24,0,0);
            }
            return m_expiry - m_startTime;
        }
    }

    public int Target
    {
        get
        {
            if(m_progressRewards != null && m_progressRewards.Length > 0)
            {
                // CreateFromServerData sorts progress rewards by ascending Threshold, so the last
                // element holds the highest threshold, which is the event's goal; with no progress
                // rewards the target is 0.
                return m_progressRewards[m_progressRewards.Length-1].Threshold;
            }

            return 0;
        }
    }

    /// <summary>
    /// Placeholder values stay in place until server or saved data overwrites them.
    /// </summary>
    private string m_title = "Event";
    private string m_info = "Objective";
    private string m_bannerImage = string.Empty;
    private int m_cost =           1;
    private int m_eventId =       -1;
    
    private Classification m_classification; 
    private CharacterDefines.Type m_requiredCharacter;
    private int m_requiredXP;
    
    private State m_state;

    //This is for download - progress events to utilize stats
    private SonicDash.Missions.MissionCriteria m_criteria;

    //What rewards do you get for reaching a certain point
    private EventReward[] m_progressRewards;
     
    //There are rewards based on your ranking as well
    private EventReward[] m_rankingRewards;
    private static Comparison<EventReward> tv;

    private DateTime m_expiry;
    private DateTime m_startTime;
    
  #region save game parameters
    /// <summary>
    /// Each key is appended to the caller's eventName, so several events can share one property
    /// list without their keys colliding.
    /// </summary>
    private static string SaveProperty_EventId = "Event_Id";
    private static string SaveProperty_EventCriteria    = "Event_Criteria";
    private static string SaveProperty_EventClassification    = "Event_Classification";
    private static string SaveProperty_EventRequiredCharacter    = "Event_Character";
    private static string SaveProperty_EventRequiredXP = "Event_RequiredXP";
    private static string SaveProperty_EventTitle     = "Event_Title";
    private static string SaveProperty_EventInfo      = "Event_Info";
    private static string SaveProperty_EventBannerImage = "Event_BannerImage";
    private static string SaveProperty_EventCost      = "Event_Cost";
    private static string SaveProperty_EventStart      = "Event_Start";
    private static string SaveProperty_EventExpiry      = "Event_Expiry";
    private static string SaveProperty_EventState     = "Event_State";
    private static string SaveProperty_EventNumProgressRewards      = "Event_NumProgressRewards";
    /// <summary>
    /// Reward keys also get the reward's array index, for example eventName + "ProgressReward_" +
    /// "0", and each reward then adds its own suffixes.
    /// </summary>
    private static string SaveProperty_EventProgressRewardName      = "ProgressReward_";
    private static string SaveProperty_EventNumRankingRewards      = "Event_NumRankingRewards";
    private static string SaveProperty_EventRankingRewardName      = "RankingReward_";
    #endregion
    
    /// <summary>
    /// Fills every field from one server record. If a code is out of range or a name does not
    /// match, the value in place before the call is kept, except the required character, which
    /// resets to None.
    /// </summary>
    public void CreateFromServerData(CTNetTypes.EventDef serverData)
    {
        //create the mission criteria from the data we recieve
        m_criteria = MissionManager.Instance.FindMissionCriteria(serverData.ScoringStat);
        
        Classification[] classificationValues = (Classification[])Enum.GetValues(typeof(Classification));
        
        // An out-of-range Type leaves m_classification unchanged, so its earlier or default value
        // stays.
        if (serverData.Type >= 0 && serverData.Type < classificationValues.Length)
            m_classification = classificationValues[serverData.Type];
        
        CharacterDefines.Type[] characterTypes = (CharacterDefines.Type[])System.Enum.GetValues(typeof(CharacterDefines.Type));
        m_requiredCharacter = CharacterDefines.Type.None;

        for(int currCharacter = 0; currCharacter < characterTypes.Length; currCharacter++)
        {
            // Matches the server's character string against enum names without regard to case, so
            // "sonic" finds a member named Sonic; with no match the character stays None.
            if (String.Compare(characterTypes[currCharacter].ToString(),serverData.RequiredCharacter, true) == 0)
            {
                m_requiredCharacter = characterTypes[currCharacter];
                break;
            }
        }

        m_title = serverData.Title;
        m_info = serverData.Info;
        m_cost = serverData.Cost;
        m_eventId = serverData.EventId;
        m_requiredXP = serverData.RequiredXP;
        
        // Daily events will be 24 hours long from start time
        if(m_classification == Classification.Daily)
        {       
            // For daily events only the start time is used; the expiry is always one day later, so
            // EndTimeUTC is ignored.
            Int64 startTimeUnixSeconds = serverData.StartTimeUTC; // in seconds
            DateTime startTimeFromServer = Utilities.FromUnixTime(startTimeUnixSeconds);

            // The local UTC offset is subtracted from the converted time. With an offset of +2
            // hours, a converted start of 10:00 is stored as 08:00 and expires at 08:00 the next
            // day.
            TimeSpan timeOffset = TimeZone.CurrentTimeZone.GetUtcOffset(startTimeFromServer);
            
            m_startTime = startTimeFromServer - timeOffset;
                     
            m_expiry = m_startTime.AddDays(1.0);
        }
        else
        {
            System.Int64 startTimeUnixSeconds = serverData.StartTimeUTC; // in seconds
            m_startTime = Utilities.FromUnixTime(startTimeUnixSeconds);

            System.Int64 expiryTimeUnixSeconds = serverData.EndTimeUTC; // in seconds
            m_expiry = Utilities.FromUnixTime(expiryTimeUnixSeconds);
        }
        
        State[] stateValues = (State[])Enum.GetValues(typeof(State));
        
        // As with Type, an out-of-range State keeps the previous m_state.
        if (serverData.State >= 0 && serverData.State < stateValues.Length)
            m_state = stateValues[serverData.State];

        // Load progress rewards
        CTNetTypes.EventRewardDef[] serverRewards = serverData.ProgressRewards;
        // An empty server list leaves m_progressRewards as it was; the array is replaced only when
        // rewards arrive.
        if (serverRewards.Length > 0)
        {
            m_progressRewards = new EventReward[serverRewards.Length];
            int rewardIndex = 0;
            for (int i=0; i < serverRewards.Length; i++)
            {
                EventReward reward = new EventReward();
                reward.CreateFromServerData(serverRewards[i]);
                
                m_progressRewards[rewardIndex] = reward;
                rewardIndex++;
            }

            // Sorting here is what lets Target take the last element as the largest threshold.
            SortRewards(m_progressRewards);
        }

        // Load rewards
        serverRewards = serverData.Rewards;
        // The ranking rewards are taken from the server's Rewards field and handled like the
        // progress rewards: an empty list keeps the old array.
        if (serverRewards.Length > 0)
        {
            m_rankingRewards = new EventReward[serverRewards.Length];
            int rewardIndex = 0;
            for (int i=0; i < serverRewards.Length; i++)
            {
                EventReward reward = new EventReward();
                reward.CreateFromServerData(serverRewards[i]);
                
                m_rankingRewards[rewardIndex] = reward;
                rewardIndex++;
            }

            SortRewards(m_rankingRewards);
        }

        m_bannerImage = serverData.BannerImage;
    }

    public void SortRewards(EventReward[] rewards)
    {
        // Orders rewards by ascending Threshold, in place. Array.Sort is not stable, so rewards
        // with equal thresholds may come out in either order.
        Array.Sort(rewards,
            delegate(EventReward reward1, EventReward reward2)
            { 
                return reward1.Threshold.CompareTo(reward2.Threshold);
            });
    }
    
    public void CloseEvent()
    {
        m_state = State.Closed;
    }
    
    public void SetupNotifications(bool hasStarted, bool enteredEvent)
    {
        // For daily events Duration is a fixed 24 hours, so only the controller's threshold
        // decides whether they get reminders.
        TimeSpan eventLength = Duration;
        
        // Determine if we need to spam the player with reminders that the event has started
        if (eventLength.TotalHours > EventsController.Instance.EventNotificationThresholdInHours)
        {
            // The same payload goes with every reminder and opens the events page when the player
            // taps it.
            var notificationData = new System.Collections.Generic.Dictionary<string, string>();
            notificationData.Add("action", "GoToPage");
            notificationData.Add("pageName", "events");

            string notification;
            
            // Notify the player the event has begun
            if (!hasStarted && PlayerState.Instance.NewEventNotificationEnabled)
            {
                // Scheduled only while the event has not started, for its start time.
                notification = HLLanguage.Strings.GetString(LanguageStringIdentifier.NOTIFICATION_NEW_EVENT_STARTED);
                // All three reminders share the tag "EventId_" plus the id, which ties them to
                // this event.
                MonoSingleton<NotificationManager>.Instance.ScheduleNotification(notification, m_startTime, NotificationManager.NotificationType.EventStarted, "EventId_" + EventId.ToString(), notificationData);
            }

            // If the player has entred in the event, notify them when the event is completed
            if (enteredEvent)
            {
                //************************************ Notify when event is over.
                if (PlayerState.Instance.EventOverNotificationEnabled)
                {
                    // Fires at expiry, and Title is inserted into the localized completion text.
                    notification = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.NOTIFICATION_EVENT_COMPLETED), Title);
                    MonoSingleton<NotificationManager>.Instance.ScheduleNotification(notification, m_expiry, NotificationManager.NotificationType.EventIsComplete, "EventId_" + EventId.ToString(), notificationData);
                }
            
                //************************************ Notify when event is nearly over.
                if (PlayerState.Instance.EventNearlyOverNotificationEnabled)
                {
                    notification = string.Format(HLLanguage.Strings.GetString(LanguageStringIdentifier.NOTIFICATION_EVENT_FINISHING), Title, MonoSingleton<EventsController>.Instance.EventFinishingNotificationTimeInHours.ToString());
                    DateTime endDateInHours = m_expiry;
                    // Scheduled the controller's configured number of hours before expiry; an
                    // expiry of 20:00 with a 2-hour setting gives 18:00.
                    endDateInHours = endDateInHours.AddHours(-MonoSingleton<EventsController>.Instance.EventFinishingNotificationTimeInHours);
                    MonoSingleton<NotificationManager>.Instance.ScheduleNotification(notification, endDateInHours, NotificationManager.NotificationType.EventIsEnding, "EventId_" + EventId.ToString(), notificationData);
                }
            }
        }
    }
    
    public void OnPropertyStoreSave(HLPropertyList propertyList, string eventName)
    {
        propertyList.AddProperty<int>(eventName + SaveProperty_EventId, m_eventId);
        // The criteria key is written only when criteria exist, so loading then keeps whatever
        // criteria the object already had.
        if (m_criteria != null)
            propertyList.AddProperty<string>(eventName + SaveProperty_EventCriteria,     m_criteria.Key);
        
        // Enum values are stored through the generic overload, and OnPropertyStoreLoad reads them
        // back as strings and matches them by member name.
        propertyList.AddProperty<Classification>(eventName + SaveProperty_EventClassification, m_classification);

        propertyList.AddProperty<CharacterDefines.Type>(eventName + SaveProperty_EventRequiredCharacter,     m_requiredCharacter);
        propertyList.AddProperty<int>(eventName + SaveProperty_EventRequiredXP,     m_requiredXP);
        
        propertyList.AddProperty<string>(eventName + SaveProperty_EventTitle,          m_title);
        propertyList.AddProperty<string>(eventName + SaveProperty_EventInfo,       m_info);
        propertyList.AddProperty<string>(eventName + SaveProperty_EventBannerImage, m_bannerImage);
        propertyList.AddProperty<int>(eventName + SaveProperty_EventCost,       m_cost);

        propertyList.AddProperty<DateTime>(eventName + SaveProperty_EventStart,   m_startTime);
        propertyList.AddProperty<DateTime>(eventName + SaveProperty_EventExpiry,  m_expiry);
        propertyList.AddProperty<State>(eventName + SaveProperty_EventState,      m_state);

        // A count of 0 is written when there are no rewards, so the load side always finds a count
        // key.
        if (m_progressRewards != null)
        {
            propertyList.AddProperty<int>(eventName + SaveProperty_EventNumProgressRewards,    m_progressRewards.Length);
            for (int i=0; i<m_progressRewards.Length; i++)
            {
                m_progressRewards[i].OnPropertyStoreSave(propertyList, eventName + SaveProperty_EventProgressRewardName + i.ToString());
            }

        }
        else
        {
            propertyList.AddProperty<int>(eventName + SaveProperty_EventNumProgressRewards,    0);
        }
        
        if (m_rankingRewards != null)
        {
            propertyList.AddProperty<int>(eventName + SaveProperty_EventNumRankingRewards,    m_rankingRewards.Length);
            for (int i=0; i<m_rankingRewards.Length; i++)
            {
                m_rankingRewards[i].OnPropertyStoreSave(propertyList, eventName + SaveProperty_EventRankingRewardName + i.ToString());
            }
        }
        else
        {
            propertyList.AddProperty<int>(eventName + SaveProperty_EventNumRankingRewards,    0);
        }
    }

    public void OnPropertyStoreLoad(HLPropertyList propertyList, string eventName)
    {
        // Each field is overwritten only if its key exists, so missing keys keep the object's
        // current values.
        if (propertyList.PropertyValid(eventName + SaveProperty_EventId))
            m_eventId = propertyList.AsInt(eventName + SaveProperty_EventId);

        if (propertyList.PropertyValid(eventName + SaveProperty_EventCriteria))
        {
            string criteriaKey = propertyList.AsString(eventName + SaveProperty_EventCriteria);
            m_criteria = MissionManager.Instance.FindMissionCriteria(criteriaKey);
        }
            
        if (propertyList.PropertyValid(eventName + SaveProperty_EventClassification))
        {
            string classificationName = propertyList.AsString(eventName + SaveProperty_EventClassification);

            Classification[] classifications = (Classification[])Enum.GetValues(typeof(Classification));

            // Finds the enum member whose name equals the saved string exactly; if none matches,
            // Array.Find returns the default value, which is Progress here.
            m_classification = Array.Find<Classification>(classifications, (Classification classificationValue) =>
            {
                return classificationValue.ToString().Equals(classificationName);
            });
        }

        if (propertyList.PropertyValid(eventName + SaveProperty_EventRequiredCharacter))
        {
            string characterName = propertyList.AsString(eventName + SaveProperty_EventRequiredCharacter);
            CharacterDefines.Type[] characters = (CharacterDefines.Type[])System.Enum.GetValues(typeof(CharacterDefines.Type));

            // If the saved name matches no member, the result is the enum's default value, not the
            // value held before.
            m_requiredCharacter = Array.Find<CharacterDefines.Type>(characters, (CharacterDefines.Type characterValue) =>
            {
                return characterValue.ToString().Equals(characterName);
            });
        }

        if (propertyList.PropertyValid(eventName + SaveProperty_EventRequiredXP))
            m_requiredXP       = propertyList.AsInt(eventName + SaveProperty_EventRequiredXP);

        if (propertyList.PropertyValid(eventName + SaveProperty_EventTitle))
            m_title     = propertyList.AsString(eventName + SaveProperty_EventTitle);

        if (propertyList.PropertyValid(eventName + SaveProperty_EventInfo))
            m_info      = propertyList.AsString(eventName + SaveProperty_EventInfo);

        if (propertyList.PropertyValid(eventName + SaveProperty_EventBannerImage))
            m_bannerImage = propertyList.AsString(eventName + SaveProperty_EventBannerImage);

        if (propertyList.PropertyValid(eventName + SaveProperty_EventCost))
            m_cost       = propertyList.AsInt(eventName + SaveProperty_EventCost);

        if (propertyList.PropertyValid(eventName + SaveProperty_EventStart))
        {
            string dateTimeString = propertyList.AsString(eventName + SaveProperty_EventStart);
            // Convert.ToDateTime parses with the current culture, so the saved string must be in a
            // format that culture accepts.
            m_startTime = Convert.ToDateTime(dateTimeString);
        }

        if (propertyList.PropertyValid(eventName + SaveProperty_EventExpiry))
        {
            string dateTimeString = propertyList.AsString(eventName + SaveProperty_EventExpiry);
            m_expiry = Convert.ToDateTime(dateTimeString);
        }

        if (propertyList.PropertyValid(eventName + SaveProperty_EventState))
        {
            string stateName = propertyList.AsString(eventName + SaveProperty_EventState);

            State[] stateValues = (State[])Enum.GetValues(typeof(State));

            // If the name is not recognised this falls back to default(State), which is Inactive.
            m_state = Array.Find<State>(stateValues, (State stateValue) =>
            {
                return stateValue.ToString().Equals(stateName);
            });
        }

        if (propertyList.PropertyValid(eventName + SaveProperty_EventNumProgressRewards))
        {
            int numProgressRewards = propertyList.AsInt(eventName + SaveProperty_EventNumProgressRewards);
            // A count of 0 keeps any reward array already held rather than clearing it.
            if (numProgressRewards > 0)
            {
                m_progressRewards = new EventReward[numProgressRewards];
                for (int i = 0; i < m_progressRewards.Length; i++)
                {
                    EventReward reward = new EventReward();
                    m_progressRewards[i] = reward;
                    // Rewards come back in their saved order and are not sorted again; they stay
                    // ordered only if they were sorted when saved.
                    reward.OnPropertyStoreLoad(propertyList, eventName + SaveProperty_EventProgressRewardName + i.ToString());

                }
            }
        }

        if (propertyList.PropertyValid(eventName + SaveProperty_EventNumRankingRewards))
        {
            int numRankingRewards = propertyList.AsInt(eventName + SaveProperty_EventNumRankingRewards);
            if (numRankingRewards > 0)
            {
                m_rankingRewards = new EventReward[numRankingRewards];
                for (int i = 0; i < m_rankingRewards.Length; i++)
                {
                    EventReward reward = new EventReward();
                    m_rankingRewards[i] = reward;
                    reward.OnPropertyStoreLoad(propertyList, eventName + SaveProperty_EventRankingRewardName + i.ToString());

                }
            }
        }
    }
      
  }
}
