using System;
using NUnit.Framework;
using SonicDash;
using SonicDash.Events;
using SonicDash.Missions;
using UnityEngine;

/// <summary>
/// J07 / J08 / J23 / J26: the server session, events and inbox against the game server stand-in
/// (stubs/GameServer), started on a free port and named to the game through GAME_SERVER_URL.
/// </summary>
public class ServerTests : GameTest
{
    /// <summary>Counts the events it registered for (HLEventDispatch calls Event_name).</summary>
    private class Listener
    {
        public int DefinitionsUpdated;
        public int InboxFetched;
        public int InboxHasNewMessage;

        public Listener()
        {
            HLEventDispatch.RegisterInterest("EventDefinitionsUpdated", this);
            HLEventDispatch.RegisterInterest("OnInboxMessagesFetched", this);
            HLEventDispatch.RegisterInterest("OnInboxMessagesHasNewMessage", this);
        }

        public void Event_EventDefinitionsUpdated() { DefinitionsUpdated++; }
        public void Event_OnInboxMessagesFetched() { InboxFetched++; }
        public void Event_OnInboxMessagesHasNewMessage() { InboxHasNewMessage++; }
    }

    private GameServer m_server;
    private Listener m_listener;

    [SetUp]
    public void StartTheServer()
    {
        m_server = StartServer();
        CTNet.AuthenticationToken = null;
        CTNet.LocalPlayerId = -1;
    }

    [TearDown]
    public void StopListening()
    {
        HLEventDispatch.UnregisterAllInterests(m_listener);
    }

    /// <summary>The boot scene's managers and the server dispatch; its Update logs in.</summary>
    private ServerDispatch StartSession()
    {
        m_listener = new Listener();
        ServerDispatch dispatch = null;
        Engine.Batch(() =>
        {
            GameObject managers = new GameObject("managers");
            managers.AddComponent<PlayerStateManager>();
            managers.AddComponent<MissionManager>();
            managers.AddComponent<ServerDispatchEvents>();
            dispatch = managers.AddComponent<ServerDispatch>();
        });
        Engine.Step();
        HLPropertyStore.Key = "PROPERTY_STORE_KEY";
        HLPropertyStore.Load();
        return dispatch;
    }

    [Test]
    public void J07_NewDeviceLogsIn_AndKeepAliveRenewsTheToken()
    {
        StartSession();
        Assert.That(StepUntil(ServerDispatch.IsServerOnline), Is.True, ServerDispatch.GetDebugStatusString());
        Assert.That(ServerDispatch.SafeLocalPlayerID, Is.GreaterThan(0));
        string firstToken = CTNet.AuthenticationToken;
        Assert.That(firstToken, Is.Not.Null);

        ServerDispatch.ForceKeepAlive();
        Assert.That(StepUntil(() => CTNet.AuthenticationToken != firstToken), Is.True);
        Assert.That(ServerDispatch.IsServerOnline(), Is.True);
        Assert.That(ServerDispatch.GetDebugStatusString(), Does.Contain("online"));
    }

    [Test]
    public void J23_ServerEventsComeIntoServerDispatchEvents()
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        CTNetTypes.EventDef eventDef = new CTNetTypes.EventDef();
        eventDef.EventId = 7;
        eventDef.Type = (int)EventDefinition.Classification.Ranking;
        eventDef.Title = "Seven";
        eventDef.ScoringStat = "Score";
        eventDef.StartTimeUTC = now - 60;
        eventDef.EndTimeUTC = now + 3600;
        eventDef.ProgressRewards = new CTNetTypes.EventRewardDef[0];
        eventDef.Rewards = new[] { new CTNetTypes.EventRewardDef { Threshold = 1, ProductId = "RedStarRings", Quantity = 5 } };
        m_server.AddEvent(eventDef);

        StartSession();
        Assert.That(StepUntil(() => m_listener.DefinitionsUpdated > 0), Is.True, ServerDispatch.GetDebugStatusString());
        EventDefinition received = ServerDispatchEvents.Instance.EventDefinitions.Find(e => e.EventId == 7);
        Assert.That(received, Is.Not.Null);
        Assert.That(received.IsClosed, Is.False);
        Assert.That(received.RankingRewards[0].Threshold, Is.EqualTo(1));
    }

    [Test]
    public void J26_PostedMessageComesBackIntoServerDispatchMessages()
    {
        ServerDispatch dispatch = StartSession();
        Assert.That(StepUntil(() => m_listener.InboxFetched > 0), Is.True, ServerDispatch.GetDebugStatusString());
        Assert.That(ServerDispatchMessages.Messages, Is.Empty);

        CTNetTypes.PostMessageRequest post = new CTNetTypes.PostMessageRequest();
        post.PlayerFullName = "Tester";
        post.Message = new CTNetTypes.MessageItem { RecipientId = ServerDispatch.SafeLocalPlayerID, MessageType = 3, Caption = "Hi", Body = "A gift", GiftProductId = "RedStarRings", GiftQuantity = 2, EventId = 7 };
        int postStatus = -1;
        dispatch.StartCoroutine(CTNetPostMessage.send(post, (status, value) => postStatus = status));
        Assert.That(StepUntil(() => postStatus != -1), Is.True);
        Assert.That(postStatus, Is.EqualTo(CTNet.STATUS_SUCCESS));

        // The keep-alive tells of a newer message, so the dispatch fetches the inbox.
        ServerDispatch.ForceKeepAlive();
        Assert.That(StepUntil(() => m_listener.InboxHasNewMessage > 0), Is.True);
        ServerDispatchMessages.MessageEntry entry = ServerDispatchMessages.Messages[0];
        Assert.That(entry.Body, Is.EqualTo("A gift"));
        Assert.That(entry.GiftQuantity, Is.EqualTo(2));
        Assert.That(ServerDispatchMessages.LastFetchedMessageId, Is.EqualTo(entry.MessageID));
    }

    [Test]
    public void WrongOrMissingTokenIsRefused_AndTheSessionIsLoggedIntoAgain()
    {
        int status = -1;
        Assert.That(CTNetGetEvents.send((s, value) => status = s).MoveNext(), Is.False);
        Assert.That(status, Is.EqualTo((int)CTNetStatus.NotAuthenticated));

        StartSession();
        Assert.That(StepUntil(ServerDispatch.IsServerOnline), Is.True, ServerDispatch.GetDebugStatusString());
        CTNet.AuthenticationToken = "not-a-session";
        ServerDispatch.ForceKeepAlive();
        Assert.That(StepUntil(() => !ServerDispatch.IsServerOnline()), Is.True);
        Assert.That(ServerDispatch.GetDebugStatusString(), Does.Contain((CTNet.NETWORK_EXCEPTION + 401).ToString("X")));
        Assert.That(CTNet.AuthenticationToken, Is.EqualTo("not-a-session"));

        ServerDispatch.ForceKeepAlive();
        Assert.That(StepUntil(ServerDispatch.IsServerOnline), Is.True);
        Assert.That(CTNet.AuthenticationToken, Is.Not.EqualTo("not-a-session"));
    }

    [Test]
    public void ReplyMissingARequiredKeyIsNotRead_AnOptionalOneMayBeAbsent()
    {
        HLNetObjectMap reply = HLNetJSONSerializer.Decode<HLNetObjectMap>("{\"status\":0,\"eventsHash\":\"h\"}");
        Assert.That(CTNetTypes.EventsFetchResponse.fromObject(reply), Is.Null);

        HLNetObjectMap data = HLNetJSONSerializer.Decode<HLNetObjectMap>(
            "{\"eventId\":3,\"eventState\":1,\"rankUpThreshold\":2,\"eventProgress\":10,\"eventGlobalProgress\":10,\"eventGlobalProgressVelocity\":0}");
        CTNetTypes.EventData eventData = CTNetTypes.EventData.fromObject(data);
        Assert.That(eventData.EventId, Is.EqualTo(3));
        Assert.That(eventData.Entries, Is.Null);
    }
}
