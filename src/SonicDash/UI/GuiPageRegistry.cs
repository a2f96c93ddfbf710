/*
 * Single process-wide lookup of GUI pages, keyed by the int that GuiList.IdentifierToCRC gives for
 * each page's Identifier. Pages are added with RegisterGuiPage and found by key, by key and type,
 * or by type alone.
 */
using System.Collections.Generic;

namespace SonicDash.UI
{
    /// <summary>
    /// The private constructor and static readonly Instance make this the only instance.
    /// </summary>
    public sealed class GuiPageRegistry
    {
        private Dictionary<int, GuiPage> s_menuPages = new Dictionary<int, GuiPage>();

        private GuiPageRegistry()
        {

        }

        public static readonly GuiPageRegistry Instance = new GuiPageRegistry();

        public GuiPage GetGuiPage(int identifier)
        {
            GuiPage page = null;
            // A missing key gives null, and the typed overload also gives null when the stored
            // page is another type.
            s_menuPages.TryGetValue(identifier, out page);
            return page;
        }

        public T GetGuiPage<T>(int identifier) where T : GuiPage
        {
            GuiPage page = null;
            s_menuPages.TryGetValue(identifier, out page);
            return page as T;
        }

        public T GetGuiPage<T>() where T : GuiPage
        {
            // Returns the first match in Dictionary enumeration order, which is not guaranteed, or
            // null when no page has type T.
            foreach (GuiPage page in s_menuPages.Values)
            {
                T entry = page as T;
                if (entry != null)
                {
                    return entry;
                }
            }

            return null;
        }

        public List<T> GetGuiPages<T>() where T : GuiPage
        {
            List<T> list = new List<T>();
            foreach (GuiPage page in s_menuPages.Values)
            {
                T entry = page as T;
                if (entry != null)
                {
                    list.Add(entry);
                }
            }

            return list;
        }

        public void RegisterGuiPage(GuiPage page)
        {
            // Indexer assignment replaces an earlier page with the same key rather than throwing.
            s_menuPages[GuiList.IdentifierToCRC(page.Identifier)] = page;
        }
    }
}
