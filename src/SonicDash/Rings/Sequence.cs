using System;
using UnityEngine;


namespace SonicDash.Rings
{
	/// <summary>
	/// Class that defines a sequence of rings, using the ring prefab that is associated with it.
	/// The following type is an enumeration of the ring prefab to be used for 
	/// that sequence.
	/// </summary>
	public class Sequence : MonoBehaviour
	{
		/// <summary>
		/// Set per prefab in the inspector. Blue applies only where the field was never changed.
		/// </summary>
		[SerializeField] private Ring.Type m_type = Ring.Type.Blue;
		
		#region Getters
		/// <summary>
		/// Gets the type of ring associated with this sequence.
		/// </summary>
		/// <value>
		/// The type.
		/// </value>
		public Ring.Type Type { get { return m_type; } }
		
		#endregion
	}
}
