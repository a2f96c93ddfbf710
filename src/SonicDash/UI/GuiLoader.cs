/*
 * On Awake, loads every GUI page scene additively, with scene names taken from GuiList for each
 * page type. It then moves all menu, dialog and overlay pages under the objects tagged Menu Root,
 * Dialog Root and Overlay Root, and sets Loaded.
 */
using SonicDash.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SonicDash.UI
{
    public class GuiLoader : MonoBehaviour
    {
        /// <summary>
        /// Stays false until the loading coroutine has reparented the pages, so callers can poll
        /// it.
        /// </summary>
        public bool Loaded
        {
            get;
            private set;
        }

        public static void ReparentGuiPages()
        {
            // FindObjectsOfType returns only active objects, so pages that are inactive at this
            // point stay where they were.
            MenuPage[] fullscreenMenuPages              = FindObjectsOfType<MenuPage>();
            GameObject fullscreenRoot                   = GameObject.FindWithTag("Menu Root");

            for(int i = 0; i < fullscreenMenuPages.Length; ++i)
            {
                fullscreenMenuPages[i].transform.SetParent(fullscreenRoot.transform);
            }

            DialogPage[] dialogPages                    = FindObjectsOfType<DialogPage>();
            GameObject dialogRoot                       = GameObject.FindWithTag("Dialog Root");

            for(int i = 0; i < dialogPages.Length; ++i)
            {
                dialogPages[i].transform.SetParent(dialogRoot.transform);
            }
                        
            OverlayPage[] overlayPages                  = FindObjectsOfType<OverlayPage>();
            GameObject overlayRoot                      = GameObject.FindWithTag("Overlay Root");

            for(int i = 0; i < overlayPages.Length; ++i)
            {
                overlayPages[i].transform.SetParent(overlayRoot.transform);
            }                    
        }

        protected void Awake()
        {
            StartCoroutine(LoadGuiScenes());
        }

        IEnumerator LoadGuiScenes()
        {
            foreach(PageType pageType in EnumUtilities.GetValues<PageType>())
            {
                List<string> pageList = GuiList.GetPageIdentifiersFromScenes(pageType);

                for(int i = 0; i < pageList.Count; ++i)
                {
                    Application.LoadLevelAdditive(GuiList.IdentifierToSceneName(pageList[i],pageType));
                }
            }

            // Additive loads are not complete within the calling frame, so the coroutine waits a
            // frame and then for the end of a frame before searching for the loaded pages.
            yield return null;
            yield return new WaitForEndOfFrame();

            GuiLoader.ReparentGuiPages();

            Loaded = true;
        }


    }
}
