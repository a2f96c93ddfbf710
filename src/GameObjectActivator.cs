using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A quick utility for activating game objects. Made to be used in prefabs.
/// </summary>
public class GameObjectActivator : MonoBehaviour
{
	[SerializeField] private GameObject m_objectToActivate;

	void Start()
	{
		// Only activates the target; nothing here deactivates it later.
		if(m_objectToActivate != null)
		{
			m_objectToActivate.SetActive(true);
		}
	}
}
