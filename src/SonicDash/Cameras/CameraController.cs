using UnityEngine;

namespace SonicDash.Cameras
{
	// The Camera Controller drives the camera to its current position.  It uses components in the
	// scene that determine where the camera should end up (CameraProxy) and how the camera gets there
	// from its current position (CameraTransition).
	public class CameraController : MonoBehaviour 
	{
		[SerializeField]
		private Camera m_mainCamera;
		
		private CameraProxy m_proxy = null;
		
		private CameraProxy m_secondaryProxy = null;
		
		private float m_secondaryProxyWeight = 0.0f;
		
		private CameraTransition m_cameraTransition = null;

		public static CameraController Instance
		{
			get;
			private set;
		}
		
		public bool CameraEnabled 
		{ 
			get; 
			set; 
		}

		// Getter for public properties.
		public CameraProxy MainProxy
		{
			get
			{
				return m_proxy;
			}
		}
		
		// Getter for public properties.
		public Camera MainCamera
		{
			get
			{
				return m_mainCamera;
			}
		}
		
		// Sets up this manager.
		public void Awake()
		{
			Instance = this;
			
			// The camera stays off until CameraEnabled is set; LateUpdate copies the flag every
			// frame.
			m_mainCamera.enabled = false;
		}

		// Sets the camera proxy (based on environment) to determine where the camera should be.
		public void setProxy(CameraProxy proxy, CameraTransition transition=null)
		{
			// A new main proxy always drops any secondary blend.
			m_proxy = proxy;
			m_secondaryProxy = null;
			m_secondaryProxyWeight = 0.0f;
			
			m_cameraTransition = transition;
			if (m_cameraTransition != null)
			{
				// The transition is prepared against the camera's current state before the next
				// LateUpdate moves it.
				m_cameraTransition.Prepare(m_mainCamera, proxy);
			}
		}
		
		/// <summary>
		/// Weight 0 follows the main proxy only and 1 follows the secondary only; 0.25 puts the
		/// camera a quarter of the way toward the secondary.
		/// </summary>
		public void setSecondaryProxy(CameraProxy proxy, float initialWeight=0.0f)
		{
			m_secondaryProxy = proxy;
			m_secondaryProxyWeight = initialWeight;
		}
		
		public void setSecondaryProxyWeight(float weight)
		{
			m_secondaryProxyWeight = weight;
		}
		
		public float getSecondaryProxyWeight()
		{
			return m_secondaryProxyWeight;
		}

		// Move the camera to its new position.
		public void LateUpdate()
		{
			m_mainCamera.enabled = CameraEnabled;
			
			if (m_proxy != null)
			{
				Vector3 location = m_proxy.transform.position;
				Quaternion orientation = m_proxy.transform.rotation;
				
				if (m_secondaryProxy != null)
				{
					// Lerp clamps the weight to 0..1, so out-of-range weights act as 0 or 1.
					location = Vector3.Lerp(location, m_secondaryProxy.transform.position, m_secondaryProxyWeight);
					orientation = Quaternion.Lerp(orientation, m_secondaryProxy.transform.rotation, m_secondaryProxyWeight);
				}
				
				// Create a transition helper object and store the target location and orientation.
				LightweightTransform to = new LightweightTransform(location, orientation);
				
				// With no transition, the camera jumps to the target every frame.
				if(m_cameraTransition)
				{
					// Process the initial conditions (from) and target locations (to) for the transition,
					// and get back the transform that should be used.
					to = m_cameraTransition.ProcessTransformTransition(new LightweightTransform(transform), to);
				}
				
				transform.position = to.Location;
				transform.rotation = to.Orientation;
				
				if(m_mainCamera)
				{
					// Take the FOV from the proxy
					float FOV = m_proxy.getFieldOfView();
					if(m_cameraTransition)
					{
						FOV = m_cameraTransition.ProcessFOVTransition(m_mainCamera.fieldOfView, FOV);	
					}
					m_mainCamera.fieldOfView = FOV;						
				}
			}
		}
		
		// Determine whether the camera is currently transitioning.
		public bool isCameraTransitioning()
		{
			// If we don't specify a camera transition, we always move towards the goal,
			// so we report that we're transitioning.
			if(m_cameraTransition)
			{
				return m_cameraTransition.TransitionInProgress;		
			}
			else
			{
				return true;
			}
		}
	}
}
