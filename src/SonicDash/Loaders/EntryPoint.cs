using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;

using Lorsalio.Localisation;

using SonicDash.FTUE;
using SonicDash.Flow;
using SonicDash.Gameplay;
using SonicDash.Inventory;
using SonicDash.Skybox;
using SonicDash.Sprites;
using SonicDash.Track;
using SonicDash.UI;
using SonicDash.Utils;

using Debug = UnityEngine.Debug;

namespace SonicDash.Loaders
{
    /// <summary>
    /// Startup object that loads every game scene additively, reports progress through
    /// LoadingProgress and LoadingComplete, and then notifies the game. Only the first instance
    /// survives.
    /// </summary>
    public class EntryPoint : MonoBehaviour
    {
        /// <summary>
        /// Chooses which scene this entry point was started from. LoadGameScenes skips loading a
        /// scene the chosen mode already provides.
        /// </summary>
        public enum Mode
        {
            Common = 0,
            Game,
            UI,
            Dev_Character,
            Dev_Zone,
            GuiPage,
            Boot,
            Editor
        }

        #region Public Variables

        [SerializeField]
        public Mode m_entryMode = Mode.Common;

        [SerializeField] public Shader m_replacementUIShader;
        [SerializeField] public Shader m_replacementFontShader;
        /// <summary>
        /// Average progress of all pending scene loads, from 0 to 1. It is set to exactly 1 only
        /// once every load has finished.
        /// </summary>
        public static float LoadingProgress { get; private set; }
        public static bool LoadingComplete { get; private set; }

        #endregion
        #region Singleton Instance

        private static EntryPoint Instance { get; set; }

        #endregion
        #region Unity Functions

        /// <summary>
        /// Called on the frame when a script is enabled just before any of the Update methods are called the first time.
        /// </summary>
        private void Awake()
        {
            // A second EntryPoint destroys only this component, not its GameObject, so the
            // duplicate's object stays in the scene.
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(this);
            }
        }

        /// <summary>
        /// Start is called on the frame when a script is enabled just before any of the Update methods is called the first time.
        /// </summary>
        private void Start()
        {
            // Dont destroy this object, so that when scenes are loaded, it remains
            DontDestroyOnLoad(this);

            // Load necessary scenes
            StartCoroutine(LoadGameScenes(m_entryMode));

            // Replace the shaders of the UI items here
            if (m_replacementUIShader != null)
            {
                // Only the first Image and first Text found under this object get the replacement
                // shader. Changing .material makes the component use its own material instance.
                Image image = GetComponentInChildren<Image>();
                if (image != null)
                {
                    image.material.shader = m_replacementUIShader;
                }
            }
            if (m_replacementFontShader != null)
            {
                Text text = GetComponentInChildren<Text>();
                if (text != null) {
                    text.material.shader = m_replacementFontShader;
                }
            }
        }

        #endregion

        #region Load Functions

        /// <summary>
        /// The steps run in a fixed order. Boot is queued first, the game waits on localisation,
        /// the remaining scenes are queued, it waits on all loads, runs the editor loader in Editor
        /// mode, sets the completion flags, waits on the sprite database and finally calls
        /// NotifyGame.
        /// </summary>
        private IEnumerator LoadGameScenes(Mode entryMode)
        {
            List<AsyncOperation> sceneLoadOperations = new List<AsyncOperation>();

            // If we set to load a GUI page, override the default GUI page.
            if (m_entryMode == Mode.GuiPage)
            {
                // This tests the field, not the entryMode parameter. The two hold the same value
                // only when called from Start.
                GuiInitializer.OverrideDefaultPage(FindObjectOfType<GuiPage>());
            }

            if (entryMode != Mode.Boot)
            {
                // load the BOOT scene. do it here before localisation because Boot sets up the canvas camera
                sceneLoadOperations.Add(Application.LoadLevelAdditiveAsync("s_boot"));
            }


            // Wait for the localisation to finish processing
            while (!HLLanguageStrings.IsLoaded)
            {
                yield return null;
            }

            // Add Common items to the load list
            if (entryMode != Mode.Common)
            {
                sceneLoadOperations.Add(Application.LoadLevelAdditiveAsync("s_common"));
            }

            // This is set true first and cleared only when s_tracks is loaded, so it stays true
            // only in Editor mode.
            TracksManager.GeneratingFromEditor = true;
            // Add the current track to load list
            if (entryMode != Mode.Editor) {
                sceneLoadOperations.Add(Application.LoadLevelAdditiveAsync("s_tracks"));
                TracksManager.GeneratingFromEditor = false;
            }

            // Add vendor to load list
            sceneLoadOperations.Add(Application.LoadLevelAdditiveAsync("s_vendor"));

            // Add GUI to list
            if (entryMode != Mode.UI)
            {
                sceneLoadOperations.Add(Application.LoadLevelAdditiveAsync("s_gui"));
            }

            // Add Game to list
            if (entryMode != Mode.Game && entryMode != Mode.Editor)
            {
                // Editor mode skips s_game as well as Game mode does.
                sceneLoadOperations.Add(Application.LoadLevelAdditiveAsync("s_game"));
            }

            sceneLoadOperations.Add(Application.LoadLevelAdditiveAsync("s_missions"));
            sceneLoadOperations.Add(Application.LoadLevelAdditiveAsync("s_daily_login_bonuses"));
            sceneLoadOperations.Add(Application.LoadLevelAdditiveAsync("s_prizes"));

            // Wait for the load operations to be done
            while (sceneLoadOperations.Exists(op => !op.isDone))
            {
                // This is a plain mean of the operations. With five loads at 1.0, 1.0, 0.5, 0 and
                // 0, progress is 2.5 / 5 = 0.5. Every mode queues at least s_vendor, so Count is
                // never zero here.
                float progress = 0.0f;
                for (int i = 0; i < sceneLoadOperations.Count; ++i)
                {
                    progress += sceneLoadOperations[i].progress;
                }
                progress /= sceneLoadOperations.Count;
                LoadingProgress = progress;
                yield return null;
            }

            if (entryMode == Mode.Editor) {
                EditorLoader eLoader = GameObject.FindObjectOfType<EditorLoader>();
                // In Editor mode an EditorLoader must exist once the scenes have loaded, because
                // its LoadScene is awaited here before loading is flagged complete.
                yield return StartCoroutine(eLoader.LoadScene());
            }

            // Set the flags that say loading is finished
            LoadingProgress = 1.0f;
            // LoadingComplete goes true before the sprite database wait below. Anything polling it
            // can therefore run before NotifyGame.
            LoadingComplete = true;

            // wait for the sprite database to be loaded
            while (MonoSingleton<SpriteDatabase>.Instance == null || !MonoSingleton<SpriteDatabase>.Instance.IsLoaded)
            {
                yield return null;
            }

            // Notify the game that it's all loaded and ready
            NotifyGame(entryMode);
        }

        private void NotifyGame(Mode entryMode)
        {
            // Setup HLPropertyStore
            if (HLBuildConfiguration.Current == HLBuildConfiguration.Build.Development) {
                // The client version is forced to 1 only in Development builds. Other builds keep
                // whatever value the store already holds.
                HLPropertyStore.ClientVersion = 1;
            }

            HLPropertyStore.Key = "PROPERTY_STORE_KEY";
            // The key has to be set before Load is called.
            HLPropertyStore.Load();

            // Hide the canvas
            BootFlow.HideCanvas();

            // This event fires after the canvas is hidden but before any GUI page is opened.
            // InitialGameLoadComplete fires only after the pages are open.
            HLEventDispatch.GenerateEvent("InitialGameLoadCompletePreGui");

            // Open gui pages
            GuiInitializer.OpenPages();

            HLEventDispatch.GenerateEvent("InitialGameLoadComplete");
        }

        #endregion
    }
}
