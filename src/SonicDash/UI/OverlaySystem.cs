/*
 * Single shared registry of open overlay pages. Show and hide calls are guarded by the open list,
 * so repeats neither call Show or Hide twice nor duplicate entries. Identifier overloads resolve
 * the page through the GUI page registry and then follow the same path.
 */
using System;
using System.Collections.Generic;
using SonicDash.UI.Content;

namespace SonicDash.UI
{
    public sealed class OverlaySystem
    {
        private OverlaySystem() { }
        public static readonly OverlaySystem Instance = new OverlaySystem();

        /// <summary>
        /// Order of opening is kept, but only membership is ever checked.
        /// </summary>
        private List<OverlayPage> m_openPages = new List<OverlayPage>();

        public void ShowPage(OverlayPage page)
        {
            if (IsOpen(page) == false)
            {
                page.Show();
                m_openPages.Add(page);
            }
        }

        public void ShowPage(OverlayPageIdentifier identifier)
        {
            // The identifier is cast to int as the registry key.
            ShowPage(GuiPageRegistry.Instance.GetGuiPage<OverlayPage>((int)identifier));
        }

        public void HidePage(OverlayPage page)
        {
            if (IsOpen(page) == true)
            {
                page.Hide();
                m_openPages.Remove(page);
            }
        }

        public void HidePage(OverlayPageIdentifier identifier)
        {
            HidePage(GuiPageRegistry.Instance.GetGuiPage<OverlayPage>((int)identifier));
        }

        public bool IsOpen(OverlayPage page)
        {
            return m_openPages.Contains(page);
        }

        public bool IsOpen(OverlayPageIdentifier identifier)
        {
            return IsOpen(GuiPageRegistry.Instance.GetGuiPage<OverlayPage>((int)identifier));
        }

        /// <summary>
        /// True while at least one page is shown through this system and not yet hidden.
        /// </summary>
        public bool AnyOpen()
        {
            return m_openPages.Count > 0;
        }
    }
}
