using System.Linq;
using NUnit.Framework;
using SonicDash.FTUE;
using SonicDash.UI;
using UnityEngine;

/// <summary>
/// Menus, dialogs, overlays and the back button, through the host's pages. (The dialog queue:
/// TimedMetaTests' ticket refill, whose confirm dialog follows the tickets dialog.)
/// </summary>
public class GuiTests : GameTest
{
    /// <summary>Counts the MenuSystemOpened/Closed events.</summary>
    private class MenuEvents
    {
        public int Opened, Closed;
        public MenuEvents() { HLEventDispatch.RegisterInterest("MenuSystemOpened", this); HLEventDispatch.RegisterInterest("MenuSystemClosed", this); }
        private void Event_MenuSystemOpened() { Opened++; }
        private void Event_MenuSystemClosed() { Closed++; }
    }

    private static bool Shown(GuiPage page)
    {
        return page.m_objectsToActivate[0].activeSelf;
    }

    // The menu bar's inbox button moves the menu stack on to the inbox, which offline opens the
    // "no internet" dialog; it offers only its positive button: the back key (pressing a live close
    // or cancel button) leaves it open, its button closes it, and the back key then leaves the inbox
    // for the landing page, with no quit prompt. The run's start closes the menu.
    [Test]
    public void BackButtonClosesTheDialogBeforeLeavingTheMenuPage()
    {
        MenuEvents events = new MenuEvents();
        Boot();
        Assert.AreEqual(1, events.Opened);
        GuiPage landing = MenuSystem.Instance.CurrentPage;
        FTUEManager.Instance.SkipFTUETutorials();
        Object.FindObjectsOfType<OpenMenuPage>().First(opener => opener.name == "InboxButton").OpenPage();
        Engine.Step(30);
        Assert.IsTrue(DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.general_information));
        GuiPage inbox = MenuSystem.Instance.CurrentPage;
        Assert.AreEqual("inbox", inbox.Identifier);
        Assert.IsTrue(Shown(inbox) && !Shown(landing) && MenuSystem.Instance.CanMoveBack);

        Input.QueueKeys(KeyCode.Escape);
        Engine.Step(30);
        Assert.IsTrue(DialogSystem.Instance.IsPageOpen(DialogPageIdentifier.general_information), "no close or cancel button to press");

        Assert.IsTrue(ScreenCommands.Feed("press Positive Button".Split(' ')));
        Engine.Step(30);
        Assert.IsTrue(DialogSystem.Instance.Empty);
        Assert.AreSame(inbox, MenuSystem.Instance.CurrentPage);

        Input.QueueKeys(KeyCode.Escape);
        Engine.Step(30);
        Assert.AreSame(landing, MenuSystem.Instance.CurrentPage);
        Assert.IsTrue(Shown(landing) && !Shown(inbox) && !MenuSystem.Instance.CanMoveBack);
        Assert.IsTrue(DialogSystem.Instance.Empty, "the same back key asks nothing on the landing page");

        StartRun();
        Assert.AreEqual(MenuSystem.State.Empty, MenuSystem.Instance.CurrentState);
        Assert.AreEqual(1, events.Closed);
    }
}
