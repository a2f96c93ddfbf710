/*
 * Shows the boot loading screen. On Awake it starts a coroutine that plays an optional animation
 * and particle effect on a progress object, then polls Loaders.EntryPoint every frame until
 * loading completes. Progress is read straight from the same entry point, and Start records the
 * real time at which the boot object came up. Once the singleton exists, the static HideCanvas can
 * tear the screen down from anywhere.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;

namespace SonicDash.Flow
{
    public class BootFlow : MonoSingleton<BootFlow>   
    {
        /// <remarks>
        /// Stored loading text for use in other components / managers.
        /// </remarks>
        public string LoadingText { get; set; }

        /// <summary>
        /// Seconds since application start, taken from realtimeSinceStartup in Start, so it is not
        /// affected by time scale.
        /// </summary>
        public float TimeWhenLoaded { get; private set; }

        /// <remarks>
        /// Returns the current progress of the loading operation, in [0.0f, 1.0f].
        /// </remarks>
        public float LoadingProgress
        {
            get
            {
                return Loaders.EntryPoint.LoadingProgress;
            }
        }

        public static void HideCanvas() 
        {
            // Calling this before the singleton exists, or after it is gone, does nothing.
            if(MonoSingleton<BootFlow>.Instance==null)
            {return;}
            
            MonoSingleton<BootFlow>.Instance.m_canvas.enabled = false;

            for(int i = 0; i < MonoSingleton<BootFlow>.Instance.m_objectsToDestroy.Length; i++)
            {
                // Destroy only takes effect later in the frame, so each object is deactivated
                // first to make it vanish at once.
                MonoSingleton<BootFlow>.Instance.m_objectsToDestroy[i].SetActive(false);
                Destroy(MonoSingleton<BootFlow>.Instance.m_objectsToDestroy[i]);
            }
        }

        [SerializeField]
        private Canvas m_canvas;

        [SerializeField]
        private GameObject[] m_objectsToDestroy;

        [SerializeField]        
        private GameObject m_progressAnimatedObject;

        protected override void Awake() 
        {
            base.Awake();

            StartCoroutine( ShowProgress() );
        }

        private void Start()
        {
            TimeWhenLoaded = UnityEngine.Time.realtimeSinceStartup;
        }

        /// <summary>
        /// Play the progress animations until the load is complete
        /// </summary>
        /// <returns>The progress.</returns>
        private IEnumerator ShowProgress()
        {
            LoadingText = "[Placeholder] Loading!";

            Animation anim = null;
            ParticleSystem particle = null;

            //Animate the object animations if we have any provided...
            if ( m_progressAnimatedObject != null )
            {
                anim = m_progressAnimatedObject.GetComponent<Animation>( );
                if ( anim != null )
                {
                    anim.Play( );
                }
                particle = m_progressAnimatedObject.GetComponentInChildren<ParticleSystem>( );
                if ( particle != null )
                {
                    particle.Play( );
                }
            }

            //Wait for loading to complete
            while ( Loaders.EntryPoint.LoadingComplete == false )
            {
                yield return new WaitForEndOfFrame( );
            }

            // After loading completes the coroutine waits one more frame and then ends; the
            // animation and particles started above are not stopped here.
            yield return null;
        }
    }
}
