/*
 * Clicking with a negative Index clears the event EventInfo shows by passing it null; any other
 * index does nothing.
 */
using UnityEngine;

using UnityEngine.UI;

using SonicDash.Events;

public class EventButton : MonoBehaviour
{
	[SerializeField] private int m_index;

	public int Index{ get{ return m_index; } set{ m_index = value; } }


	public void OnClick()
	{
		if( Index < 0 )
		{
			SonicDash.UI.Content.EventInfo.Instance.SetEvent( null );
		}
	}
}
