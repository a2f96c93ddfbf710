/*
 * Keeps the client's copy of the server's event list and the player's rank. OnLogin and
 * OnKeepAlive take the server responses, raise EventPlayerRankChanged when the rank differs, and
 * call RefreshEvents, which starts a fetch only when the response's events hash differs from the
 * stored one. GetEventsCallback filters the fetched definitions, replaces the list and hash, and
 * raises EventDefinitionsUpdated. Rank and hash go to and from the property store, but the
 * definition list is not among the saved values.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using SonicDash;
using SonicDash.Events;

public class ServerDispatchEvents : MonoSingleton<ServerDispatchEvents>
{
    const string SaveProperty_PlayerRank = "ServerDispatchEvents_PlayerRank";
    const string SaveProperty_EventsHash = "ServerDispatchEvents_EventsHash";

	/// <summary>
	/// Replaced as a whole on each successful fetch, so a list taken earlier from EventDefinitions
	/// keeps its old contents.
	/// </summary>
	List<EventDefinition> m_eventDefinitions;

    int m_playerRank = 0;
    /// <summary>
    /// Compared with the hash in each login or keep-alive response; any other hash, including this
    /// starting value, triggers a fetch.
    /// </summary>
    string m_eventsHash = "none";

    //
    // Accessors
    //

    private ServerDispatchEvents()
    {
		m_eventDefinitions = new List<EventDefinition>();
        this.m_playerRank = 0;
    }

	public List<EventDefinition> EventDefinitions
	{
		get { return m_eventDefinitions; }
	}

    public int PlayerRank
    {
        get { return m_playerRank; }
    }

    //
    // Lifetime management
    //

    // Use this for initialization
    void Start()
    {
    }

    protected override void Awake()
    {
        base.Awake();

        HLEventDispatch.RegisterInterest("OnPropertyStoreSave", this);
        HLEventDispatch.RegisterInterest("OnPropertyStoreLoad", this);
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// The rank event fires only on a real change, so a login that reports the same rank raises
    /// nothing.
    /// </summary>
    public void OnLogin(CTNetTypes.LoginResponse loginResponse)
    {
        if (loginResponse.PlayerRank != m_playerRank)
        {
            m_playerRank = loginResponse.PlayerRank;
            HLEventDispatch.GenerateEvent("EventPlayerRankChanged");
        }

        RefreshEvents(loginResponse.EventsHash);
    }

    public void OnKeepAlive(CTNetTypes.KeepAliveResponse keepAliveResponse)
    {
        RefreshEvents(keepAliveResponse.EventsHash);

        if (keepAliveResponse.PlayerRank != m_playerRank)
        {
            m_playerRank = keepAliveResponse.PlayerRank;
            HLEventDispatch.GenerateEvent("EventPlayerRankChanged");
        }
    }

    /// <summary>
    /// The stored hash changes only in GetEventsCallback after a successful fetch, so after a
    /// failed fetch the next call with the same hash tries again.
    /// </summary>
    public void RefreshEvents(string eventsHash)
    {
        if (this.m_eventsHash == eventsHash)
        {
            // We have already retrieved this data.
            return;
        }

        StartCoroutine(CTNetGetEvents.send(GetEventsCallback));
    }

    /// <summary>
    /// On any non-success status nothing changes and no event is raised.
    /// </summary>
    void GetEventsCallback(int status, System.Object value)
    {
        if (status == CTNet.STATUS_SUCCESS)
        {
			CTNetTypes.EventsFetchResponse resultEvents = value as CTNetTypes.EventsFetchResponse;

			List<EventDefinition> listOfEvents = new List<EventDefinition>();

			using (PlayerStateWriter writer = new PlayerStateWriter("Removing Expired Entered Events"))
			{
				for (int i = 0; i < resultEvents.Events.Length; i++)
				{
					CTNetTypes.EventDef serverEvent = resultEvents.Events[i];

					EventDefinition myEvent = new EventDefinition();

					myEvent.CreateFromServerData(serverEvent);

					// Open events are kept only if they start within the next 24 hours: 23.5 hours
					// passes, 24 hours does not.
					bool addEvent = (!myEvent.IsClosed) && myEvent.TimeUntilStart.TotalHours < 24;

					// Keep a closed event that the events controller still holds
					if(myEvent.IsClosed == true && MonoSingleton<EventsController>.Instance.HasEvent(myEvent.EventId))
					{
						addEvent = true;
					}

					// Remove any entered event that is more than 2 days past its expiry date...
					if(!addEvent && PlayerState.Instance.EnteredEvents.Contains(myEvent.EventId))
					{
						// Days is the whole-day part of the gap: expired 1 day 23 hours ago gives
						// 1 and stays listed, 2 days 1 hour gives 2 and the event is removed from
						// the entered list through the writer, and an expiry still ahead gives a
						// negative value and is kept.
						TimeSpan expiryOffset = DateTime.Now - myEvent.Expiry;

						if(expiryOffset.Days < 2)
						{
							addEvent = true;
						}
						else
						{
							writer.PlayerState.RemoveEnteredEvent(myEvent.EventId);
						}
					}
					
					if(addEvent == true)
					{
						listOfEvents.Add(myEvent);
					}
				}
			}

            // Hash and list are set together after the loop, so EventDefinitionsUpdated listeners
            // see a matching pair.
            this.m_eventsHash = resultEvents.EventsHash;
            this.m_eventDefinitions = listOfEvents;

            HLEventDispatch.GenerateEvent("EventDefinitionsUpdated");
        }
	}

    public void EnterEvent(int eventId)
    {
        CTNetTypes.EventScoreReport eventCompletionReport = new CTNetTypes.EventScoreReport();

        eventCompletionReport.EventId = eventId;

        StartCoroutine(CTNetEventEnter.send(eventCompletionReport, EventEnterCallback));
    }

    /// <summary>
    /// Fetch updated data for an event.
    /// </summary>
    /// <param name="eventId">The event ID for which to fetch data updates.</param>
    public void EventDataFetch(int eventId)
    {
        CTNetTypes.EventDataRequest eventDataReq = new CTNetTypes.EventDataRequest();

        // Wraps the single ID in a one-element array so both fetch methods share one request type
        // and callback.
        eventDataReq.Events = new int[1];
        eventDataReq.Events[0] = eventId;

        StartCoroutine(CTNetEventData.send(eventDataReq, EventDataCallback));
    }

    /// <summary>
    /// Fetch updated data for a list of events.
    /// </summary>
    /// <param name="eventIdList">An array of Event ID's for which to fetch data updates.</param>
    public void EventsDataFetch(int [] eventIdList)
    {
        CTNetTypes.EventDataRequest eventDataReq = new CTNetTypes.EventDataRequest();

        // The caller's array goes into the request by reference, not as a copy.
        eventDataReq.Events = eventIdList;

        StartCoroutine(CTNetEventData.send(eventDataReq, EventDataCallback));
    }

    void EventDataCallback(int status, System.Object value)
    {
        if (status == CTNet.STATUS_SUCCESS)
        {
            CTNetTypes.EventDataResponse eventDataRes = value as CTNetTypes.EventDataResponse;

            HLEventDispatch.GenerateEvent("EventDataUpdated", eventDataRes);
        }
    }


    void EventEnterCallback(int status, System.Object value)
    {
    }

    void Event_OnPropertyStoreSave(HLPropertyList propertyList)
    {
        propertyList.AddProperty<int>(SaveProperty_PlayerRank, m_playerRank);
        propertyList.AddProperty<string>(SaveProperty_EventsHash, m_eventsHash);
    }

    void Event_OnPropertyStoreLoad(HLPropertyList propertyList)
    {
        // Each value is restored only if present, so a store without these keys leaves rank 0 and
        // the starting hash.
        if (propertyList.PropertyValid(SaveProperty_PlayerRank))
        {
            m_playerRank = propertyList.AsInt(SaveProperty_PlayerRank);
        }

        if (propertyList.PropertyValid(SaveProperty_EventsHash))
        {
            m_eventsHash = propertyList.AsString(SaveProperty_EventsHash);
        }
    }
}
