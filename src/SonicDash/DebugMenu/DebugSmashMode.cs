/*
 * Component with a public TriggerSmashMode method whose body performs no action.
 */
using UnityEngine;

namespace SonicDash.DebugMenu
{
	public class DebugSmashMode : MonoBehaviour 
	{
		public void TriggerSmashMode()
		{
		}
	}
}
