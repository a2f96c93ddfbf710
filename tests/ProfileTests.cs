using System.IO;
using NUnit.Framework;
using SonicDash;
using UnityEngine;

/// <summary>
/// The profile and the property store saved and loaded again in a fresh start.
/// </summary>
public class ProfileTests : GameTest
{
    [Test]
    public void NewProfileIsSetUp_AndAWritersChangeIsThereAfterAFreshStart()
    {
        Boot();
        Assert.That(PlayerState.Instance.ProfileAPIVersion, Is.EqualTo(1));
        Assert.That(PlayerState.Instance.MusicVolume, Is.EqualTo(1f));
        Assert.That(PlayerState.Instance.TicketNotificationEnabled, Is.True);
        Assert.That(PlayerState.Instance.PlayersAge, Is.EqualTo(-1));

        using (PlayerStateWriter writer = new PlayerStateWriter("test rings"))
        {
            writer.PlayerState.AddRings(250);
        }
        Assert.That(File.ReadAllText(Path.Combine(PersistentPath, "PROPERTY_STORE_KEY")), Does.Contain("Rings"));

        Relaunch();
        Assert.That(PlayerState.Instance.Rings, Is.EqualTo(250));
        Assert.That(PlayerState.Instance.PlayersAge, Is.EqualTo(-1));
        Assert.That(PlayerState.Instance.PlayersAgeDateSet.CurrentTime, Is.GreaterThan(System.DateTime.UtcNow.AddHours(-1)));
        Assert.That(GlobalSettings.Instance.MusicVolume, Is.EqualTo(1f));
    }

    // Sent to the background mid-run, the game saves the device totals (the property store)
    // and the profile totals (the player state) as they stand.
    [Test]
    public void PlayerStatsSurviveAFreshStartThroughThePropertyStore()
    {
        StartRunPastTheTutorial();
        Engine.Step(300);
        long rings = PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsCollected_TotalDevice);
        Engine.SendApplicationPause(true);

        Relaunch();
        Assert.That(PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsCollected_TotalDevice), Is.EqualTo(rings).And.GreaterThan(0));
        Assert.That(PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsCollected_TotalProfile), Is.EqualTo(rings));
    }

    // A launch that ends no run keeps its session and its time open in the profile: the quit writes them.
    [Test]
    public void ALaunchWithNoRunKeepsItsSessionTotals()
    {
        Boot();
        Engine.Step(120);
        long open = PlayerStats.Instance.GetStat(PlayerStats.Stat.TimeGameOpen_TotalProfile);
        Engine.Quit();

        Relaunch();
        Assert.That(PlayerStats.Instance.GetStat(PlayerStats.Stat.NumSessions_TotalProfile), Is.EqualTo(2));
        Assert.That(PlayerStats.Instance.GetStat(PlayerStats.Stat.TimeGameOpen_TotalProfile), Is.GreaterThanOrEqualTo(open).And.GreaterThan(0));
    }

    // A run's profile totals go into the player state with the run's end (the quit's writer),
    // so the next launch has them.
    [Test]
    public void ARunsProfileTotalsAreThereOnTheNextLaunch()
    {
        StartRunPastTheTutorial();
        Engine.Step(120);
        UnityEngine.Object.FindObjectOfType<PauseSystem>().RequestQuit();
        long distance = PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile);

        Relaunch();
        Assert.That(PlayerStats.Instance.GetStat(PlayerStats.Stat.NumberOfRuns_TotalProfile), Is.EqualTo(1));
        Assert.That(PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_TotalProfile), Is.EqualTo(distance).And.GreaterThan(0));
    }

    // The app's quit saves the game: the rings of a run the app was closed in are counted on the next launch.
    [Test]
    public void TheAppsQuitSavesTheGame()
    {
        StartRunPastTheTutorial();
        Engine.Step(300);
        long rings = PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsCollected_TotalDevice);

        Engine.Quit();
        Relaunch();
        Assert.That(PlayerStats.Instance.GetStat(PlayerStats.Stat.RingsCollected_TotalDevice), Is.EqualTo(rings).And.GreaterThan(0));
    }
}
