using System;
using SonicDash;

/// <summary>
/// The game's clock: the game server's time (LoginResponse/KeepAliveResponse.ServerTime, Unix
/// seconds), carried on by the local clock between replies, is trusted; before the server has
/// told it, the local clock (UTC) stands in, untrusted.
/// </summary>
public static class HLTime
{
    /// <summary>
    /// A moment and whether it came from a trusted clock. Saved inside the player state.
    /// </summary>
    [PlayerStateStruct]
    public struct HLDateTime
    {
        public DateTime CurrentTime { get; set; }
        public bool IsTrustedTime { get; set; }
    }

    private static TimeSpan s_serverOffset = TimeSpan.Zero;
    private static bool s_serverContacted = false;

    /// <summary>
    /// The game server has told its time.
    /// </summary>
    public static bool ServerContacted
    {
        get { return s_serverContacted; }
    }

    public static void SetServerTime(long serverTime)
    {
        s_serverOffset = DateTimeOffset.FromUnixTimeSeconds(serverTime).UtcDateTime - DateTime.UtcNow;
        s_serverContacted = true;
    }

    public static HLDateTime GetCurrentTime()
    {
        HLDateTime now = new HLDateTime();
        now.CurrentTime = DateTime.UtcNow + s_serverOffset;
        now.IsTrustedTime = s_serverContacted;
        return now;
    }
}
