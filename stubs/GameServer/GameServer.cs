// Stand-in for the game's live server (the HTTPS address in src/ServerURLs.cs, not reachable here).
// A small HTTP server on 127.0.0.1 that answers every request of src/CTNet*.cs from memory: players
// by device id, session tokens, events with a leaderboard of the posted scores, messages, promo
// codes. Bodies are decoded and encoded with the game's own HLNetCrypto and CTNetTypes classes.
// Start: `dotnet run --project stubs/GameServer -- <port>`, then run the game with
// GAME_SERVER_URL=http://127.0.0.1:<port>/ . Tests create a GameServer (free port) and Start() it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CTNetTypes;

public class GameServer : IDisposable
{
    private class Player
    {
        public long Id;
        public string DeviceId;
        public string Name = "-";
        public string Token;
        public string FacebookId;
        public string GamecenterId;
        public string PnsToken;
        public long Dob;
    }

    private readonly object m_lock = new object();
    private readonly HttpListener m_listener = new HttpListener();
    private readonly System.Random m_random = new System.Random();
    private readonly Dictionary<string, Player> m_playersByDevice = new Dictionary<string, Player>();
    private readonly Dictionary<string, Player> m_playersByToken = new Dictionary<string, Player>();
    /// <summary>Device id -> the handshake First.hl handed out, good for one login.</summary>
    private readonly Dictionary<string, long> m_handshakes = new Dictionary<string, long>();
    private readonly List<EventDef> m_events = new List<EventDef>();
    /// <summary>Event id -> player id -> best posted score.</summary>
    private readonly Dictionary<int, Dictionary<long, long>> m_scores = new Dictionary<int, Dictionary<long, long>>();
    /// <summary>The closed events whose end messages have been sent.</summary>
    private readonly HashSet<int> m_endedEvents = new HashSet<int>();
    private readonly List<MessageItem> m_messages = new List<MessageItem>();
    /// <summary>Promo code -> the player who redeemed it (0: not yet).</summary>
    private readonly Dictionary<string, long> m_promoCodes = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);
    private readonly List<PostTrackInviteRequest> m_invites = new List<PostTrackInviteRequest>();
    private readonly List<PostExceptionRequest> m_exceptions = new List<PostExceptionRequest>();
    private readonly List<NotificationAction> m_notifications = new List<NotificationAction>();
    private long m_nextPlayerId = 1000;
    private long m_nextMessageId = 1;
    private int m_eventsVersion = 0;

    public GameServer(int port = 0)
    {
        Port = port > 0 ? port : FreePort();
        m_listener.Prefixes.Add(BaseURL);
    }

    public int Port { get; private set; }

    /// <summary>The value for GAME_SERVER_URL.</summary>
    public string BaseURL
    {
        get { return "http://127.0.0.1:" + Port + "/"; }
    }

    public void Start()
    {
        m_listener.Start();
        Task.Run(Serve);
    }

    public void Dispose()
    {
        m_listener.Close();
    }

    /// <summary>Runs an event; its state (not started, open, closed) follows its times.</summary>
    public void AddEvent(EventDef eventDef)
    {
        lock (m_lock)
        {
            m_events.Add(eventDef);
            m_eventsVersion++;
        }
    }

    /// <summary>Sends a message from the game's operator (sender 0); recipient 0 sends it to every player.</summary>
    public void AddMessage(MessageItem message)
    {
        lock (m_lock)
        {
            message.MessageId = m_nextMessageId++;
            m_messages.Add(message);
        }
    }

    public void AddPromoCode(string code)
    {
        lock (m_lock)
        {
            m_promoCodes[code] = 0;
        }
    }

    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
        using (GameServer server = new GameServer(port))
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            EventDef eventDef = new EventDef();
            eventDef.EventId = 1;
            eventDef.Type = 1;
            eventDef.Title = "Ranking event";
            eventDef.Info = "Score as much as you can this week";
            eventDef.BannerImage = string.Empty;
            eventDef.Cost = 1;
            eventDef.ScoringStat = "Score";
            eventDef.StartTimeUTC = now;
            eventDef.EndTimeUTC = now + 7 * 24 * 3600;
            eventDef.ProgressRewards = new EventRewardDef[0];
            eventDef.Rewards = new EventRewardDef[0];
            server.AddEvent(eventDef);
            // A short progress event: 1000 points bring its milestone reward, and at its end, five
            // minutes on, every entrant gets the end reward.
            EventDef progressEvent = new EventDef();
            progressEvent.EventId = 2;
            progressEvent.Type = 0;
            progressEvent.Title = "Progress event";
            progressEvent.Info = "Score 1000 points before it ends";
            progressEvent.BannerImage = string.Empty;
            progressEvent.Cost = 1;
            progressEvent.ScoringStat = "Score";
            progressEvent.StartTimeUTC = now;
            progressEvent.EndTimeUTC = now + 5 * 60;
            progressEvent.ProgressRewards = new[] { new EventRewardDef { Threshold = 1000, ProductId = "RedStarRing", Quantity = 3 } };
            progressEvent.Rewards = new[] { new EventRewardDef { Threshold = 100, ProductId = "GoldRing", Quantity = 500 } };
            server.AddEvent(progressEvent);
            server.AddMessage(new MessageItem { MessageType = 3, Flags = 1, Caption = "Welcome", Body = "A gift to start with", GiftProductId = "RedStarRing", GiftQuantity = 5 });
            server.Start();
            Console.WriteLine("Game server stand-in on " + server.BaseURL + " (run the game with GAME_SERVER_URL=" + server.BaseURL + ")");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    private static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private async Task Serve()
    {
        while (m_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await m_listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                lock (m_lock)
                {
                    Handle(context);
                }
            }
            catch (InvalidDataException)
            {
                Reply(context, 400, null, false);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("GameServer: " + e);
                Reply(context, 500, null, false);
            }
        }
    }

    private void Handle(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string op = request.Url.Segments.Last();
        NameValueCollection query = request.QueryString;
        if (op == "First.hl")
        {
            // The client parses this reply as plain JSON.
            Reply(context, 200, First(query["version"], query["deviceId"]), false);
            return;
        }
        HLNetObjectMap body = request.HttpMethod == "POST" ? ReadBody(request) : null;
        EndClosedEvents();
        if (op == "Login.hl")
        {
            Reply(context, 200, Login(Read<LoginRequest>(body)), true);
            return;
        }
        Player player;
        if (!m_playersByToken.TryGetValue(request.Headers["HL-Auth"] ?? string.Empty, out player))
        {
            Reply(context, 401, null, false);
            return;
        }
        HLNetSerializableObject reply;
        switch (op)
        {
            case "KeepAlive.hl": reply = KeepAlive(player, Read<KeepAliveRequest>(body)); break;
            case "GetEvents.hl": reply = GetEvents(); break;
            case "EventData.hl": reply = GetEventData(player, Read<EventDataRequest>(body)); break;
            case "EventEnter.hl": reply = EnterEvent(player, Read<EventScoreReport>(body)); break;
            case "GetMessages.hl": reply = GetMessages(player); break;
            case "PostMessage.hl": reply = PostMessage(player, Read<PostMessageRequest>(body)); break;
            case "CheckName.hl": reply = CheckName(player, Read<CheckNameRequest>(body)); break;
            case "PostInvite.hl": reply = Track(player, m_invites, Read<PostTrackInviteRequest>(body)); break;
            case "PostException.hl": reply = Track(player, m_exceptions, Read<PostExceptionRequest>(body)); break;
            case "UpdateFriends.hl": reply = UpdateFriends(player, Read<UpdateFriendsRequest>(body)); break;
            case "PostNotification.hl": reply = PostNotification(player, Read<PostNotificationRequest>(body)); break;
            case "PostPNSToken.hl": reply = PostPnsToken(player, Read<PostPnsTokenRequest>(body)); break;
            case "RedeemPromoCode.hl": reply = RedeemPromoCode(player, query["code"]); break;
            case "PostDOBCurrency.hl": reply = PostDOBCurrency(player, Read<PostDOBCurrencyRequest>(body)); break;
            default: Reply(context, 404, null, false); return;
        }
        Reply(context, 200, reply, true);
    }

    #region Session

    private FirstResponse First(string version, string deviceId)
    {
        FirstResponse response = new FirstResponse();
        response.Version = CTNet.Version;
        if (version != CTNet.Version.ToString() || string.IsNullOrEmpty(deviceId))
        {
            response.Status = CTNet.Status.UnsupportedVersion;
            return response;
        }
        response.Hshake = 13L * m_random.Next(1000, 100000000);
        m_handshakes[deviceId] = response.Hshake;
        return response;
    }

    private LoginResponse Login(LoginRequest request)
    {
        LoginResponse response = new LoginResponse();
        long handshake = 0;
        bool handshakeGiven = request.DeviceId != null && m_handshakes.TryGetValue(request.DeviceId, out handshake);
        if (handshakeGiven)
        {
            m_handshakes.Remove(request.DeviceId);
        }
        if (request.Version != CTNet.Version)
        {
            response.Status = CTNet.Status.UnsupportedVersion;
            return response;
        }
        if (!handshakeGiven || !HandshakeAnswered(handshake, request.Hshake))
        {
            response.Status = CTNet.Status.BadHandshake;
            return response;
        }
        Player player;
        bool isNew = !m_playersByDevice.TryGetValue(request.DeviceId, out player);
        if (isNew)
        {
            player = new Player();
            player.Id = m_nextPlayerId++;
            player.DeviceId = request.DeviceId;
            m_playersByDevice[request.DeviceId] = player;
        }
        player.FacebookId = request.FacebookId ?? player.FacebookId;
        player.GamecenterId = request.GamecenterId ?? player.GamecenterId;
        NewToken(player);
        List<MessageItem> inbox = Inbox(player);
        response.IsNewAccount = isNew;
        response.AccountIsExactMatch = true;
        response.PlayerId = player.Id;
        response.PlayerRank = Rank(player);
        response.Dob = player.Dob;
        response.LatestMessageId = inbox.Count > 0 ? inbox[inbox.Count - 1].MessageId : 0;
        response.LatestMessageCount = inbox.Count;
        response.EventsHash = EventsHash();
        response.AssetsVersions = string.Empty;
        response.CohortData = string.Empty;
        response.UrlBundle = string.Empty;
        response.UrlAB = string.Empty;
        response.AuthenticationToken = player.Token;
        response.ServerTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        response.UseClientCompression = true;
        return response;
    }

    /// <summary>
    /// The client sends (handshake / 13) XOR a salt of 1..4095, its last digit replaced by the
    /// digit sum of the others mod 10.
    /// </summary>
    private static bool HandshakeAnswered(long handshake, long answer)
    {
        long digitSum = 0;
        for (long rest = answer / 10; rest > 0; rest /= 10)
        {
            digitSum += rest % 10;
        }
        if (answer < 0 || answer % 10 != digitSum % 10)
        {
            return false;
        }
        for (long salt = 1; salt < 4096; salt++)
        {
            if (((handshake / 13) ^ salt) / 10 == answer / 10)
            {
                return true;
            }
        }
        return false;
    }

    private KeepAliveResponse KeepAlive(Player player, KeepAliveRequest request)
    {
        NewToken(player);
        List<MessageItem> inbox = Inbox(player);
        KeepAliveResponse response = new KeepAliveResponse();
        response.LastMessageId = inbox.Count > 0 ? inbox[inbox.Count - 1].MessageId : 0;
        response.ServerTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        response.PlayerRank = Rank(player);
        response.AssetsVersions = string.Empty;
        response.AuthenticationToken = player.Token;
        response.EventsHash = EventsHash();
        return response;
    }

    /// <summary>Each login and keep-alive replaces the player's token; the old one stops working.</summary>
    private void NewToken(Player player)
    {
        if (player.Token != null)
        {
            m_playersByToken.Remove(player.Token);
        }
        player.Token = Guid.NewGuid().ToString("N");
        m_playersByToken[player.Token] = player;
    }

    #endregion

    #region Events

    private string EventsHash()
    {
        // Changes when an event is added or one opens or closes.
        return m_eventsVersion + ":" + string.Join(",", m_events.Select(e => e.EventId + "/" + State(e)));
    }

    /// <summary>0 not started, 1 open, 2 closed (EventDefinition.State).</summary>
    private static int State(EventDef eventDef)
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        return now < eventDef.StartTimeUTC ? 0 : now < eventDef.EndTimeUTC ? 1 : 2;
    }

    private EventsFetchResponse GetEvents()
    {
        EventsFetchResponse response = new EventsFetchResponse();
        foreach (EventDef eventDef in m_events)
        {
            eventDef.State = State(eventDef);
        }
        response.EventsHash = EventsHash();
        response.Events = m_events.ToArray();
        return response;
    }

    private EventDataResponse GetEventData(Player player, EventDataRequest request)
    {
        List<EventData> datas = new List<EventData>();
        foreach (int eventId in request.Events ?? new int[0])
        {
            EventDef eventDef = m_events.Find(e => e.EventId == eventId);
            if (eventDef == null)
            {
                continue;
            }
            EventLeaderboardEntry[] entries = Leaderboard(eventId);
            EventData data = new EventData();
            data.EventId = eventId;
            data.EventState = State(eventDef);
            data.RankUpThreshold = RankUpThreshold(entries.Length);
            data.EventProgress = Scores(eventId).ContainsKey(player.Id) ? Scores(eventId)[player.Id] : 0;
            data.EventGlobalProgress = entries.Sum(e => e.Score);
            data.Entries = entries;
            data.Segments = Segments(entries);
            datas.Add(data);
        }
        EventDataResponse response = new EventDataResponse();
        response.EventDatas = datas.ToArray();
        return response;
    }

    /// <summary>
    /// Takes a score posted while the event is open: a ranking event keeps the player's best, the
    /// others add it to the player's progress, and each progress reward reached by it is sent to the
    /// player as a gift message.
    /// </summary>
    private EventEnterResponse EnterEvent(Player player, EventScoreReport report)
    {
        EventEnterResponse response = new EventEnterResponse();
        EventDef eventDef = m_events.Find(e => e.EventId == report.EventId);
        if (eventDef == null || State(eventDef) != 1)
        {
            response.EnterStatus = (int)(eventDef == null ? EventEnterResponse.EnterType.EventNotFound : EventEnterResponse.EnterType.EventNotOpen);
            return response;
        }
        Dictionary<long, long> scores = Scores(report.EventId);
        long before;
        scores.TryGetValue(player.Id, out before);
        scores[player.Id] = eventDef.Type == 1 ? Math.Max(before, report.Score) : before + report.Score;
        foreach (EventRewardDef reward in (eventDef.ProgressRewards ?? new EventRewardDef[0]).Where(r => before < r.Threshold && r.Threshold <= scores[player.Id]))
        {
            EventMessage(player.Id, eventDef, c_milestoneReward, "Event reward", reward.ProductId, reward.Quantity);
        }
        response.EnterStatus = (int)EventEnterResponse.EnterType.Entered;
        return response;
    }

    // The message types the game handles for an event (EventsController.ProcessServerDispatchMessages).
    private const int c_promotion = 2, c_milestoneReward = 3, c_finishedReward = 4;

    private void EventMessage(long playerId, EventDef eventDef, int type, string body, string productId, int quantity)
    {
        m_messages.Add(new MessageItem { MessageId = m_nextMessageId++, RecipientId = playerId, EventId = eventDef.EventId, MessageType = type, Flags = 1,
            Caption = eventDef.Title, Body = body, GiftProductId = productId, GiftQuantity = quantity });
    }

    /// <summary>
    /// At an event's end each entrant is sent, once, the reward for their place (the first reward
    /// whose threshold, a number of places, covers it), and in a ranking event the rank-up places a
    /// promotion.
    /// </summary>
    private void EndClosedEvents()
    {
        foreach (EventDef eventDef in m_events)
        {
            if (State(eventDef) != 2 || !m_endedEvents.Add(eventDef.EventId))
            {
                continue;
            }
            EventLeaderboardEntry[] entries = Leaderboard(eventDef.EventId);
            for (int place = 0; place < entries.Length; place++)
            {
                if (eventDef.Type == 1 && place < RankUpThreshold(entries.Length))
                {
                    EventMessage(entries[place].PlayerId, eventDef, c_promotion, "Promoted", string.Empty, 0);
                }
                EventRewardDef reward = (eventDef.Rewards ?? new EventRewardDef[0]).FirstOrDefault(r => place < r.Threshold);
                if (reward != null)
                {
                    EventMessage(entries[place].PlayerId, eventDef, c_finishedReward, "Event finished", reward.ProductId, reward.Quantity);
                }
            }
        }
    }

    private Dictionary<long, long> Scores(int eventId)
    {
        Dictionary<long, long> scores;
        if (!m_scores.TryGetValue(eventId, out scores))
        {
            scores = m_scores[eventId] = new Dictionary<long, long>();
        }
        return scores;
    }

    private EventLeaderboardEntry[] Leaderboard(int eventId)
    {
        return Scores(eventId).OrderByDescending(s => s.Value).Select(s =>
        {
            EventLeaderboardEntry entry = new EventLeaderboardEntry();
            entry.PlayerId = s.Key;
            entry.Name = m_playersByDevice.Values.First(p => p.Id == s.Key).Name;
            entry.Score = s.Value;
            return entry;
        }).ToArray();
    }

    /// <summary>The top quarter (at least one player) ranks up.</summary>
    private static int RankUpThreshold(int players)
    {
        return Math.Max(1, players / 4);
    }

    /// <summary>Tiers of the top 10, 25, 50 and 100 percent, each with the lowest score in it.</summary>
    private static EventSegmentEntry[] Segments(EventLeaderboardEntry[] entries)
    {
        if (entries.Length == 0)
        {
            return new EventSegmentEntry[0];
        }
        return new float[] { 10.0f, 25.0f, 50.0f, 100.0f }.Select(percent =>
        {
            EventSegmentEntry segment = new EventSegmentEntry();
            segment.Percent = percent;
            segment.Score = entries[Math.Max(0, (int)Math.Ceiling(entries.Length * percent / 100.0f) - 1)].Score;
            return segment;
        }).ToArray();
    }

    /// <summary>Closed events in which the player finished in the rank-up places.</summary>
    private int Rank(Player player)
    {
        int rank = 0;
        foreach (EventDef eventDef in m_events.Where(e => State(e) == 2))
        {
            EventLeaderboardEntry[] entries = Leaderboard(eventDef.EventId);
            int place = Array.FindIndex(entries, e => e.PlayerId == player.Id);
            if (place >= 0 && place < RankUpThreshold(entries.Length))
            {
                rank++;
            }
        }
        return rank;
    }

    #endregion

    #region Messages and the rest

    private List<MessageItem> Inbox(Player player)
    {
        return m_messages.Where(m => m.RecipientId == player.Id || m.RecipientId == 0).ToList();
    }

    private GetMessagesResponse GetMessages(Player player)
    {
        GetMessagesResponse response = new GetMessagesResponse();
        response.Messages = Inbox(player).ToArray();
        response.AuthenticationToken = player.Token;
        return response;
    }

    private PostMessageResponse PostMessage(Player player, PostMessageRequest request)
    {
        PostMessageResponse response = new PostMessageResponse();
        response.AuthenticationToken = player.Token;
        MessageItem message = request.Message;
        if (message == null || !m_playersByDevice.Values.Any(p => p.Id == message.RecipientId))
        {
            response.Status = CTNet.Status.NotFound;
            return response;
        }
        if (!string.IsNullOrEmpty(request.PlayerFullName))
        {
            player.Name = request.PlayerFullName;
        }
        message.MessageId = m_nextMessageId++;
        message.SenderId = player.Id;
        m_messages.Add(message);
        return response;
    }

    private CheckNameResponse CheckName(Player player, CheckNameRequest request)
    {
        CheckNameResponse response = new CheckNameResponse();
        response.AuthenticationToken = player.Token;
        bool taken = m_playersByDevice.Values.Any(p => p != player && string.Equals(p.Name, request.Name, StringComparison.OrdinalIgnoreCase));
        response.Result = taken ? (int)CheckNameResponse.CheckFlags.Exists : 0;
        return response;
    }

    /// <summary>Keeps an invite or a crash report; its number is the track id.</summary>
    private PostTrackResponse Track<T>(Player player, List<T> kept, T posted)
    {
        kept.Add(posted);
        PostTrackResponse response = new PostTrackResponse();
        response.TrackId = kept.Count;
        response.AuthenticationToken = player.Token;
        return response;
    }

    /// <summary>The friends whose social id a player signed in with.</summary>
    private UpdateFriendsResponse UpdateFriends(Player player, UpdateFriendsRequest request)
    {
        List<ActiveFriend> active = new List<ActiveFriend>();
        foreach (FriendEntry friend in request.Friends ?? new FriendEntry[0])
        {
            Player found = m_playersByDevice.Values.FirstOrDefault(p => friend.SocialId != null && (p.FacebookId == friend.SocialId || p.GamecenterId == friend.SocialId));
            if (found != null)
            {
                ActiveFriend activeFriend = new ActiveFriend();
                activeFriend.PlayerId = found.Id;
                activeFriend.Network = friend.Network;
                activeFriend.SocialId = friend.SocialId;
                active.Add(activeFriend);
            }
        }
        UpdateFriendsResponse response = new UpdateFriendsResponse();
        response.ActiveFriends = active.ToArray();
        response.AuthenticationToken = player.Token;
        return response;
    }

    private PostNotificationResponse PostNotification(Player player, PostNotificationRequest request)
    {
        PostNotificationResponse response = new PostNotificationResponse();
        response.AuthenticationToken = player.Token;
        foreach (NotificationAction action in request.Actions ?? new NotificationAction[0])
        {
            if (!m_playersByDevice.Values.Any(p => p.Id == action.RecipientId))
            {
                response.Status = CTNet.Status.NotFound;
                continue;
            }
            m_notifications.Add(action);
        }
        return response;
    }

    private PostPnsTokenResponse PostPnsToken(Player player, PostPnsTokenRequest request)
    {
        player.PnsToken = request.PnsToken;
        PostPnsTokenResponse response = new PostPnsTokenResponse();
        response.AuthenticationToken = player.Token;
        return response;
    }

    private RedeemPromocodeResponse RedeemPromoCode(Player player, string code)
    {
        RedeemPromocodeResponse response = new RedeemPromocodeResponse();
        response.AuthenticationToken = player.Token;
        long redeemedBy;
        if (code == null || !m_promoCodes.TryGetValue(code, out redeemedBy))
        {
            response.Status = CTNet.Status.NotFound;
        }
        else if (redeemedBy != 0)
        {
            response.Status = redeemedBy == player.Id ? CTNet.Status.ClaimedByMe : CTNet.Status.ClaimedByOther;
        }
        else
        {
            m_promoCodes[code] = player.Id;
        }
        return response;
    }

    private PostDOBCurrencyResponse PostDOBCurrency(Player player, PostDOBCurrencyRequest request)
    {
        player.Dob = request.DateOfBirth;
        PostDOBCurrencyResponse response = new PostDOBCurrencyResponse();
        response.AuthenticationToken = player.Token;
        return response;
    }

    #endregion

    #region Bodies

    /// <summary>A POST body as the client encodes it (HLNetCrypto: base64 AES, gzip when HL-Ctrl is set).</summary>
    private static HLNetObjectMap ReadBody(HttpListenerRequest request)
    {
        byte[] bytes;
        using (MemoryStream buffer = new MemoryStream())
        {
            request.InputStream.CopyTo(buffer);
            bytes = buffer.ToArray();
        }
        try
        {
            return HLNetJSONSerializer.Decode<HLNetObjectMap>(HLNetCrypto.Decode(new HLNetHTTPResponse(200, request.Headers, bytes)));
        }
        catch (Exception)
        {
            throw new InvalidDataException("body");
        }
    }

    private static T Read<T>(HLNetObjectMap body) where T : HLNetSerializableObject, new()
    {
        T request = new T();
        if (body == null || !request.deserialize(body))
        {
            throw new InvalidDataException(typeof(T).Name);
        }
        return request;
    }

    private static void Reply(HttpListenerContext context, int status, HLNetSerializableObject reply, bool encode)
    {
        HttpListenerResponse response = context.Response;
        response.StatusCode = status;
        if (reply != null)
        {
            HLNetObjectMap objectMap = new HLNetObjectMap();
            reply.serialize(objectMap);
            string text = HLNetJSONSerializer.Encode(objectMap);
            if (encode)
            {
                bool compressed;
                int length = text.Length;
                text = HLNetCrypto.Encode(text, out compressed);
                if (compressed)
                {
                    response.Headers["HL-Ctrl"] = length.ToString();
                }
            }
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
        response.Close();
    }

    #endregion
}
