using UnityEngine;

namespace SonicDash.Skybox
{
    /// <summary>
    /// The zone's sky: a prefab that TrackResourcesManager instantiates on LoadZone and destroys
    /// on UnLoadZone.
    /// </summary>
    public class SkyboxController : MonoBehaviour
    {
    }
}
