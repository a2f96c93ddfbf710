using NUnit.Framework;
using SonicDash;
using SonicDash.Loaders;
using SonicDash.Player;
using SonicDash.Track;
using SonicDash.UI;
using SonicDash.UI.Content;
using UnityEngine;

/// <summary>
/// Boot and start of a run, through the host's scene loader as the program runs them:
/// the boot scene loads the others, then the landing page's start button.
/// </summary>
public class BootTests : GameTest
{
    private int m_gameLoadComplete, m_startRunning;

    [SetUp]
    public void ListenToTheRun()
    {
        m_gameLoadComplete = m_startRunning = 0;
        HLEventDispatch.RegisterInterest("InitialGameLoadComplete", this);
        HLEventDispatch.RegisterInterest("StartRunning", this);
    }

    private void Event_InitialGameLoadComplete() { m_gameLoadComplete++; }

    private void Event_StartRunning() { m_startRunning++; }

    // The boot scene's EntryPoint loads every game scene, notifies the game and opens the landing page.
    [Test]
    public void Boot_LoadsTheScenesAndOpensTheLandingPage()
    {
        Boot();

        CollectionAssert.AreEqual(new[] { "s_boot", "s_common", "s_tracks", "s_vendor", "s_gui", "s_game", "s_missions", "s_daily_login_bonuses", "s_prizes" }, Engine.LoadedScenes);
        Assert.AreEqual(1, m_gameLoadComplete);
        Assert.IsTrue(EntryPoint.LoadingComplete);
        Assert.IsInstanceOf<SplashPage>(MenuSystem.Instance.CurrentPage);
        Assert.AreEqual("landing", MenuSystem.Instance.CurrentPage.Identifier);
    }

    // The start button leads through the swipe, the team and the track to StartRunning, and the runner moves on.
    [Test]
    public void StartGame_StartsARunThatCoversDistance()
    {
        Boot();
        StartRun();
        float start = Team.Instance.CurrentCharacter.transform.position.z;
        Engine.Step(120);

        Assert.AreEqual(1, m_startRunning);
        Assert.IsTrue(GameFlow.Instance.RunInProgress);
        Assert.IsTrue(TracksManager.Instance.IsReadyForRun);
        Assert.IsNull(MenuSystem.Instance.CurrentPage);
        Assert.Greater(Team.Instance.CurrentCharacter.transform.position.z, start + 10f);
        Assert.Greater(PlayerStats.Instance.GetStat(PlayerStats.Stat.DistanceRun_Run), 0);
    }

    // The run's first stage is counted for the character running it, Knuckles too.
    [Test]
    public void StartGame_CountsTheFirstStageForTheRunner()
    {
        Boot();
        CharacterLoader.Instance.SetCharacterToLoad(SonicDash.Constants.CharacterDefines.Type.Knuckles, 1);
        StartRun();

        Assert.AreEqual(SonicDash.Constants.CharacterDefines.Type.Knuckles, Team.Instance.CurrentCharacterType);
        Assert.AreEqual(1, PlayerStats.Instance.GetStatForCharacter(PlayerStats.Stat.Stages_Run, SonicDash.Constants.CharacterDefines.Type.Knuckles));
    }
}
