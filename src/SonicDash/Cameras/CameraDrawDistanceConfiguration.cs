using UnityEngine;
using System;
using System.Linq;

using SonicDash.Utils;
using SonicDash.Constants;

namespace SonicDash.Cameras
{
	// This assigns per-layer cull distances and a far clip plane to a camera to turn off rendering
	// at certain distances.  It looks up the current device type and only applies the settings
	// when that device type is one of the supported devices.
	[RequireComponent(typeof (Camera))]
	public class CameraDrawDistanceConfiguration : MonoBehaviour
	{

	#region Data

		// The device types this configuration applies to.
		[SerializeField, BitMaskNonFlags(typeof(SupportedDevices.Type))]
		public BitFlags32 m_supportedDevices = 
			BitFlags32.AllSelectedNonFlags<SupportedDevices.Type>();

		/// <summary>
		/// One distance per layer, 32 entries, matching Unity's layer count. In Unity a distance of
		/// 0 falls back to the far clip plane.
		/// </summary>
		[SerializeField]
		private float[] m_drawDistances = Enumerable.Repeat(1000f, 32).ToArray();

		[SerializeField]
		private float m_farClipPlane = 200;

	#endregion Data

		void Start()
		{
			// Runs once at Start. On device types not in the mask, the camera keeps its own
			// settings.
			bool isConfigurable = m_supportedDevices.isIndexSet((int)SupportedDevices.getCurrentDeviceType());

			if(isConfigurable)
			{
				Camera camera = GetComponent<Camera>();

				camera.layerCullDistances = m_drawDistances;
				camera.farClipPlane = m_farClipPlane;
			}
		}
	}
}
