/*
 * Shows an averaged frame rate in the Text on the same object, refreshed every updateInterval
 * seconds. Update sums a rate for each frame, and when the interval runs out it writes the mean,
 * colours it and resets the sums.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SonicDash.UI
{
    public class FPSText : MonoBehaviour
    {
        public float updateInterval = 0.5F;
        private float m_accum = 0;
        private int m_frames = 0;
        private float m_timeleft = 0.0f;

        private Text m_text = null;

        protected void Start()
        {
            m_text = GetComponent<Text>();
            
            // With no Text the component disables itself, so Update never runs against a null
            // reference.
            if (!m_text)
            {
                enabled = false;
                return;
            }
            
            m_timeleft = updateInterval;
        }

        protected void Update()
        {
            m_timeleft -= Time.deltaTime;
            // Adds the rate for one frame, scaled by timeScale: a deltaTime of 0.02 at timeScale 1
            // adds 50.
            m_accum += Time.timeScale/Time.deltaTime;
            ++m_frames;

            if (m_timeleft <= 0.0f)
            {
                float fps = m_accum / m_frames;
                string newStr = string.Format("{0:F2} FPS", fps);
                m_text.text = newStr;

                // Below 10 is red, 10 up to 30 is yellow, and 30 or more is white.
                if (fps < 10)
                {
                    m_text.color = Color.red;
                }
                else
                { 	
                    if (fps < 30)
                    {
                        m_text.color = Color.yellow;
                    }
                    else
                    {
                        m_text.color = Color.white;
                    }
                }
                
                m_timeleft = updateInterval;
                m_accum = 0;
                m_frames = 0;
            }
        }
    }
}
