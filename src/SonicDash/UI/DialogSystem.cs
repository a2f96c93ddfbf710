/*
 * Keeps a queue of dialog pages in which only the first is on screen, and drives one show or hide
 * at a time through a four-state machine. Showing a page hides the current one and, once that hide
 * finishes, puts the new page in front of it, so the old page returns when the new one closes.
 * Enqueueing adds pages to be shown later. Closing waits for the page's transition-delay event,
 * removes pages, applies any pending page, then either opens the next page or reports that the
 * system has closed.
 */
using SonicDash.Inventory;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace SonicDash.UI
{
    public sealed class DialogSystem
    {
        private LinkedList<DialogPage> m_dialogQueue = new LinkedList<DialogPage>();

        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check.
        /// </summary>
        public event Action OnSystemClosed = () => {};
        
        public event Action OnSystemOpened = () => {};

        /// <summary>
        /// The page to put in front once the current hide finishes; a further ShowPage during that
        /// hide overwrites it.
        /// </summary>
        private DialogPage m_pending = null;

        /// <summary>
        /// A single shared instance, created eagerly; the private constructor stops others being
        /// made.
        /// </summary>
        public static readonly DialogSystem Instance = new DialogSystem();

        private DialogSystem() {}

        public DialogPage CurrentPage
        {
            get
            {
                return Empty ? null : m_dialogQueue.First.Value;
            }
        }

        public int PageCount
        {
            get
            {
                return m_dialogQueue.Count;
            }
        }

        public bool Empty
        {
            get
            {
                return PageCount == 0;
            }
        }

        private DialogSystem.State m_state = DialogSystem.State.Empty;
        public DialogSystem.State CurrentState
        {
            get
            {
                return m_state;
            }
        }
        
        public void ShowPage(DialogPage page)
        {
            if( Empty )
            {
                // Raised before the page is queued and shown, so listeners see the system open
                // before any page starts showing.
                OnSystemOpened();
                m_dialogQueue.AddFirst(page);
                OpenNext();
            }
            else
            {
                m_pending = page;
                // If a hide is already in flight, its handler will pick up m_pending, so no second
                // hide is started.
                if (m_state != DialogSystem.State.ClosingPage)
                {
                    // Passing false keeps the current page in the queue, behind the new one.
                    CloseCurrent(false);
                }
            }
        }

        public void EnqueuePage(DialogPage page)
        {
            if (Empty)
            {
                ShowPage(page);
            }
            else
            {
                m_dialogQueue.AddLast(page);
            }
        }

        public void EnqueuePageAfterCurrent(DialogPage page)
        {
            if (Empty)
            {
                ShowPage(page);
            }
            else
            {
                // The new page becomes second, so it is shown as soon as the current one closes,
                // ahead of pages queued earlier.
                m_dialogQueue.AddAfter(m_dialogQueue.First, page);
            }
        }

        public void ShowPage(DialogPageIdentifier identifier)
        {
            ShowPage(GuiPageRegistry.Instance.GetGuiPage<DialogPage>((int)identifier));
        }

        public void EnqueuePage(DialogPageIdentifier identifier)
        {
            EnqueuePage(GuiPageRegistry.Instance.GetGuiPage<DialogPage>((int)identifier));
        }

        public void EnqueuePageAfterCurrent(DialogPageIdentifier identifier)
        {
            EnqueuePageAfterCurrent(GuiPageRegistry.Instance.GetGuiPage<DialogPage>((int)identifier));
        }

        public void ClosePages(int numberOfPages)
        {
            //Keep first one. CloseCurrent will remove it
            DialogPage firstOne = m_dialogQueue.First.Value;
            // Expects a non-empty queue and at most PageCount pages. The first page is removed and
            // put back so that CloseCurrent can hide and remove it; the other removed pages are
            // dropped without being shown. ClosePages(2) on [A, B, C] leaves [A, C]; A then hides
            // and C opens.
            for (int i = 0; i < numberOfPages; i++)
            {
                m_dialogQueue.RemoveFirst();
            }
            m_dialogQueue.AddFirst(firstOne);

            CloseCurrent(true);
        }

        public void CloseCurrentPage()
        {
            ClosePages(1);
        }

        public void CloseAllPages()
        {
            if (PageCount > 0)
            {
                ClosePages(PageCount);
            }
        }

        private void CloseCurrent(bool removeFromQueue)
        {
            m_removeFromQueue = removeFromQueue;
            m_state = DialogSystem.State.ClosingPage;
            // Subscribed before Hide, so the event is caught even if Hide raises it straight away.
            CurrentPage.OnPageTransitionDelayElapsed += PageClosedHandler;
            CurrentPage.Hide();
        }

        private void PageClosedHandler ()
        {
            // Unsubscribed while CurrentPage is still the page that raised the event, before the
            // queue changes which page is first.
            CurrentPage.OnPageTransitionDelayElapsed -= PageClosedHandler;
            if (m_removeFromQueue)
            {
                m_dialogQueue.RemoveFirst();
            }

            if (m_pending != null)
            {
                m_dialogQueue.AddFirst(m_pending);
                m_pending = null;
            }

            if (Empty)
            {
                m_state = DialogSystem.State.Empty;
                OnSystemClosed();
            }
            else
            {
                // Opens whatever is now first: the pending page, or the page queued behind the one
                // just closed.
                OpenNext();
            }
        }

        private void OpenNext()
        {
            m_state = DialogSystem.State.OpeningPage;

            CurrentPage.m_onShowComplete.AddListener(PageOpenedHandler);
            CurrentPage.Show();
        }

        private void PageOpenedHandler()
        {
            CurrentPage.m_onShowComplete.RemoveListener(PageOpenedHandler);
            m_state = DialogSystem.State.Open;
        }
        
        public bool IsPageOpen(DialogPageIdentifier identifier)
        {
            DialogPage page = GuiPageRegistry.Instance.GetGuiPage<DialogPage>((int)identifier);

            // Checks every queued page, shown or waiting, by its Identifier string, so a page
            // queued for later also counts as open.
            var enumerator = m_dialogQueue.GetEnumerator();

            while (enumerator.MoveNext())
            {
                if (string.Compare(enumerator.Current.Identifier, page.Identifier) == 0)
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// Set by CloseCurrent and read by PageClosedHandler; true when the hidden page should
        /// leave the queue.
        /// </summary>
        private bool m_removeFromQueue = false;

        #region state machine

        public enum State
        {
            Empty,
            Open,
            OpeningPage,
            ClosingPage
        };

        #endregion
    }
}
