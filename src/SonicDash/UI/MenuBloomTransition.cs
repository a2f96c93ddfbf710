using UnityEngine;

namespace SonicDash.UI
{
    /// <summary>
    /// The fade to white between menu pages (and on revive): fades in over the given time, then out
    /// again, or holds at white until FinishTransition. Runs on real time so it works while paused.
    /// </summary>
    public class MenuBloomTransition : MonoSingleton<MenuBloomTransition>
    {
        [SerializeField]
        private CanvasGroup m_whiteOut = null;

        private float m_duration = 0.0f;
        private float m_white = 0.0f;
        private bool m_fadingIn = false;
        private bool m_stopAtWhite = false;

        public void StartTransition(float time, bool stopAtWhite)
        {
            m_duration = time;
            m_stopAtWhite = stopAtWhite;
            m_fadingIn = true;
        }

        public void FinishTransition()
        {
            m_stopAtWhite = false;
            m_fadingIn = false;
        }

        private void Update()
        {
            float step = m_duration > 0.0f ? Time.unscaledDeltaTime / m_duration : 1.0f;
            if (m_fadingIn)
            {
                m_white = Mathf.Min(1.0f, m_white + step);
                m_fadingIn = m_white < 1.0f || m_stopAtWhite;
            }
            else
            {
                m_white = Mathf.Max(0.0f, m_white - step);
            }

            if (m_whiteOut != null)
            {
                m_whiteOut.alpha = m_white;
            }
        }
    }
}
