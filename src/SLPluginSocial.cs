using UnityEngine;

// Stand-in for the platform social plug-in (social network sign-in, local user, platform
// achievements), which this desktop build cannot have. It lives in src/ rather than stubs/
// because it hands out the game's own SLSocialUser. It answers "not signed in": sign-in never
// succeeds (no OnSocialLoginSuccess is raised), the local user has no id, and achievements
// reported here go nowhere.

/// <summary>
/// The social networks a user can come from.
/// </summary>
public enum SLSocialNetworkType
{
    Facebook,
    GameCenter
}

/// <summary>
/// Social plug-in facade: nobody is ever signed in.
/// </summary>
public static class SLPluginSocial
{
    /// <summary>
    /// The signed-in user; null, as nobody is signed in.
    /// </summary>
    public static SLSocialUser Me
    {
        get { return null; }
    }

    public static bool IsSocialLoggedIn()
    {
        return false;
    }

    /// <summary>
    /// The local user of a network, with no id as nobody is signed in.
    /// </summary>
    public static SLSocialUser LocalUser(SLSocialNetworkType network)
    {
        SLSocialUser user = new SLSocialUser();
        user.network = network;
        return user;
    }

    /// <summary>
    /// Sign-in fails: no social network is available, so OnSocialLoginSuccess is never raised.
    /// </summary>
    public static void Login()
    {
        Debug.Log("SLPluginSocial: social sign-in is not available on this build; not signed in.");
    }

    public static void Logout()
    {
    }

    public static void ReportAchievement(string achievementId, float percentComplete)
    {
    }

    public static void DisplayAchievements()
    {
    }
}
