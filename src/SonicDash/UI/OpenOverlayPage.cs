using UnityEngine;


namespace SonicDash.UI
{
	/// <summary>
	/// Opens the requested Overlay Page using the Overlay System.
	/// 
	/// This provides a layer of abstraction to avoid specifying the Overlay System in Unity Events,
	/// since the Overlay System is not intended to be used in the Unity Editor.
	/// </summary>
    [AddComponentMenu("Boom UI/Navigation/Open Overlay Page")]
	public class OpenOverlayPage : MonoBehaviour
	{
		[SerializeField] protected OverlayPageIdentifier m_pageToOpen = OverlayPageIdentifier.None;

		public void OpenPage()
		{
			// An unset page (None) shows nothing and never reaches the Overlay System.
			if(m_pageToOpen != OverlayPageIdentifier.None)
			{
				OverlaySystem.Instance.ShowPage(m_pageToOpen);
			}
		}
	}
}
