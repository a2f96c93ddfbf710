using UnityEngine;
using UnityEngine.UI;


namespace SonicDash.UI
{
	public class HLTimeText : MonoBehaviour 
	{
		public float updateInterval = 1.0f;
        private float m_timeleft = 0.0f;

		private Text m_text = null;

		
		protected void Start()
		{
			// Initialize our text object and disable if invalid
			m_text = GetComponent<Text>();
			
			if (!m_text)
			{
				enabled = false;
				return;
			}
			
			// Initialize the timeleft object
			m_timeleft = updateInterval;
		}
		
		protected void Update()
		{
			// Check and decrement the time left
			m_timeleft -= Time.unscaledDeltaTime;
			
			// If we've expired our time, then update the time
			if (m_timeleft <= 0.0f)
			{
                HLTime.HLDateTime currTime = HLTime.GetCurrentTime();
                string strTime = System.String.Format("HLTime: {0:MM/dd/yy H:mm:ss}", currTime.CurrentTime);
				m_text.text = strTime;

                // Green when IsTrustedTime is set, red otherwise. The colour refreshes only once
                // per interval.
                if (currTime.IsTrustedTime)
                {
                    m_text.color = Color.green;
                }
                else
                {
                    m_text.color = Color.red;
                }

				// Reset the time left
				m_timeleft = updateInterval;
			}
		}
	}
}
