using System.Linq;
using NUnit.Framework;
using SonicDash.FTUE;
using SonicDash.UI;
using UnityEngine;

/// <summary>
/// J05: menus, dialogs, overlays and the back button, through the page systems.
/// </summary>
public class GuiTests : GameTest
{
    /// <summary>Counts the MenuSystemOpened/Closed events.</summary>
    private class MenuEvents : MonoBehaviour
    {
        public int Opened, Closed;
        void Awake() { HLEventDispatch.RegisterInterest("MenuSystemOpened", this); HLEventDispatch.RegisterInterest("MenuSystemClosed", this); }
        void Event_MenuSystemOpened() { Opened++; }
        void Event_MenuSystemClosed() { Closed++; }
    }

    /// <summary>A page object as a GUI scene holds it: the page component, its identifier and one content object.</summary>
    private static T Page<T>(string identifier) where T : GuiPage
    {
        GameObject go = new GameObject(identifier);
        T page = go.AddComponent<T>();
        page.Identifier = identifier;
        GameObject content = new GameObject(identifier + " content");
        content.transform.SetParent(go.transform);
        content.SetActive(false);
        page.m_objectsToActivate.Add(content);
        return page;
    }

    private static bool Shown(GuiPage page)
    {
        return page.m_objectsToActivate[0].activeSelf;
    }

    private static void SceneManagers()
    {
        new GameObject("FTUEManager").AddComponent<FTUEManager>();
        new GameObject("MenuBloomTransition").AddComponent<MenuBloomTransition>();
    }

    [Test]
    public void MenuStackMovesForwardAndBack()
    {
        MenuPage landing = null, settings = null;
        MenuEvents events = null;
        Engine.Batch(() =>
        {
            SceneManagers();
            events = new GameObject("events").AddComponent<MenuEvents>();
            landing = Page<MenuPage>("landing");
            settings = Page<MenuPage>("settings");
        });

        MenuSystem.Instance.MoveToPage(MenuPageIdentifier.landing);
        Engine.Step(3);
        Assert.AreSame(landing, MenuSystem.Instance.CurrentPage);
        Assert.IsTrue(MenuSystem.Instance.IsOpen && Shown(landing));
        Assert.AreEqual(1, events.Opened);

        MenuSystem.Instance.MoveToPage(MenuPageIdentifier.settings);
        Engine.Step(3);
        Assert.AreSame(settings, MenuSystem.Instance.CurrentPage);
        Assert.IsTrue(Shown(settings) && !Shown(landing) && MenuSystem.Instance.CanMoveBack);

        MenuSystem.Instance.MoveToPreviousPage();
        Engine.Step(3);
        Assert.AreSame(landing, MenuSystem.Instance.CurrentPage);
        Assert.IsTrue(Shown(landing) && !Shown(settings) && !MenuSystem.Instance.CanMoveBack);

        MenuSystem.Instance.CloseAllPages();
        Engine.Step(3);
        Assert.AreEqual(MenuSystem.State.Empty, MenuSystem.Instance.CurrentState);
        Assert.IsFalse(Shown(landing));
        Assert.AreEqual(1, events.Closed);
    }

    [Test]
    public void DialogQueueShowsTheNextDialogAfterTheFirstCloses()
    {
        DialogPage info = null, tickets = null;
        Engine.Batch(() =>
        {
            SceneManagers();
            info = Page<DialogPage>("general_information");
            tickets = Page<DialogPage>("tickets");
        });

        DialogSystem.Instance.ShowPage(DialogPageIdentifier.general_information);
        DialogSystem.Instance.EnqueuePage(DialogPageIdentifier.tickets);
        Engine.Step(3);
        Assert.AreSame(info, DialogSystem.Instance.CurrentPage);
        Assert.IsTrue(Shown(info) && !Shown(tickets));
        Assert.AreEqual(2, DialogSystem.Instance.PageCount);

        info.Close();
        Engine.Step(3);
        Assert.AreSame(tickets, DialogSystem.Instance.CurrentPage);
        Assert.IsTrue(Shown(tickets) && !Shown(info));
        Assert.AreEqual(DialogSystem.State.Open, DialogSystem.Instance.CurrentState);

        tickets.Close();
        Engine.Step(3);
        Assert.IsTrue(DialogSystem.Instance.Empty && !Shown(tickets));
    }

    // J05: offline, the inbox page opens the "no internet" dialog, which offers only its positive
    // button: the back key (pressing a live close or cancel button) leaves it open, its button closes
    // it, and the back key then leaves the inbox for the landing page.
    [Test]
    public void BackButtonClosesTheDialogBeforeLeavingTheMenuPage()
    {
        Boot();
        FTUEManager.Instance.SkipFTUETutorials();
        Object.FindObjectsOfType<OpenMenuPage>().First(opener => opener.name == "InboxButton").OpenPage();
        Engine.Step(30);
        Assert.IsTrue(DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.general_information));
        Assert.AreEqual("inbox", MenuSystem.Instance.CurrentPage.Identifier);

        Input.QueueKeys(KeyCode.Escape);
        Engine.Step(30);
        Assert.IsTrue(DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.general_information), "no close or cancel button to press");

        Assert.IsTrue(ScreenCommands.Feed(new[] { "press", "Positive", "Button" }));
        Engine.Step(30);
        Assert.IsTrue(DialogSystem.Instance.Empty);
        Assert.AreEqual("inbox", MenuSystem.Instance.CurrentPage.Identifier);

        Input.QueueKeys(KeyCode.Escape);
        Engine.Step(30);
        Assert.AreEqual("landing", MenuSystem.Instance.CurrentPage.Identifier);
    }
}
