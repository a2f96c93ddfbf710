using UnityEngine;

using SonicDash;

namespace SonicDash.DebugToggle
{
	public class DebugToggleManager : MonoSingleton<DebugToggleManager> {}
	
	/// <summary>
	/// Handles the toggling of GameObjects which themselves contain a collection of objects, 
	/// typically representing some unique content page.
	/// </summary>
	public class DebugToggler : MonoBehaviour
	{
		/// <summary>
		/// Hiding remembers whether the object was active; showing brings it back only if it was
		/// active then.
		/// </summary>
		public void SetDebugObjectActive( bool isActive )
		{
			if( isActive )
			{
				if( m_enableOnActivate )
				{
					gameObject.SetActive( true );
				}
			}
			else
			{
				m_enableOnActivate = gameObject.activeSelf;
				gameObject.SetActive( false );
			}
		}
		
		private void Start()
		{
			// Every toggled page starts hidden whatever its scene state, so the first show needs
			// an earlier hide that recorded it as active.
			gameObject.SetActive( false );
		}
		
		private bool m_enableOnActivate = false;
	}
}
