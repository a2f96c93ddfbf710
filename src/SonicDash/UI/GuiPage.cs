/*
 * Base for a UI canvas page. On Awake it caches its Canvas, attaches an AndroidBackButtonTrigger
 * if one is missing and registers itself with GuiPageRegistry. On Start it waits frame by frame
 * until a camera with the subclass-supplied tag exists, then assigns that camera to the canvas.
 * Hiding a page starts a timer of m_pageTransitionDelay and raises OnPageTransitionDelayElapsed
 * when it ends. Named references let callers look up scene objects by string, and the editor load
 * and save hooks toggle the page's objects before invoking their inspector events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SonicDash.UI
{
    /// <summary>
    /// A "GUI page" is a UI canvas that can be shown or hidden independently of the other
    /// pages. Makes use of the GuiGroup base-class.
    /// </summary>
    [RequireComponent(typeof(GraphicRaycaster), typeof(Canvas), typeof(CanvasScaler))]
    public abstract class GuiPage : GuiGroup
    {
        [SerializeField]
        protected string m_identifier;

        [Tooltip("How long subsequent pages should wait before starting their show animations")]
        [SerializeField]
        protected float m_pageTransitionDelay;

        private Canvas m_canvas;

        /// <summary>
        /// Starting with an empty handler means the event can be raised without a null check even
        /// when nobody has subscribed.
        /// </summary>
        public event Action OnPageTransitionDelayElapsed = () => { };
        [SerializeField]
        protected List<NamedReference> m_namedReferences = new List<NamedReference>();

        [SerializeField]
        protected UnityEvent m_onEditorLoad = new UnityEvent();

        [SerializeField]
        protected UnityEvent m_onEditorSave = new UnityEvent();

        public string Identifier
        {
            get { return m_identifier; }
            set { m_identifier = value; }
        }

        public float PageTransitionDelay
        {
            get { return m_pageTransitionDelay; }
        }

        /// <summary>
        /// The base hide runs first, then the delay coroutine starts, so the elapsed event fires
        /// m_pageTransitionDelay seconds after Hide, as timed by Utilities.WaitForRealSeconds.
        /// </summary>
        public override void Hide()
        {
            base.Hide();

            StartCoroutine(DoPageTransition());
        }

        public GameObject GetNamedReference(string referenceName)
        {
            if (string.IsNullOrEmpty(referenceName))
            {
                return null;
            }
            
            // Searches the list in order, so if two entries share a name the first one wins.
            for (int i = 0; i < m_namedReferences.Count; i ++)
            {
                if (m_namedReferences[i].m_referenceName == referenceName)
                {
                    return m_namedReferences[i].m_referenceValue;
                }
            }

            return null;
        }

        public virtual void OnEditorSceneLoad()
        {
            SetObjectsActive(true);
            SetInteractable(true);

            m_onEditorLoad.Invoke();
        }

        public virtual void OnEditorSceneSave()
        {
            // Pages are left deactivated and non-interactable, the reverse of the load hook,
            // before the save event runs.
            SetObjectsActive(false);
            SetInteractable(false);

            m_onEditorSave.Invoke();
        }

        protected virtual void Awake()
        {
            m_canvas = GetComponent<Canvas>();
            if (GetComponent<AndroidBackButtonTrigger>() == null)
            {
                gameObject.AddComponent<AndroidBackButtonTrigger>();
            }

            GuiPageRegistry.Instance.RegisterGuiPage(this);
        }

        protected virtual void Start()
        {
            if (m_canvas != null)
            {
                StartCoroutine(FindUICameraForCanvas());
            }
        }

        protected abstract string CameraTagForCanvas();

        protected IEnumerator FindUICameraForCanvas()
        {
            string cameraTag = CameraTagForCanvas();
            GameObject cameraObject = GameObject.FindWithTag(cameraTag);

            // Polls once per frame until an object with the tag appears; if none ever does, the
            // coroutine keeps polling.
            while (cameraObject == null)
            {
                yield return null;
                cameraObject = GameObject.FindWithTag(cameraTag);
            }

            // The tagged object is expected to carry a Camera; without one, worldCamera is set to
            // null.
            m_canvas.worldCamera = cameraObject.GetComponent<Camera>();
        }

        private IEnumerator DoPageTransition()
        {
            yield return StartCoroutine(Utilities.WaitForRealSeconds(m_pageTransitionDelay));
            OnPageTransitionDelayElapsed();
        }
    }
}
