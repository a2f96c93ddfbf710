/*
 * Keeps a stack of menu pages whose top page is on screen, and moves between them one transition
 * at a time. Moving to a page hides the current top, then either pops back to the target if it is
 * already lower in the stack or pushes it, and shows the new top. Requests made during a
 * transition are ignored. Going back replaces the top page with the one beneath it. Closing
 * everything empties the stack, raises the closed event and dispatches a named event, just as
 * opening from empty does.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace SonicDash.UI
{
    public sealed class MenuSystem
    {
        private Stack<MenuPage> m_menuStack = new Stack<MenuPage>();

        public event Action OnSystemClosed = () => {};

        public event Action OnSystemOpened = () => {};
        
        private MenuSystem () {}

        public static readonly MenuSystem Instance = new MenuSystem();

        public MenuPage CurrentPage
        {
            get
            {
                return m_menuStack.Count > 0 ? m_menuStack.Peek() : null;
            }
        }

        public MenuPage NextPage
        {
            get
            {
                return m_pending;
            }
        }

        public bool CanMoveBack
        {
            get
            {
                // Needs at least two pages, because MoveToPreviousPage uses the one below the top.
                return m_menuStack.Count > 1;
            }
        }

        public bool IsTransitioning
        {
            get
            {
                return CurrentState == MenuSystem.State.ClosingPage || 
                    CurrentState == MenuSystem.State.OpeningPage;
            }
        }

        public bool IsOpen
        {
            get
            {
                return CurrentState == MenuSystem.State.Open;
            }
        }

        #region state machine

        public enum State
        {
            Empty,
            Open,
            OpeningPage,
            ClosingPage
        };

        /// <summary>
        /// Starts as Empty, the enum's default value.
        /// </summary>
        private MenuSystem.State m_state;
        public MenuSystem.State CurrentState
        {
            get
            {
                return m_state;
            }
        }
        
        private bool m_removeFromStack = false;
        private MenuPage m_pending = null;

        #endregion

        #region string id methods

        public void MoveToPage(MenuPage page, bool replaceCurrent)
        {
            // Requests made during a show or hide are dropped, not queued.
            if (IsTransitioning)
            {
                return;
            }

            if (m_menuStack.Count > 0)
            {
                m_pending = page;
                // With replaceCurrent true, the current page is popped once it has hidden; with
                // false it stays beneath the new page.
                CloseCurrent(replaceCurrent);
            }
            else
            {
                OnSystemOpened();
                HLEventDispatch.GenerateEvent( "MenuSystemOpened" );
                m_menuStack.Push(page);
                OpenNext();
            }
        }

        public void MoveToPage(MenuPage page)
        {
            MoveToPage(page, false);
        }

        public void MoveToPage(MenuPageIdentifier identifier, bool replaceCurrent)
        {
            MoveToPage(GuiPageRegistry.Instance.GetGuiPage<MenuPage>((int)identifier), replaceCurrent);
        }

        public void MoveToPage(MenuPageIdentifier identifier)
        {
            MoveToPage(identifier, false);
        }

        public void MoveToPreviousPage()
        {
            // Stack.ToArray lists pages from the top down, so index 1 is the page beneath the
            // current one; this requires CanMoveBack.
            MoveToPage(m_menuStack.ToArray()[1], true);
        }

        #endregion

        #region control methods

        public void CloseAllPages()
        {
            // The stack is rebuilt to hold only the current page, so the hide below pops it and
            // leaves the stack empty, ending in the Empty state.
            MenuPage[] currentPage = {CurrentPage};
            m_menuStack = new Stack<MenuPage>(currentPage);
            CloseCurrent(true);
        }

        #endregion

        public bool CanLeaveCurrentPage()
        {
            // Expects a current page to exist.
            return CurrentPage.CanLeavePage();
        }

        private void CloseCurrent(bool removeFromStack)
        {
            m_removeFromStack = removeFromStack;
            m_state = MenuSystem.State.ClosingPage;
            CurrentPage.OnPageTransitionDelayElapsed += PageClosedHandler;
            CurrentPage.Hide();
        }

        private void PageClosedHandler ()
        {
            CurrentPage.OnPageTransitionDelayElapsed -= PageClosedHandler;
            if (m_removeFromStack)
            {
                m_menuStack.Pop();
            }

            if (m_pending != null)
            {
                // A page already in the stack is reached by popping everything above it. With
                // stack [Home, Shop, Item], Item on top, and replaceCurrent false, moving to Home
                // hides Item, pops Item and Shop, then shows Home.
                if (m_menuStack.Contains(m_pending))
                {
                    while (CurrentPage != m_pending)
                    {
                        m_menuStack.Pop();
                    }
                }
                else
                {
                    m_menuStack.Push(m_pending);
                }
                m_pending = null;
            }

            if (m_menuStack.Count > 0)
            {
                OpenNext();
            }
            else
            {
                m_state = MenuSystem.State.Empty;
                HLEventDispatch.GenerateEvent( "MenuSystemClosed" );
                OnSystemClosed();
            }
        }

        private void OpenNext()
        {
            m_state = MenuSystem.State.OpeningPage;

            CurrentPage.m_onShowComplete.AddListener(PageOpenedHandler);
            CurrentPage.Show();
        }

        private void PageOpenedHandler()
        {
            CurrentPage.m_onShowComplete.RemoveListener(PageOpenedHandler);
            m_state = MenuSystem.State.Open;
        }
    }
}
