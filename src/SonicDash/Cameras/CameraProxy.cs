using UnityEngine;
using System;

using SonicDash.Constants;
using SonicDash.Utils;

namespace SonicDash.Cameras
{
	// This is where the camera will end up for the environment, with its field of view
	// and the characters it supports.
	public class CameraProxy : MonoBehaviour 
	{
		[SerializeField, BitMaskNonFlags(typeof(CharacterDefines.Type))]
		private BitFlags32 m_characterFilter;
		
		/// <summary>
		/// Field of view in degrees, limited to 1..180 in the inspector.
		/// </summary>
		[SerializeField, Range(1, 180)]
		private float m_fieldOfView = 90f;
		
		public bool isCharacterSupported(CharacterDefines.Type character)
		{
			// The character's enum value is the bit index, so the enum order must match the bits
			// set in the mask.
			return m_characterFilter.isIndexSet((int)character);
		}
		
		public float getFieldOfView()
		{
			return m_fieldOfView;
		}
	}
}
