using UnityEngine;

using SonicDash.Utils;

namespace SonicDash.Cameras
{
	// This is used to transition between environments.  It determines how the transform transitions
	// from one environment to another.
	public abstract class CameraTransition : MonoBehaviour
	{
		// Setup the transition.
		public abstract void Prepare(Camera camera, CameraProxy newProxy);
		
		// Move to a new position/Transform.
		public abstract LightweightTransform ProcessTransformTransition(LightweightTransform from, LightweightTransform to);
		
		// Move to a new FOV.
		public abstract float ProcessFOVTransition(float from, float to);
		
		/// <summary>
		/// Set by each implementation; CameraController reports it as long as the transition is
		/// attached.
		/// </summary>
		public bool TransitionInProgress
		{ 
			get; 
			protected set; 
		}
		
		/// <summary>
		/// By default every CameraStates value is selected, so a new transition accepts any source
		/// state until it is narrowed in the inspector.
		/// </summary>
		[SerializeField, BitMaskNonFlags(typeof(CameraStates))]
		private BitFlags32 m_validTransitionSources = BitFlags32.AllSelectedNonFlags<CameraStates>();
		
		// Check for the current camera state, to see if we can transition properly.
		public bool IsValidForTransitionFrom(CameraStates state)
		{
			return m_validTransitionSources.isIndexSet((int)state);
		}
	}
}
