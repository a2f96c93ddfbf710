using System;
using System.Linq;
using UnityEngine;
using Lorsalio;
using SonicDash;
using SonicDash.Audio;

/// <summary>
/// Part of the Monitor: prints the device tier the game picked at boot, the music as it changes
/// (clip, playing, volume), the time scale and the target frame rate as they change, the
/// achievements unlocked, the events of the native bridge, the age gate and the store (the
/// tunnels are the Monitor's, with the run's events), and each call the game makes into an Android
/// plug-in, which this desktop build lacks (the stand-in throws AndroidJavaException, as Unity
/// does off Android).
/// </summary>
public class ServiceMonitor
{
    private string m_music;
    private float m_timeScale = 1f;
    private int m_frameRate = -1, m_achievements;
    private bool m_deviceShown;

    public ServiceMonitor()
    {
        foreach (string name in new[] { "LorsalioPlugIns_InitialisedOnBoot", "LorsalioPlugIns_InitialisedOnGame", "PlayersAgeSet", "ProvideContent", "PaymentFailed", "RestorePurchasesComplete", "OfferDisplayed" })
        {
            HLEventDispatch.RegisterInterest(name, this, HLEventDispatch.Priority.Lowest);
        }
        AppDomain.CurrentDomain.FirstChanceException += (sender, e) =>
        {
            if (e.Exception is AndroidJavaException)
            {
                Console.WriteLine(string.Format("[host] android plug-in unavailable: {0} <- {1}", e.Exception.Message, Caller()));
            }
        };
    }

    /// <summary>The game's methods that reached for the Android plug-in: the wrapper, then its caller.</summary>
    private static string Caller()
    {
        System.Collections.Generic.List<string> calls = new System.Collections.Generic.List<string>();
        foreach (System.Diagnostics.StackFrame frame in new System.Diagnostics.StackTrace(2).GetFrames())
        {
            System.Reflection.MethodBase method = frame.GetMethod();
            if (calls.Count < 2 && method != null && method.DeclaringType != null && method.DeclaringType.Assembly == typeof(HLEventDispatch).Assembly)
            {
                calls.Add(method.DeclaringType.FullName + "." + method.Name);
            }
        }
        return string.Join(" <- ", calls);
    }

    public void Report()
    {
        // Every tier has the track bend: once it reads supported, the feature table is filled.
        if (!m_deviceShown && SupportedFeatures.Instance != null && SupportedFeatures.IsFeatureSupported(SupportedFeatures.FeatureType.TrackBendShader))
        {
            m_deviceShown = true;
            string[] features = Enum.GetValues(typeof(SupportedFeatures.FeatureType)).Cast<SupportedFeatures.FeatureType>()
                .Where(SupportedFeatures.IsFeatureSupported).Select(f => f.ToString()).ToArray();
            Console.WriteLine(string.Format("[host] device: {0} (quality {1}, shader LOD {2}); features: {3}", SupportedDevices.getCurrentDeviceType(),
                QualitySettings.names[QualitySettings.GetQualityLevel()], Shader.globalMaximumLOD, string.Join(", ", features)));
        }
        MusicManager music = MusicManager.Instance;
        AudioSource player = music != null ? music.GetComponent<AudioSource>() : null;
        string state = player == null || player.clip == null ? null : string.Format("{0} {1}{2}, volume {3:0.##}",
            player.clip.name, player.isPlaying ? "playing" : "stopped", player.loop ? " (loop)" : string.Empty, player.volume);
        if (state != m_music)
        {
            m_music = state;
            Console.WriteLine("[host] music: " + (state ?? "(none)"));
        }
        if (Time.timeScale != m_timeScale)
        {
            m_timeScale = Time.timeScale;
            Console.WriteLine("[host] time scale: " + m_timeScale);
        }
        if (Application.targetFrameRate != m_frameRate)
        {
            m_frameRate = Application.targetFrameRate;
            Console.WriteLine("[host] target frame rate: " + m_frameRate);
        }
        AchievementsManager achievements = AchievementsManager.Instance;
        int unlocked = achievements != null && PlayerState.Instance != null ? achievements.CalcNumAchievementsUnlocked() : 0;
        if (unlocked != m_achievements)
        {
            m_achievements = unlocked;
            Console.WriteLine(string.Format("[host] achievements: {0} of {1} unlocked ({2})", unlocked, achievements.GetNumAchievements(),
                string.Join(", ", Enumerable.Range(0, achievements.GetNumAchievements()).Select(achievements.GetAchievement).Where(a => a.Unlocked).Select(a => a.name))));
        }
    }

    private void Event_LorsalioPlugIns_InitialisedOnBoot() { Console.WriteLine("[host] event: LorsalioPlugIns_InitialisedOnBoot"); }

    private void Event_LorsalioPlugIns_InitialisedOnGame() { Console.WriteLine("[host] event: LorsalioPlugIns_InitialisedOnGame"); }

    private void Event_PlayersAgeSet(PlayerStateWriter writer)
    {
        Console.WriteLine(string.Format("[host] event: PlayersAgeSet (age {0}; notifications {1}, friends notifications {2})", PlayerState.Instance.PlayersAge,
            GlobalSettings.Instance.GetNotificationsEnabled() ? "on" : "off", PlayerState.Instance.FriendsNotificationEnabled ? "on" : "off"));
    }

    private void Event_ProvideContent(string appstoreId, int quantity, ProvideContentSource source, string identifier, string transactionId, string receiptData, string price, string currency, long timeStamp, string signature)
    {
        Console.WriteLine(string.Format("[host] event: ProvideContent ({0} x{1}, {2})", appstoreId, quantity, source));
    }

    private void Event_PaymentFailed(string appstoreId, PaymentErrorCode errorCode)
    {
        Console.WriteLine(string.Format("[host] event: PaymentFailed ({0}, {1})", appstoreId, errorCode));
    }

    private void Event_RestorePurchasesComplete(int restored) { Console.WriteLine("[host] event: RestorePurchasesComplete (" + restored + ")"); }

    private void Event_OfferDisplayed(string slot) { Console.WriteLine("[host] event: OfferDisplayed (" + slot + ")"); }
}
