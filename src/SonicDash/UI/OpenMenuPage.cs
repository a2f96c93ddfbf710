using UnityEngine;


namespace SonicDash.UI
{
	/// <summary>
	/// Opens the requested Menu Page using the Menu System.
	/// 
	/// This provides a layer of abstraction to avoid specifying the Menu System in Unity Events,
	/// since the Menu System is not intended to be used in the Unity Editor.
	/// </summary>
	[AddComponentMenu("Boom UI/Navigation/Open Menu Page")]
	public class OpenMenuPage : MonoBehaviour
	{
		[SerializeField] protected MenuPageIdentifier m_pageToOpen = MenuPageIdentifier.None;
		/// <summary>
		/// Passed unchanged to MoveToPage as its replace flag.
		/// </summary>
		[SerializeField] protected bool m_replaceCurrent = false;

		public void OpenPage()
		{
			// None is a no-op, so an unconfigured caller does nothing.
			if(m_pageToOpen != MenuPageIdentifier.None)
			{
                MenuSystem.Instance.MoveToPage(m_pageToOpen, m_replaceCurrent);
			}
		}
	}
}
