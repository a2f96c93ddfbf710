using UnityEngine;


namespace SonicDash.UI
{
	/// <summary>
	/// Opens the requested Dialog Page using the Dialog System.
	/// 
	/// This provides a layer of abstraction to avoid specifying the Dialog System in Unity Events,
	/// since the Dialog System is not intended to be used in the Unity Editor.
	/// </summary>
	[AddComponentMenu("Boom UI/Navigation/Open Dialog Page")]
	public class OpenDialogPage : MonoBehaviour
	{
		/// <summary>
		/// Immediate shows the page now. The two enqueue options hand the page to the Dialog
		/// System's queue calls instead.
		/// </summary>
		public enum OpeningBehaviour
        {
            Immediate,
			Enqueue,
			EnqueueAfterCurrent
        };

		[SerializeField] protected DialogPageIdentifier m_pageToOpen = DialogPageIdentifier.None;
		[SerializeField] protected OpeningBehaviour m_openingBehaviour = OpeningBehaviour.Immediate;

		public void OpenPage()
		{
			// None opens nothing, so an unset inspector field makes the call a no-op.
			if(m_pageToOpen != DialogPageIdentifier.None)
			{
				switch(m_openingBehaviour)
				{
					case OpeningBehaviour.Immediate:
                        DialogSystem.Instance.ShowPage(m_pageToOpen);
                        break;
                    case OpeningBehaviour.Enqueue:
                        DialogSystem.Instance.EnqueuePage(m_pageToOpen);
                        break;
					case OpeningBehaviour.EnqueueAfterCurrent:
						DialogSystem.Instance.EnqueuePageAfterCurrent(m_pageToOpen);
						break;
				}
			}
		}
	}
}
