/*
 * Opens the first menu, dialog and overlay pages once the GUI has finished loading, and does so
 * only once. OverrideDefaultPage, used by deep-link handling at boot, lets other code choose any
 * of the three pages beforehand. OpenPages sets the canOpen gate and calls Start on an existing
 * instance, and Unity also calls Start. Whichever call comes after the gate is set launches the
 * coroutine, and the static open flag stops a second launch. The chosen pages stay in static
 * fields, where ResetToInitialMenuPage reuses the menu page.
 */
using System.Collections;

using UnityEngine;

using Lorsalio.Localisation;

namespace SonicDash.UI
{
    public class GuiInitializer : MonoSingleton<GuiInitializer>
    {
        [SerializeField]
        private MenuPageIdentifier m_defaultMenuPageIdentifier;
        [SerializeField]
        private DialogPageIdentifier m_defaultDialogPageIdentifier;
        [SerializeField]
        private OverlayPageIdentifier m_defaultOverlayPageIdentifier;

        private static MenuPage s_initialMenuPage = null;
        private static DialogPage s_initialDialogPage = null;
        private static OverlayPage s_initialOverlayPage = null;

        /// <summary>
        /// Static gates shared across instances: canOpen is set by OpenPages, and open is set when
        /// the coroutine begins.
        /// </summary>
        private static bool canOpen = false;
        private static bool open = false;

        /// <summary>
        /// The page is stored by its runtime type, filling the menu, dialog or overlay slot, and a
        /// null page changes nothing.
        /// </summary>
        public static void OverrideDefaultPage(GuiPage page)
        {
            MenuPage menu = page as MenuPage;
            if (menu != null)
            {
                s_initialMenuPage = menu;
            }

            DialogPage dialog = page as DialogPage;
            if (dialog != null)
            {
                s_initialDialogPage = dialog;
            }

            OverlayPage overlay = page as OverlayPage;
            if (overlay != null)
            {
                s_initialOverlayPage = overlay;
            }
        }

        public static void OpenPages()
        {
            canOpen = true;
            if (Instance != null)
            {
                // If Unity has not called Start yet, this call opens the pages now, and the open
                // flag makes the later Start do nothing.
                Instance.Start();
            }  
        }

        protected void Start()
        {
            if (canOpen && !open)
            {
                StartCoroutine(OpenGuiPages());
            }
        }

        private IEnumerator OpenGuiPages()
        {
            // Set before waiting, so a Start or OpenPages call during the wait does not start a
            // second coroutine.
            open = true;

            GuiLoader loader = FindObjectOfType<GuiLoader>();

            // With no GuiLoader in the scene, pages open at once; otherwise the coroutine polls
            // once per frame until Loaded is true.
            while (loader != null && !loader.Loaded)
            {
                yield return null;
            }

            // Overridden pages are kept, and defaults from the registry fill only the slots that
            // are still null.
            s_initialMenuPage = s_initialMenuPage ?? GuiPageRegistry.Instance.GetGuiPage<MenuPage>((int)m_defaultMenuPageIdentifier);
            s_initialDialogPage = s_initialDialogPage ?? GuiPageRegistry.Instance.GetGuiPage<DialogPage>((int)m_defaultDialogPageIdentifier);
            s_initialOverlayPage = s_initialOverlayPage ?? GuiPageRegistry.Instance.GetGuiPage<OverlayPage>((int)m_defaultOverlayPageIdentifier);

            // A slot that is still null, because no page is registered for the identifier, is
            // skipped.
            if (s_initialMenuPage != null)
            {
                MenuSystem.Instance.MoveToPage(s_initialMenuPage);
            }

            if (s_initialDialogPage != null)
            {
                DialogSystem.Instance.ShowPage(s_initialDialogPage);
            }

            if (s_initialOverlayPage != null)
            {
                OverlaySystem.Instance.ShowPage(s_initialOverlayPage);
            }
        }

        public void ResetToInitialMenuPage()
        {
            if (s_initialMenuPage != null)
            {
                MenuSystem.Instance.MoveToPage(s_initialMenuPage);
            }
        }
    }
}
