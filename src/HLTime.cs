using System;
using SonicDash;

/// <summary>
/// The game's clock. This desktop build has no time server, so the local clock (UTC) is the
/// source and counts as trusted, and the "server" is contacted from the start.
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

    public static bool ServerContacted
    {
        get { return true; }
    }

    public static HLDateTime GetCurrentTime()
    {
        HLDateTime now = new HLDateTime();
        now.CurrentTime = DateTime.UtcNow;
        now.IsTrustedTime = true;
        return now;
    }
}
