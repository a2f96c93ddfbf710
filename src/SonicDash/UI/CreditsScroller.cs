/*
 * Scrolls the credits upward at m_scrollSpeed units per second while activated, tracking the child
 * named End. The credits jump back to their starting position once End's tracked y reaches 8.
 */
using UnityEngine;

namespace SonicDash.UI
{
	[AddComponentMenu("Boom UI/Navigation/Credits Scroller")]
    public class CreditsScroller : MonoBehaviour
    {
        [SerializeField] public float m_scrollSpeed = 1.0f;

        private bool m_bActivated = false;
        public bool Activated
        {
            get { return m_bActivated; }
            set { m_bActivated = value; }
        }

        private Vector3 m_originalPos;
        private float m_originalEndY;
        private float m_endY;

        public void OnScreenActivated()
        {
            Activated = true;
            m_originalPos = transform.position;
            // Positions are captured on each activation, so Reset returns to wherever the credits
            // sat when the screen opened.
            m_originalEndY = m_endY = transform.FindChild("End").position.y;
        }

        public void OnScreenDeactivated()
        {
            Activated = false;
            Reset();
        }

        void Update()
        {
            if(Activated == true)
            {
                float amt = m_scrollSpeed * Time.deltaTime;
                Vector3 newPos = transform.position;
                newPos.y += amt;
                transform.position = newPos;
                // m_endY follows End's y by adding the same step instead of reading the child
                // again; with End at -20 and speed 1, a reset comes after about 28 seconds.
                m_endY += amt;


                if(m_endY >= 8.0f)
                {
                    Reset();
                }
            }
        }

        void Reset()
        {
            transform.position = m_originalPos;
            m_endY = m_originalEndY;
        }
    }
}
