using System;
using UnityEngine;

/// <summary>
/// Keeps the server session: logs in (CTNetLogin) when it starts, then sends a keep-alive
/// (CTNetKeepAlive) every m_keepAliveInterval seconds or at once on ForceKeepAlive, and hands the
/// replies to ServerDispatchEvents and ServerDispatchMessages. A failed login, or a keep-alive the
/// server refuses, is followed by a new login on the next turn.
/// </summary>
public class ServerDispatch : MonoSingleton<ServerDispatch>
{
    /// <summary>
    /// Friends who play. Without social sign-in none is known, so every other player gets a
    /// generated name.
    /// </summary>
    public class Friends
    {
        public string GetFriendName(long playerId)
        {
            return String.Empty;
        }

        public string GetFakeNameFor(long playerId)
        {
            return "Player " + playerId;
        }

        public Texture2D GetActiveFriendsPicture(long playerId)
        {
            return null;
        }
    }

    private static Friends s_friendsDispatch = new Friends();

    [SerializeField]
    private float m_keepAliveInterval = 60.0f;

    private bool m_online = false;
    private bool m_reachable = false;
    private bool m_requestInProgress = false;
    private float m_nextContactTime = 0.0f;
    private string m_statusText = "Server: not contacted";

    public static Friends FriendsDispatch
    {
        get { return s_friendsDispatch; }
    }

    /// <summary>
    /// The player id of this session, or -1 before the first login.
    /// </summary>
    public static long SafeLocalPlayerID
    {
        get { return CTNet.LocalPlayerId; }
    }

    /// <summary>
    /// Logged in, and the last keep-alive was answered.
    /// </summary>
    public static bool IsServerOnline()
    {
        return Instance != null && Instance.m_online;
    }

    /// <summary>
    /// The last request reached the server (whatever it answered).
    /// </summary>
    public static bool IsConnectedToInternet()
    {
        return Instance != null && Instance.m_reachable;
    }

    public static string GetPlatform()
    {
        return Application.platform.ToString();
    }

    public static string GetDebugStatusString()
    {
        return Instance == null ? "Server: no dispatch" : Instance.m_statusText;
    }

    /// <summary>
    /// Sends the keep-alive (or the login, if there is no session) on the next frame.
    /// </summary>
    public static void ForceKeepAlive()
    {
        if (Instance != null)
        {
            Instance.m_nextContactTime = 0.0f;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        ServerDispatchMessages.Clear();
        CTNet.InitLogJSON();
    }

    private void Update()
    {
        if (m_requestInProgress || Time.realtimeSinceStartup < m_nextContactTime)
        {
            return;
        }
        m_requestInProgress = true;
        m_nextContactTime = Time.realtimeSinceStartup + m_keepAliveInterval;
        if (!m_online)
        {
            CTNetTypes.LoginRequest loginRequest = new CTNetTypes.LoginRequest();
            loginRequest.Version = CTNet.Version;
            loginRequest.DeviceId = AlleLor.Utils.GetDeviceId();
            loginRequest.DeviceIdBackup = AlleLor.Utils.GetDeviceIdBackup();
            loginRequest.DeviceOS = AlleLor.Utils.GetDeviceOS();
            loginRequest.Platform = GetPlatform();
            loginRequest.Locale = AlleLor.Utils.GetDeviceLocale();
            StartCoroutine(CTNetLogin.send(loginRequest, LoginCallback));
        }
        else
        {
            StartCoroutine(CTNetKeepAlive.send(new CTNetTypes.KeepAliveRequest(), KeepAliveCallback));
        }
    }

    private void LoginCallback(int status, object value)
    {
        m_requestInProgress = false;
        Contacted(status, "login");
        CTNetTypes.LoginResponse loginResponse = value as CTNetTypes.LoginResponse;
        if (loginResponse == null)
        {
            return;
        }
        m_online = true;
        HLTime.SetServerTime(loginResponse.ServerTime);
        CTNet.UseClientCompression = loginResponse.UseClientCompression;
        ServerDispatchEvents.Instance.OnLogin(loginResponse);
        StartCoroutine(ServerDispatchMessages.Fetch());
    }

    private void KeepAliveCallback(int status, object value)
    {
        m_requestInProgress = false;
        Contacted(status, "keep-alive");
        CTNetTypes.KeepAliveResponse keepAliveResponse = value as CTNetTypes.KeepAliveResponse;
        if (keepAliveResponse == null)
        {
            // The session is gone (or the server is): log in again on the next turn.
            m_online = false;
            return;
        }
        HLTime.SetServerTime(keepAliveResponse.ServerTime);
        ServerDispatchEvents.Instance.OnKeepAlive(keepAliveResponse);
        if (keepAliveResponse.LastMessageId > ServerDispatchMessages.LastFetchedMessageId)
        {
            StartCoroutine(ServerDispatchMessages.Fetch());
        }
    }

    private void Contacted(int status, string what)
    {
        m_reachable = status != CTNet.CTE_EXCEPTION && status != CTNet.CTE_NO_RESPONSE;
        m_statusText = status == CTNet.STATUS_SUCCESS
            ? string.Format("Server: online, player {0}", CTNet.LocalPlayerId)
            : string.Format("Server: {0} failed (0x{1:X})", what, status);
    }
}
