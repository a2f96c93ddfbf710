/*
 * Shows and hides a set of UI objects as one group, firing UnityEvents at the start and end of
 * each transition and switching the CanvasGroup's interactable flag. Show and Hide each stop any
 * running coroutine before starting their own completion step, so a pending completion from the
 * opposite call is dropped. Each completion step runs after its configured delay, or inside the
 * same call when that delay is zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using SonicDash.FTUE;

namespace SonicDash.UI
{
    [AddComponentMenu("Boom UI/Other/GUI Group")]
    [RequireComponent(typeof(CanvasGroup))]
    public class GuiGroup : MonoBehaviour
    {
        #region Public Variables

        [SerializeField]
        public UnityEvent m_onShow = new UnityEvent();
        [SerializeField]
        public UnityEvent m_onShowComplete = new UnityEvent();
        [SerializeField]
        public UnityEvent m_onHide = new UnityEvent();
        [SerializeField]
        public UnityEvent m_onHideComplete = new UnityEvent();

        [SerializeField]
        public List<GameObject> m_objectsToActivate = new List<GameObject>();

        #endregion
        #region Protected Variables

        [SerializeField]
        protected float m_showDuration = 0.0f;
        [SerializeField, Tooltip("The time after which it is safe to hide all group objects")]
        protected float m_hideDuration = 0.0f;

        [SerializeField, Tooltip("Whether group elements should be interactable as soon as the show animation starts playing")]
        protected bool m_immediatelyInteractable = false;

        #endregion
        #region Callbacks

        [HideInInspector]
        public virtual void Show()
        {
            // Stop old actions
            StopAllCoroutines();

            // The group becomes interactable either as the show starts or only once ShowComplete
            // runs, depending on m_immediatelyInteractable.
            if (m_immediatelyInteractable)
            {
                SetInteractable(true);
            }

            SetObjectsActive(true);

            m_onShow.Invoke();

            // The FTUE phase is re-applied after the group's objects are active and the m_onShow
            // listeners have run.
            FTUEManager.Instance.ReApplyCurrentPhase();

            StartCoroutine(DoShowComplete());
        }

        [HideInInspector]
        public virtual void Hide()
        {
            // Stop old actions
            StopAllCoroutines();

            m_onHide.Invoke();

            // Input is cut off as soon as the hide starts, while the objects stay active until
            // HideComplete runs.
            SetInteractable(false);

            StartCoroutine(DoHideComplete());
        }

        public void SetInteractable(bool interactable) {
            GetComponent<CanvasGroup>().interactable = interactable;
        }

        /// <summary>
        /// Subclasses can override Close; this base version only hides the group.
        /// </summary>
        public virtual void Close()
        {
            Hide();
        }


        protected virtual void ShowComplete()
        {
            if (!m_immediatelyInteractable)
            {
                SetInteractable(true);
            }

            m_onShowComplete.Invoke();
        }

        protected virtual void HideComplete()
        {
            SetObjectsActive(false);

            m_onHideComplete.Invoke();
        }

        #endregion
        #region Helper Functions

        protected void SetObjectsActive(bool active)
        {
            // Null entries in the list are skipped.
            for (int i = 0; i < this.m_objectsToActivate.Count; i++)
            {
                if (this.m_objectsToActivate[i] != null)
                {
                    this.m_objectsToActivate[i].SetActive(active);
                }
            }
        }

        private IEnumerator DoShowComplete()
        {
            // With a zero or negative duration nothing is yielded, so StartCoroutine runs
            // ShowComplete before Show returns.
            if (m_showDuration > 0)
            {
                yield return StartCoroutine(Utilities.WaitForRealSeconds(m_showDuration));
            }

            ShowComplete();
        }

        private IEnumerator DoHideComplete()
        {
            if (m_hideDuration > 0)
            {
                yield return StartCoroutine(Utilities.WaitForRealSeconds(m_hideDuration));
            }

            HideComplete();
        }

        #endregion
    }
}
