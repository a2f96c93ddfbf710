using NUnit.Framework;
using SonicDash;

/// <summary>
/// The server session against the game server stand-in (stubs/GameServer), started on a free
/// port and named to the game through GAME_SERVER_URL, in the game booted through the host's scenes.
/// </summary>
public class ServerTests : GameTest
{
    [SetUp]
    public void StartTheServer()
    {
        StartServer();
    }

    [Test]
    public void NewDeviceLogsIn_AndKeepAliveRenewsTheToken()
    {
        Boot();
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
    public void WrongOrMissingTokenIsRefused_AndTheSessionIsLoggedIntoAgain()
    {
        int status = -1;
        // This runs before Boot, so with no login the events request stops at its first step and
        // reports NotAuthenticated through its callback.
        Assert.That(CTNetGetEvents.send((s, value) => status = s).MoveNext(), Is.False);
        Assert.That(status, Is.EqualTo((int)CTNetStatus.NotAuthenticated));

        Boot();
        Assert.That(StepUntil(ServerDispatch.IsServerOnline), Is.True, ServerDispatch.GetDebugStatusString());
        CTNet.AuthenticationToken = "not-a-session";
        ServerDispatch.ForceKeepAlive();
        Assert.That(StepUntil(() => !ServerDispatch.IsServerOnline()), Is.True);
        // The refusal appears in the status string as NETWORK_EXCEPTION plus 401, written in hex.
        Assert.That(ServerDispatch.GetDebugStatusString(), Does.Contain((CTNet.NETWORK_EXCEPTION + 401).ToString("X")));
        // The refused token is not cleared; only the next keep-alive replaces it.
        Assert.That(CTNet.AuthenticationToken, Is.EqualTo("not-a-session"));

        ServerDispatch.ForceKeepAlive();
        Assert.That(StepUntil(ServerDispatch.IsServerOnline), Is.True);
        Assert.That(CTNet.AuthenticationToken, Is.Not.EqualTo("not-a-session"));
    }

    [Test]
    public void ReplyMissingARequiredKeyIsNotRead_AnOptionalOneMayBeAbsent()
    {
        HLNetObjectMap reply = HLNetJSONSerializer.Decode<HLNetObjectMap>("{\"status\":0,\"eventsHash\":\"h\"}");
        // The reply lacks a required key, so the reader returns null rather than a partly filled
        // response.
        Assert.That(CTNetTypes.EventsFetchResponse.fromObject(reply), Is.Null);

        HLNetObjectMap data = HLNetJSONSerializer.Decode<HLNetObjectMap>(
            "{\"eventId\":3,\"eventState\":1,\"rankUpThreshold\":2,\"eventProgress\":10,\"eventGlobalProgress\":10,\"eventGlobalProgressVelocity\":0}");
        CTNetTypes.EventData eventData = CTNetTypes.EventData.fromObject(data);
        Assert.That(eventData.EventId, Is.EqualTo(3));
        // Entries is absent from the data, and the reader leaves it null without failing.
        Assert.That(eventData.Entries, Is.Null);
    }
}
